/*
 * Loads the module through the game's entry point and checks two things. The colour-sample menu
 * entry appears only when the setting asks for it, and selecting it shows a test message in the
 * configured colour. The weekly tick is patched.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using Xunit;

public class ModuleLoadTests
{
    [Theory]
    [InlineData("True")]
    [InlineData("False")]
    public void LoadingTheModuleAppliesThePatchesAndOffersTheColourSample(string sample)
    {
        Game.WriteConfig("1", color: "Blue", sample: sample);

        Game.LoadModule();

        if (sample == "True")
        {
            InitialStateOption option = Assert.Single(TaleWorlds.MountAndBlade.Module.CurrentModule.InitialStateOptions);
            Assert.Equal("Message ColorTest", option.Name.ToString());
            option.DoAction();
            InformationMessage message = Assert.Single(InformationManager.Shown);
            Assert.Equal("This is a test message from CompanionSpawnImprovement for color sample.", message.Information);
            Assert.Equal(new Color(0f, 0f, 1f), message.Color);
        }
        else
        {
            Assert.Empty(TaleWorlds.MountAndBlade.Module.CurrentModule.InitialStateOptions);
        }

        // The patched weekly tick follows the settings: a wanderer every week, announced.
        Settlement.All.Add(new Settlement { Name = "town", Culture = "a", IsTown = true });
        UrbanCharactersCampaignBehavior behavior = new UrbanCharactersCampaignBehavior(new[] { new CharacterObject { Name = new TextObject("Ada"), Culture = "a" } });
        // LoadModule reset the clock to day 0 and OnNewGameCreated is not called, so the spawn
        // date stays at day 0; moving to day 7 makes it past, and interval 1 spawns.
        CampaignTime.Now = CampaignTime.DaysFromNow(7);
        behavior.WeeklyTick();
        // Last, because with the sample on, the menu's message is shown first.
        Assert.Equal("A new wanderer has been added to the encyclopedia: Ada", InformationManager.Shown.Last().Information);
    }
}
