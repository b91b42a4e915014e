/*
 * Holds the mod's settings as static properties that start at built-in defaults and are
 * overwritten once from an XML file by Initialize. Initialize must run before Save, because it
 * sets the file path that Save writes to. When the file is missing or any read step throws, Save
 * writes the current property values out, replacing the file with a well-formed one. On load the
 * spawn interval is clamped, and the color name is matched case-insensitively to one of nine fixed
 * RGB colors.
 */
using TaleWorlds.Library;
using System.IO;

using TaleWorlds.Core;
using System.Xml;
using System.Xml.Linq;

namespace CompanionSpawnImprovement
{
    public static class CompanionSpawnImprovementConfig
    {
        /// <summary>
        /// Set only by Initialize, as a path relative to the process's current working directory.
        /// </summary>
        private static string _configFile;

        public static bool PriorityNonAppearSuffix { get; set; } = true;
        /// <summary>
        /// The patches count this in weeks, multiplying it by 6.9 days.
        /// </summary>
        public static int SpawnInterval { get; set; } = 3;
        public static bool NotifyCompanionSpawns { get; set; } = true;
        /// <summary>
        /// Save writes this name back; it changes together with NotificationColor only when a name
        /// from the file matches.
        /// </summary>
        public static string NotificationColorString { get; set; } = "White";
        public static Color NotificationColor { get; set; } = Color.White;

        public static bool IsShowNotificationColorSample { get; set; } = false;

        public static void Initialize()
        {
            _configFile = "..\\..\\Modules\\CompanionSpawnImprovement\\bin\\Win64_Shipping_Client\\" + "config.xml";
            if (File.Exists(_configFile))
            {
                try
                {
                    XElement config = XDocument.Load(_configFile).Root;
                    // The explicit XElement casts to bool and int throw when an element is missing
                    // or can't be parsed, which sends control to the catch below.
                    PriorityNonAppearSuffix = (bool)config.Element("priority_nonappear_suffix");

                    int spawnInterval = (int)config.Element("spawn_interval");
                    // Only 0 is raised to 1: a negative interval is stored as is, and the
                    // patches treat any interval of 0 or below as "never spawn".
                    if (0 <= spawnInterval && spawnInterval < 1)
                    {
                        SpawnInterval = 1;
                    }
                    else if (6 < spawnInterval)
                    {
                        // Example: 10 becomes 6, 0 becomes 1, 4 stays 4, and -2 stays -2.
                        SpawnInterval = 6;
                    }
                    else
                    {
                        SpawnInterval = spawnInterval;
                    }

                    NotifyCompanionSpawns = (bool)config.Element("notify_companion_spawns");

                    string notificationColor = (string)config.Element("notificationColor");
                    string[] colors = { "Gray", "Red", "Yellow", "Green", "Blue", "Cyan", "Magenta", "Black", "White" };
                    foreach (string color in colors)
                    {
                        // A missing notificationColor element gives null here, so ToUpper throws
                        // and the catch runs. An unknown name matches nothing and leaves the color
                        // as it was.
                        if (color.ToUpper() == notificationColor.ToUpper())
                        {
                            NotificationColorString = color;
                            switch (color)
                            {
                                case "Gray":
                                    NotificationColor = new Color(0.65f, 0.65f, 0.65f);
                                    break;
                                case "Red":
                                    NotificationColor = new Color(1f, 0f, 0f);
                                    break;
                                case "Yellow":
                                    NotificationColor = new Color(1f, 1f, 0f);
                                    break;
                                case "Green":
                                    NotificationColor = new Color(0f, 1f, 0f);
                                    break;
                                case "Blue":
                                    NotificationColor = new Color(0f, 0f, 1f);
                                    break;
                                case "Cyan":
                                    NotificationColor = new Color(0f, 1f, 1f);
                                    break;
                                case "Magenta":
                                    NotificationColor = new Color(1f, 0f, 1f);
                                    break;
                                case "Black":
                                    NotificationColor = new Color(0f, 0f, 0f);
                                    break;
                                case "White":
                                    NotificationColor = new Color(1f, 1f, 1f);
                                    break;
                            }
                            // Stops at the first match; the names are distinct, so at most one
                            // applies.
                            break;
                        }
                    }

                    IsShowNotificationColorSample = (bool)config.Element("show_message_color_test_on_mainmenu");

                }
                catch
                {
                    InformationManager.DisplayMessage(new InformationMessage($"Failed to read invalid config file {_configFile}, overwriting with default parameters..."));
                    // Properties read from the file before the failure keep their new values, so
                    // the rewritten file mixes those with defaults.
                    Save();
                }
            }
            else
            {
                Save();
            }
        }

        public static void Save()
        {
            // Overwrites the whole file with one config root holding the five settings. The
            // element order differs from the read order, which works because Initialize looks
            // elements up by name.
            XmlTextWriter writer = new XmlTextWriter(_configFile, null);
            writer.Formatting = Formatting.Indented;
            writer.WriteStartElement("config");
            writer.WriteElementString("spawn_interval", SpawnInterval.ToString());
            writer.WriteElementString("notify_companion_spawns", NotifyCompanionSpawns.ToString());
            writer.WriteElementString("priority_nonappear_suffix", PriorityNonAppearSuffix.ToString());
            writer.WriteElementString("notificationColor", NotificationColorString);
            writer.WriteElementString("show_message_color_test_on_mainmenu", IsShowNotificationColorSample.ToString());
            writer.WriteEndElement();
            writer.Close();
        }
    }
}
