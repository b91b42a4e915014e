/*
 * Replaces the campaign behavior's companion spawning with one spawn every SpawnInterval weeks,
 * using Harmony patches that read and write the behavior's private fields through reflection. A
 * postfix on new-game creation sets the first spawn date. The weekly prefix expires settlement
 * cooldowns and, once that date has passed, spawns one companion, preferring templates not yet in
 * play. It then places the hero in a free town and schedules the next date. The prefix returns
 * false, so the game's own weekly method never runs and this code triggers notable spawning
 * itself; with an interval of 0 or below no companion spawns, but expiry and notables still run.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using TaleWorlds.Library;
using TaleWorlds.Core;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Localization;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors;

namespace CompanionSpawnImprovement.Patches
{
    [HarmonyPatch(typeof(UrbanCharactersCampaignBehavior), "OnNewGameCreated")]
    internal class UrbanCharactersCampaignBehaviorPatch
    {
        private static void Postfix(UrbanCharactersCampaignBehavior __instance)
        {
            if (CompanionSpawnImprovementConfig.SpawnInterval > 0)
            {
                Type type = typeof(UrbanCharactersCampaignBehavior);
                FieldInfo fieldInfoNextRandomCompanionSpawnDate = type.GetField("_nextRandomCompanionSpawnDate", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod);
                // Example: an interval of 3 gives 20.7 days. Using 6.9 rather than 7 days per week
                // puts the date slightly before N whole weeks, so a check made exactly N weeks
                // later finds it past.
                fieldInfoNextRandomCompanionSpawnDate.SetValue(__instance, CampaignTime.DaysFromNow(CompanionSpawnImprovementConfig.SpawnInterval * 6.9f));
            }
        }
    }

    [HarmonyPatch(typeof(UrbanCharactersCampaignBehavior), "WeeklyTick")]
    internal class UrbanCharactersCampaignBehaviorWeeklyTickPatch
    {
        private static bool Prefix(UrbanCharactersCampaignBehavior __instance)
        {
            Type type = typeof(UrbanCharactersCampaignBehavior);

            FieldInfo fieldInfoCompanionSettlements = type.GetField("_companionSettlements", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod);
            // The dictionary and lists are reference types, so the changes below act on the
            // behavior's own collections. The spawn date is a struct copy and has to be written
            // back with SetValue.
            var _companionSettlements = (Dictionary<Settlement, CampaignTime>)fieldInfoCompanionSettlements.GetValue(__instance);

            FieldInfo fieldInfoCompanions = type.GetField("_companions", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod);
            var _companions = (List<Hero>)fieldInfoCompanions.GetValue(__instance);

            FieldInfo fieldInfoCompanionTemplates = type.GetField("_companionTemplates", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod);
            var _companionTemplates = (List<CharacterObject>)fieldInfoCompanionTemplates.GetValue(__instance);

            FieldInfo fieldInfoNextRandomCompanionSpawnDate = type.GetField("_nextRandomCompanionSpawnDate", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod);
            var _nextRandomCompanionSpawnDate = (CampaignTime)fieldInfoNextRandomCompanionSpawnDate.GetValue(__instance);

            FieldInfo fieldInfoCompanionSpawnCooldownForSettlementInWeeks = type.GetField("_companionSpawnCooldownForSettlementInWeeks", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod);
            var _companionSpawnCooldownForSettlementInWeeks = (float)fieldInfoCompanionSpawnCooldownForSettlementInWeeks.GetValue(__instance);

            MethodInfo methodInfoCreateCompanion = type.GetMethod("CreateCompanion", BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic);
            MethodInfo methodInfoSpawnNotablesIfNeeded = type.GetMethod("SpawnNotablesIfNeeded", BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic);

            // Iterates a copy so entries can be removed from the live dictionary during the loop;
            // a settlement whose last spawn is older than the cooldown becomes free again.
            foreach (var item in new Dictionary<Settlement, CampaignTime>(_companionSettlements))
            {
                if (item.Value.ElapsedWeeksUntilNow > _companionSpawnCooldownForSettlementInWeeks)
                {
                    _companionSettlements.Remove(item.Key);
                }
            }
            // An unset date is scheduled rather than spawned on. For an interval of 3 it lands (3
            // - 1) * 6.9 = 13.8 days away.
            if (_nextRandomCompanionSpawnDate == default && CompanionSpawnImprovementConfig.SpawnInterval > 1)
            {
                _nextRandomCompanionSpawnDate = CampaignTime.DaysFromNow((CompanionSpawnImprovementConfig.SpawnInterval - 1) * 6.9f);
                fieldInfoNextRandomCompanionSpawnDate.SetValue(__instance, _nextRandomCompanionSpawnDate);
            }
            if (_nextRandomCompanionSpawnDate.IsPast && CompanionSpawnImprovementConfig.SpawnInterval > 0)
            {
                // Templates of wanderer heroes already in the world; the query is deferred and is
                // evaluated again each time it is enumerated below.
                var existingTemplates = Hero.All.Where((x) => x.IsWanderer && x.IsTemplate == false).Select((x) => x.Template).Distinct();
                CharacterObject specialCharacterObject = null;

                // 登場していないノンネームドを優先でシャッフルして最初のキャラクターを取得する
                var unappearedTemplates = _companionTemplates.Where((x) => _companions.Contains(x.HeroObject) == false).Where((x) => existingTemplates.Contains(x) == false);

                // When the priority setting is off or no template qualifies,
                // specialCharacterObject stays null and the pick falls back to all templates.
                if (unappearedTemplates != null && unappearedTemplates.Count() > 0 && CompanionSpawnImprovementConfig.PriorityNonAppearSuffix)
                {
                    specialCharacterObject = unappearedTemplates.GetRandomElement();
                }

                // The code after this treats the last entry in _companions as the hero just
                // created here.
                methodInfoCreateCompanion.Invoke(__instance, new object[] { specialCharacterObject ?? _companionTemplates.GetRandomElement() });

                // The gap is measured from this tick, so the next spawn comes SpawnInterval weeks
                // after this one however late it ran.
                fieldInfoNextRandomCompanionSpawnDate.SetValue(__instance, CampaignTime.DaysFromNow(CompanionSpawnImprovementConfig.SpawnInterval * 6.9f));

                if (CompanionSpawnImprovementConfig.NotifyCompanionSpawns)
                {
                    InformationManager.DisplayMessage(new InformationMessage("A new wanderer has been added to the encyclopedia: " + _companions.Last().Name, CompanionSpawnImprovementConfig.NotificationColor));
                }

                Hero hero = _companions.Last();
                hero.ChangeState(Hero.CharacterStates.Active);

                Settlement settlement = null;
                // The home settlement is kept only if it is a town or castle where no companion
                // was placed within the cooldown.
                if (hero.HomeSettlement != null && (hero.HomeSettlement.IsTown || hero.HomeSettlement.IsCastle) && !_companionSettlements.ContainsKey(hero.HomeSettlement))
                {
                    settlement = hero.HomeSettlement;
                }
                else
                {
                    // 故郷がない場合、初期拠点が故郷の場所が別の場所で、その場所も使われてる場合は、同じ地方の未使用の都市を使用する
                    // それも叶わぬ場合はランダムな未使用の都市を使用する
                    var settlements = Settlement.All.Where((x) => x.IsTown && _companionSettlements.ContainsKey(x) == false && x.Culture == hero.HomeSettlement?.Culture);
                    // With no home settlement the culture comparison is against null, so only
                    // towns with no culture match; otherwise the fallback picks from every free
                    // town.
                    if (settlements != null && settlements.Count() > 0)
                    {
                        settlement = settlements.GetRandomElement();
                    }
                    else
                    {
                        settlement = Settlement.All.Where((x) => x.IsTown && _companionSettlements.ContainsKey(x) == false).GetRandomElement();
                    }
                }

                // Records and syncs the hero's last-seen place before moving the hero, so the
                // recorded location matches where the hero is put.
                hero.CacheLastSeenInformation(settlement, ignoreVisibility: false);
                hero.SyncLastSeenInformation();
                EnterSettlementAction.ApplyForCharacterOnly(hero, settlement);
                // Marks the town as occupied as of now, and the expiry loop on a later tick frees
                // it. Each path above picks a settlement that isn't already a key, so Add meets no
                // duplicate.
                _companionSettlements.Add(settlement, CampaignTime.Now);
                _companions.Remove(hero);
            }

            // Runs on every weekly tick, whether or not a companion spawned, because returning
            // false below skips the game's own WeeklyTick.
            methodInfoSpawnNotablesIfNeeded.Invoke(__instance, null);
            return false;
        }



    }
}
