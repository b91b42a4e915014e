// Plays the game's part for the tests: writes the module's settings file, loads the module as the
// game does and reads the campaign behaviour's state as the patches do.
using System.Reflection;
using CompanionSpawnImprovement;
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using Xunit;

// The settings, the campaign and the patches are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class Game
{
    /// <summary>The path that CompanionSpawnImprovementConfig.Initialize reads, relative to the working directory.</summary>
    public const string ConfigFile = "..\\..\\Modules\\CompanionSpawnImprovement\\bin\\Win64_Shipping_Client\\config.xml";

    public static void WriteConfig(string interval, string notify = "True", string priority = "True", string color = "White", string sample = "False") =>
        File.WriteAllText(ConfigFile, $"<config><spawn_interval>{interval}</spawn_interval><notify_companion_spawns>{notify}</notify_companion_spawns>" +
            $"<priority_nonappear_suffix>{priority}</priority_nonappear_suffix><notificationColor>{color}</notificationColor>" +
            $"<show_message_color_test_on_mainmenu>{sample}</show_message_color_test_on_mainmenu></config>");

    /// <summary>Starts the game afresh and loads the module, which applies its patches and reads the settings.</summary>
    public static void LoadModule()
    {
        InformationManager.Shown.Clear();
        TaleWorlds.MountAndBlade.Module.CurrentModule.InitialStateOptions.Clear();
        Hero.All.Clear();
        Settlement.All.Clear();
        CampaignTime.Now = default;
        new Harmony("tests").UnpatchAll();
        typeof(MBSubModuleBase).GetMethod("OnSubModuleLoad", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(new SubModule(), null);
    }

    public static T Field<T>(object behavior, string name) =>
        (T)behavior.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(behavior)!;

    public static void SetField(object behavior, string name, object value) =>
        behavior.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(behavior, value);
}
