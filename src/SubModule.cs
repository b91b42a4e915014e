/*
 * Applies every Harmony patch in the assembly when the module loads, then reads the config once.
 * The patches read config values only when they run, so patching before loading is fine. With the
 * color-sample setting on, it adds a main-menu entry that prints a test message in the configured
 * notification color.
 */
using TaleWorlds.MountAndBlade;
using HarmonyLib;

using TaleWorlds.Core;

namespace CompanionSpawnImprovement
{
    public class SubModule : MBSubModuleBase
    {
        protected override void OnSubModuleLoad()
        {
            base.OnSubModuleLoad();
            Harmony harmony = new Harmony("mod.bannerlord.ixrato");
            harmony.PatchAll();
            CompanionSpawnImprovementConfig.Initialize();
            if (CompanionSpawnImprovementConfig.IsShowNotificationColorSample)
            {
                Module.CurrentModule.AddInitialStateOption(
                new InitialStateOption("CompanionSpawnImprovementTestMainMenuOption",
                new TaleWorlds.Localization.TextObject("Message ColorTest"), 9990,
                    () => { 
                        InformationManager.DisplayMessage(new InformationMessage("This is a test message from CompanionSpawnImprovement for color sample.", CompanionSpawnImprovementConfig.NotificationColor));
                      },
                false)); 
            }
        }
    }
}
