// Stand-in for the game's TaleWorlds.CampaignSystem: the campaign clock, heroes, settlements and
// the behaviour that spawns wandering companions, with only what the module and its example use.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem
{
    /// <summary>A point on the campaign clock, counted in days.</summary>
    public struct CampaignTime
    {
        private readonly double _days;

        private CampaignTime(double days)
        {
            _days = days;
        }

        /// <summary>The campaign clock, which the game moves on.</summary>
        public static CampaignTime Now { get; set; }
        public bool IsPast => _days < Now._days;
        public float ElapsedWeeksUntilNow => (float)((Now._days - _days) / 7);

        public static CampaignTime DaysFromNow(float days) => new CampaignTime(Now._days + days);

        public static bool operator ==(CampaignTime left, CampaignTime right) => left._days == right._days;
        public static bool operator !=(CampaignTime left, CampaignTime right) => !(left == right);
        public override bool Equals(object obj) => obj is CampaignTime other && other == this;
        public override int GetHashCode() => _days.GetHashCode();
        public override string ToString() => $"day {_days}";
    }

    public class Hero
    {
        public enum CharacterStates { NotSpawned, Active }

        private Settlement _cachedLastSeenPlace;

        public static List<Hero> All { get; } = new List<Hero>();
        public TextObject Name { get; set; }
        public bool IsWanderer { get; set; }
        public bool IsTemplate { get; set; }
        public CharacterObject Template { get; set; }
        public Settlement HomeSettlement { get; set; }
        public CharacterStates HeroState { get; private set; }
        public Settlement CurrentSettlement { get; internal set; }
        public Settlement LastSeenPlace { get; private set; }

        public void ChangeState(CharacterStates newState) => HeroState = newState;

        public void CacheLastSeenInformation(Settlement settlement, bool ignoreVisibility) => _cachedLastSeenPlace = settlement;

        public void SyncLastSeenInformation() => LastSeenPlace = _cachedLastSeenPlace;
    }

    public class Settlement
    {
        public static List<Settlement> All { get; } = new List<Settlement>();
        public string Name { get; set; }
        public string Culture { get; set; }
        public bool IsTown { get; set; }
        public bool IsCastle { get; set; }

        public override string ToString() => Name;
    }

    public class CharacterObject
    {
        public TextObject Name { get; set; }
        public string Culture { get; set; }
        public Hero HeroObject { get; set; }
    }
}

namespace TaleWorlds.CampaignSystem.Actions
{
    public static class EnterSettlementAction
    {
        public static void ApplyForCharacterOnly(Hero hero, Settlement settlement) => hero.CurrentSettlement = settlement;
    }
}

namespace TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors
{
    /// <summary>Spawns wandering companions from templates as the campaign goes on.</summary>
    public class UrbanCharactersCampaignBehavior
    {
        private CampaignTime _nextRandomCompanionSpawnDate;
        private Dictionary<Settlement, CampaignTime> _companionSettlements = new Dictionary<Settlement, CampaignTime>();
        private List<Hero> _companions = new List<Hero>();
        private List<CharacterObject> _companionTemplates;
        private float _randomCompanionSpawnFrequencyInWeeks = 6f;
        private float _companionSpawnCooldownForSettlementInWeeks = 6f;

        public UrbanCharactersCampaignBehavior(IEnumerable<CharacterObject> companionTemplates)
        {
            _companionTemplates = companionTemplates.ToList();
        }

        /// <summary>How many times the settlements were checked for missing notables.</summary>
        public int NotableSpawnChecks { get; private set; }

        // The game's part calls these; they are never inlined, so that patches of them run.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnNewGameCreated()
        {
            _nextRandomCompanionSpawnDate = CampaignTime.DaysFromNow(_randomCompanionSpawnFrequencyInWeeks * 7);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WeeklyTick()
        {
            foreach (Settlement settlement in _companionSettlements.Where(x => x.Value.ElapsedWeeksUntilNow > _companionSpawnCooldownForSettlementInWeeks).Select(x => x.Key).ToList())
            {
                _companionSettlements.Remove(settlement);
            }
            if (_nextRandomCompanionSpawnDate.IsPast)
            {
                CreateCompanion(_companionTemplates.GetRandomElement());
                _nextRandomCompanionSpawnDate = CampaignTime.DaysFromNow(_randomCompanionSpawnFrequencyInWeeks * 7);
            }
            SpawnNotablesIfNeeded();
        }

        /// <summary>Creates a wanderer from the template, at home in the first settlement of its culture, or homeless when it has none.</summary>
        private void CreateCompanion(CharacterObject companionTemplate)
        {
            Hero hero = new Hero
            {
                Name = companionTemplate.Name,
                IsWanderer = true,
                Template = companionTemplate,
                HomeSettlement = Settlement.All.FirstOrDefault(x => x.Culture == companionTemplate.Culture),
            };
            Hero.All.Add(hero);
            _companions.Add(hero);
        }

        /// <summary>
        /// In this stub the notable check only counts its calls, so tests can see that a tick
        /// reached it; the game's behaviour creates missing notables in settlements here.
        /// </summary>
        private void SpawnNotablesIfNeeded() => NotableSpawnChecks++;
    }
}
