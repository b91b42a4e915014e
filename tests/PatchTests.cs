/*
 * Checks the module's patches of UrbanCharactersCampaignBehavior: the first spawn date, which
 * template a due tick picks, where the new wanderer stands, and what a tick does when nothing
 * spawns. Each test writes a settings file and reloads the module through Game.LoadModule, which
 * clears the world, the clock and earlier patches. It then reads and sets the behaviour's private
 * fields by name.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using Xunit;

public class PatchTests
{
    private static readonly CharacterObject Template = new CharacterObject { Name = new TextObject("Ada"), Culture = "a" };

    private static Dictionary<Settlement, CampaignTime> Cooldowns(UrbanCharactersCampaignBehavior behavior) =>
        Game.Field<Dictionary<Settlement, CampaignTime>>(behavior, "_companionSettlements");

    private static Settlement AddSettlement(string name, string culture, bool isTown = true, bool isCastle = false)
    {
        Settlement settlement = new Settlement { Name = name, Culture = culture, IsTown = isTown, IsCastle = isCastle };
        Settlement.All.Add(settlement);
        return settlement;
    }

    /// <summary>Loads the module with the given settings and makes a campaign whose spawn date has passed.</summary>
    private static UrbanCharactersCampaignBehavior DueCampaign(string interval, string notify, params CharacterObject[] templates)
    {
        Game.WriteConfig(interval, notify, color: "Green");
        Game.LoadModule();
        UrbanCharactersCampaignBehavior behavior = new UrbanCharactersCampaignBehavior(templates);
        // A date one day before now makes the next WeeklyTick due without moving the clock.
        Game.SetField(behavior, "_nextRandomCompanionSpawnDate", CampaignTime.DaysFromNow(-1));
        return behavior;
    }

    /// <summary>
    /// Interval 2 gives 2 × 6.9 = 13.8 days to the first spawn; -1 leaves the behaviour's own 6
    /// weeks × 7 = 42 days.
    /// </summary>
    [Theory]
    [InlineData("2", 2 * 6.9f)]
    [InlineData("-1", 6 * 7f)]
    public void NewGameSetsTheFirstSpawnDateFromTheInterval(string interval, float days)
    {
        Game.WriteConfig(interval);
        Game.LoadModule();
        UrbanCharactersCampaignBehavior behavior = new UrbanCharactersCampaignBehavior(new[] { Template });

        behavior.OnNewGameCreated();

        Assert.Equal(CampaignTime.DaysFromNow(days), Game.Field<CampaignTime>(behavior, "_nextRandomCompanionSpawnDate"));
    }

    [Theory]
    [InlineData("True")]
    [InlineData("False")]
    public void DueTickSpawnsAnUnseenWandererAndPlacesItAtHome(string notify)
    {
        // Many templates that wanderers already have, so that a pick that ignores the preference shows.
        CharacterObject[] seen = Enumerable.Range(0, 8).Select(_ => new CharacterObject { Name = new TextObject("Ada"), Culture = "a" }).ToArray();
        CharacterObject unseen = new CharacterObject { Name = new TextObject("Bram"), Culture = "a" };
        UrbanCharactersCampaignBehavior behavior = DueCampaign("2", notify, seen.Append(unseen).ToArray());
        Settlement home = AddSettlement("home", "a", isTown: false, isCastle: true);
        Hero.All.AddRange(seen.Select(x => new Hero { Name = x.Name, IsWanderer = true, Template = x }));

        behavior.WeeklyTick();

        Hero hero = Hero.All.Last();
        Assert.Same(unseen, hero.Template);
        Assert.Equal(Hero.CharacterStates.Active, hero.HeroState);
        Assert.Same(home, hero.CurrentSettlement);
        // The home enters the cooldown table at the current time, which keeps it out of the choice
        // of place until the cooldown ends.
        Assert.Equal(CampaignTime.Now, Cooldowns(behavior)[home]);
        // The patched spawn leaves the behaviour's _companions list empty, unlike the stub's
        // CreateCompanion, which adds to it.
        Assert.Empty(Game.Field<List<Hero>>(behavior, "_companions"));
        Assert.Equal(CampaignTime.DaysFromNow(2 * 6.9f), Game.Field<CampaignTime>(behavior, "_nextRandomCompanionSpawnDate"));
        Assert.Equal(1, behavior.NotableSpawnChecks);
        if (notify == "True")
        {
            InformationMessage message = Assert.Single(InformationManager.Shown);
            Assert.Equal("A new wanderer has been added to the encyclopedia: Bram", message.Information);
            // Green from the settings file maps to (0, 1, 0).
            Assert.Equal(new Color(0f, 1f, 0f), message.Color);
        }
        else
        {
            Assert.Empty(InformationManager.Shown);
        }
    }

    /// <summary>
    /// Traced cases: a free home town is used; when it cools down, the other town of its culture is
    /// used. A home that is neither town nor castle gives way to a town of the culture; when that
    /// town cools down too, a town of another culture is used. With no settlement of culture c and
    /// every b town cooling down, the wanderer stands in "a town".
    /// </summary>
    [Theory]
    [InlineData(true, "", "home")]
    [InlineData(true, "home", "a town")]
    [InlineData(false, "", "a town")]
    [InlineData(false, "a town", "b town")]
    [InlineData(false, "b town", "a town", "c")] // no settlement of culture c, so no home
    public void WandererStandsInItsHomeOrAFreeTown(bool homeIsTown, string onCooldown, string expected, string culture = "a")
    {
        UrbanCharactersCampaignBehavior behavior = DueCampaign("2", "True", new CharacterObject { Name = new TextObject("Ada"), Culture = culture });
        AddSettlement("home", "a", homeIsTown);
        AddSettlement("a town", "a");
        // Many towns of another culture, so that a pick that ignores the culture shows.
        for (int i = 0; i < 8; i++)
        {
            AddSettlement("b town", "b");
        }
        // Every settlement with the name goes on cooldown, so "b town" covers all eight.
        foreach (Settlement settlement in Settlement.All.Where(x => x.Name == onCooldown))
        {
            Cooldowns(behavior).Add(settlement, CampaignTime.Now);
        }

        behavior.WeeklyTick();

        Assert.Equal(expected, Hero.All.Single().CurrentSettlement.Name);
    }

    [Theory]
    [InlineData("2", 1f)]
    [InlineData("-1", -1f)]
    [InlineData("3", null)]
    public void TickWithoutSpawnStillClearsCooldownsAndSpawnsNotables(string interval, float? daysToSpawnDate)
    {
        UrbanCharactersCampaignBehavior behavior = DueCampaign(interval, "True", Template);
        // default is day 0, the same as the clock after LoadModule, so that date is not past.
        CampaignTime spawnDate = daysToSpawnDate == null ? default : CampaignTime.DaysFromNow(daysToSpawnDate.Value);
        Game.SetField(behavior, "_nextRandomCompanionSpawnDate", spawnDate);
        Settlement expired = AddSettlement("expired", "a");
        Settlement cooling = AddSettlement("cooling", "a");
        // 43 days is about 6.14 weeks, past the six-week cooldown, so the entry is removed; 41
        // days is about 5.86 weeks, so it stays.
        Cooldowns(behavior).Add(expired, CampaignTime.DaysFromNow(-43));
        Cooldowns(behavior).Add(cooling, CampaignTime.DaysFromNow(-41));

        behavior.WeeklyTick();

        // With interval 2 the date is a day away; with -1 the date has passed, yet nothing spawns;
        // with a default date nothing spawns either.
        Assert.Empty(Hero.All);
        Assert.Equal(new[] { cooling }, Cooldowns(behavior).Keys);
        Assert.Equal(1, behavior.NotableSpawnChecks);
        // A date left at its default is replaced with 2 × 6.9 days from now; a date that was set
        // is kept.
        CampaignTime expectedDate = daysToSpawnDate == null ? CampaignTime.DaysFromNow(2 * 6.9f) : spawnDate;
        Assert.Equal(expectedDate, Game.Field<CampaignTime>(behavior, "_nextRandomCompanionSpawnDate"));
    }
}
