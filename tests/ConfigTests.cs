/*
 * Checks how CompanionSpawnImprovementConfig.Initialize reads the settings file at
 * Game.ConfigFile. A missing file is written with default values. A complete file is read with its
 * spawn interval clamped and its colour name matched without regard to case. An unknown colour
 * keeps the previous one, and a file with a missing key or a bad value is reported and rewritten.
 * The settings are static, so each test writes the file it needs before calling Initialize.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using System.Xml.Linq;
using CompanionSpawnImprovement;
using TaleWorlds.Core;
using TaleWorlds.Library;
using Xunit;

public class ConfigTests
{
    private static readonly string[] Keys = { "spawn_interval", "notify_companion_spawns", "priority_nonappear_suffix", "notificationColor", "show_message_color_test_on_mainmenu" };

    [Fact]
    public void MissingFileIsWrittenWithTheDefaults()
    {
        // Removing the file makes Initialize take the missing-file path; File.Delete does nothing
        // when the file is already gone.
        File.Delete(Game.ConfigFile);

        WeakReference copy = InitializeFreshCopy();

        // The copy must be gone before Harmony, which finds patch methods by module id, looks again.
        for (int i = 0; copy.IsAlive && i < 100; i++)
        {
            // Unloading may take several rounds of collection and finalizers; the loop stops once
            // the weak reference dies, or after 100 rounds.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        Assert.False(copy.IsAlive);

        XElement config = XDocument.Load(Game.ConfigFile).Root!;
        Assert.Equal(new[] { "3", "True", "True", "White", "False" }, Keys.Select(x => config.Element(x)?.Value));
    }

    /// <summary>Runs Initialize in a fresh copy of the module, whose settings hold their defaults as at game start.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static WeakReference InitializeFreshCopy()
    {
        // A collectible context lets this copy be unloaded afterwards, and its static settings
        // start from their initial values rather than from what earlier tests left in the shared
        // copy.
        AssemblyLoadContext context = new AssemblyLoadContext("fresh", isCollectible: true);
        Assembly module = context.LoadFromAssemblyPath(typeof(CompanionSpawnImprovementConfig).Assembly.Location);
        // The type is looked up in the fresh assembly by name, because typeof gives the copy
        // already loaded in the default context.
        module.GetType(typeof(CompanionSpawnImprovementConfig).FullName!)!.GetMethod("Initialize")!.Invoke(null, null);
        context.Unload();
        // Only a weak reference leaves this method, and NoInlining keeps the context and assembly
        // locals in this frame, so nothing holds the copy once it returns.
        return new WeakReference(context);
    }

    /// <summary>
    /// Worked cases: 0 rises to the lower bound 1, 9 falls to the upper bound 6, and -1 is kept as
    /// it is.
    /// </summary>
    [Theory]
    [InlineData("0", 1)]
    [InlineData("9", 6)]
    [InlineData("-1", -1)]
    public void ValidFileIsReadWithTheIntervalClamped(string interval, int expected)
    {
        // cYaN checks that the colour name is matched without regard to case and stored as Cyan.
        Game.WriteConfig(interval, notify: "False", priority: "False", color: "cYaN", sample: "True");

        CompanionSpawnImprovementConfig.Initialize();

        Assert.Equal(expected, CompanionSpawnImprovementConfig.SpawnInterval);
        Assert.False(CompanionSpawnImprovementConfig.NotifyCompanionSpawns);
        Assert.False(CompanionSpawnImprovementConfig.PriorityNonAppearSuffix);
        Assert.True(CompanionSpawnImprovementConfig.IsShowNotificationColorSample);
        Assert.Equal("Cyan", CompanionSpawnImprovementConfig.NotificationColorString);
        Assert.Equal(new Color(0f, 1f, 1f), CompanionSpawnImprovementConfig.NotificationColor);
    }

    [Fact]
    public void UnknownColourLeavesTheColourAsItWas()
    {
        Game.WriteConfig("3", color: "Red");
        CompanionSpawnImprovementConfig.Initialize();
        // Purple is not recognised, so the second read keeps the Red that the first one set.
        Game.WriteConfig("3", color: "Purple");

        CompanionSpawnImprovementConfig.Initialize();

        Assert.Equal("Red", CompanionSpawnImprovementConfig.NotificationColorString);
        Assert.Equal(new Color(1f, 0f, 0f), CompanionSpawnImprovementConfig.NotificationColor);
    }

    /// <summary>
    /// The first file lacks every key but one; the second has a value that is not a boolean.
    /// </summary>
    [Theory]
    [InlineData("<config><priority_nonappear_suffix>False</priority_nonappear_suffix></config>")]
    [InlineData("<config><priority_nonappear_suffix>maybe</priority_nonappear_suffix></config>")]
    public void InvalidFileIsReportedAndRewritten(string content)
    {
        File.WriteAllText(Game.ConfigFile, content);
        InformationManager.Shown.Clear();

        CompanionSpawnImprovementConfig.Initialize();

        Assert.Equal($"Failed to read invalid config file {Game.ConfigFile}, overwriting with default parameters...", Assert.Single(InformationManager.Shown).Information);
        XElement config = XDocument.Load(Game.ConfigFile).Root!;
        Assert.All(Keys, x => Assert.NotNull(config.Element(x)));
    }
}
