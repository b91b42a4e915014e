// Plays the game's part: loads the module as the game does, shows the main menu, then runs a small
// campaign for a fixed number of weeks and tells where each wanderer went.
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.SandBox.CampaignBehaviors;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

// The game finds the module's DLL and class through its SubModule.xml.
XElement entry = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "SubModule.xml")).Root!.Element("SubModules")!.Element("SubModule")!;
Assembly assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, entry.Element("DLLName")!.Attribute("value")!.Value));
object subModule = Activator.CreateInstance(assembly.GetType(entry.Element("SubModuleClassType")!.Attribute("value")!.Value)!)!;
typeof(MBSubModuleBase).GetMethod("OnSubModuleLoad", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(subModule, null);

Console.WriteLine("Main menu:");
foreach (InitialStateOption option in TaleWorlds.MountAndBlade.Module.CurrentModule.InitialStateOptions.OrderBy(x => x.OrderIndex))
{
    Console.WriteLine($"  selecting \"{option.Name}\"");
    option.DoAction();
}

// A small world: each culture has a castle, which is its wanderers' home, and three towns.
string[] cultures = { "north", "south", "east" };
foreach (string culture in cultures)
{
    Settlement.All.Add(new Settlement { Name = $"{culture} castle", Culture = culture, IsCastle = true });
    for (int i = 1; i <= 3; i++)
    {
        Settlement.All.Add(new Settlement { Name = $"{culture} town {i}", Culture = culture, IsTown = true });
    }
}
string[] templates = { "Ada the Scout", "Bram the Healer", "Cora the Smith", "Dov the Archer" };
UrbanCharactersCampaignBehavior behavior = new UrbanCharactersCampaignBehavior(
    templates.Select((name, i) => new CharacterObject { Name = new TextObject(name), Culture = cultures[i % cultures.Length] }));

Console.WriteLine("New campaign");
behavior.OnNewGameCreated();
for (int week = 1; week <= 12; week++)
{
    CampaignTime.Now = CampaignTime.DaysFromNow(7);
    Console.WriteLine($"Week {week}");
    behavior.WeeklyTick();
}

Console.WriteLine("Wanderers:");
foreach (Hero hero in Hero.All.Where(x => x.CurrentSettlement != null))
{
    Console.WriteLine($"  {hero.Name}, from {hero.HomeSettlement}, is in {hero.CurrentSettlement}");
}
