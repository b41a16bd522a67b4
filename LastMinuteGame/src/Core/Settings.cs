/*
 * Keeps one shared set of gameplay, physics and display values in three private groups, and moves
 * them between memory and an INI file in the user's application data folder. Load parses
 * "[Section]" headers and "Name=value" lines. It matches each name to a property of the current
 * section's group by reflection and converts the text according to the property's type. Any
 * exception while reading replaces every value with built-in defaults and writes them out through
 * Save. Get and Set read and write single values by category and property name. All four static
 * methods create the instance on first use, so calling Get before Load yields the types' zero
 * values.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace LastMinuteGame.Core
{
    public sealed class Settings
    {
        /// <summary>
        /// Each public property of these three groups is one INI key: its name is the key, and its
        /// type decides how Load parses the value and how Save prints it. Load converts only bool,
        /// float, int and ControllerType properties.
        /// </summary>
        private class CoreSettings
        {
            public bool DebuggingMode { get; set; }
            public float Gamma { get; set; }
        }

        private class PhysicsSettings
        {
            public float Gravity { get; set; }
            public float MaxVelocity { get; set; }
        }

        private class GameSettings
        {
            public float RoundTime { get; set; }
            public int RoundLimit { get; set; }
            public float MaxMovementSpeed { get; set; }
            public bool TrapsWorkingAfterPlacingInstatly { get; set; }
            public ControllerType ControllerTyp { get; set; }
        }

        /// <summary>
        /// Assigned only in the constructor, so every reflection lookup in Load, Save, Get and Set
        /// targets these same three objects.
        /// </summary>
        private CoreSettings core;
        private PhysicsSettings physics;
        private GameSettings game;

        private static readonly string filename = "Config.ini";
        /// <summary>
        /// Folder for the file, ending in a separator so filename can be appended directly; Save
        /// creates the folder if it is missing.
        /// </summary>
        public static readonly string Path = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + System.IO.Path.DirectorySeparatorChar + "LastMinuteGame" + System.IO.Path.DirectorySeparatorChar;
        /// <summary>
        /// Single shared instance, created lazily by whichever static method runs first.
        /// </summary>
        private static Settings instance = null;

        private Settings() 
        {
            this.core = new CoreSettings();
            this.physics = new PhysicsSettings();
            this.game = new GameSettings();
        }

        public static void Load()
        {
            if (instance == null)
            {
                instance = new Settings();
            }
            // Any exception inside this block falls through to the catch that restores defaults,
            // for example a missing file, a value Convert cannot parse, or a key with no matching
            // property in the current section.
            try
            {
                using (TextReader reader = File.OpenText(Path + filename))
                {
                    // Header lines look like "[Core]", with optional spaces around the name and
                    // brackets; the name must be letters only.
                    Regex categoryRegEx = new Regex(@"^\s*\[\s*([a-zA-Z]+)\s*\]\s*$");
                    // Key lines are letters, an equals sign, then the rest of the line as the
                    // value, so "Gravity = 23" gives key "Gravity" and value "23".
                    Regex variableRegEx = new Regex(@"^\s*([a-zA-Z]+)\s*=\s*(.+)\s*$");
                    // Both stay null until the first recognised header, so key lines above any
                    // header are skipped.
                    SettingsCategory? category = null;
                    PropertyInfo[] properties = null;
                    PropertyInfo var = null;
                    string line = reader.ReadLine();
                    while (line != null)
                    {
                        Match categoryMatch = categoryRegEx.Match(line);
                        Match variableMatch = variableRegEx.Match(line);
                        // A header switches which group later key lines are written into; a header
                        // naming none of the three sections changes nothing.
                        if (categoryMatch.Success)
                        {
                            switch (categoryMatch.Groups[1].Captures[0].Value)
                            {
                                case "Core":
                                    properties = instance.core.GetType().GetProperties();
                                    category = SettingsCategory.Core;
                                    break;
                                case "Physics":
                                    properties = instance.physics.GetType().GetProperties();
                                    category = SettingsCategory.Physics;
                                    break;
                                case "Game":
                                    properties = instance.game.GetType().GetProperties();
                                    category = SettingsCategory.Game;
                                    break;
                                default:
                                    break;
                            }
                        }
                        else if (variableMatch.Success && properties != null && category != null)
                        {
                            // Single throws when the key names no property of the current group,
                            // which ends parsing in the catch.
                            var = properties.Where(p => p.Name == variableMatch.Groups[1].Captures[0].Value).Single();
                            object value = null;
                            // The switch is on the CLR type name, so "Single" is float and "Int32"
                            // is int; ControllerType text goes through Enum.Parse, so a member
                            // name such as XboxOne is accepted.
                            switch (var.PropertyType.Name)
                            {
                                case "Boolean":
                                    value = Convert.ToBoolean(variableMatch.Groups[2].Captures[0].Value);
                                    break;

                                case "Single":
                                    value = Convert.ToSingle(variableMatch.Groups[2].Captures[0].Value);
                                    break;

                                case "Int32":
                                    value = Convert.ToInt32(variableMatch.Groups[2].Captures[0].Value);
                                    break;

                                case "ControllerType":
                                    value = Enum.Parse(typeof(ControllerType), variableMatch.Groups[2].Captures[0].Value);
                                    break;

                                default:
                                    Console.WriteLine(var.PropertyType.Name);
                                    break;
                            }
                            // The converted value goes to the group object that the most recent
                            // recognised header selected.
                            switch (category)
                            {
                                case SettingsCategory.Core:
                                    if (var != null)
                                        var.SetValue(instance.core, value);
                                    break;
                                case SettingsCategory.Physics:
                                    if (var != null)
                                        var.SetValue(instance.physics, value);
                                    break;
                                case SettingsCategory.Game:
                                    if (var != null)
                                        var.SetValue(instance.game, value);
                                    break;
                                default:
                                    break;
                            }
                        }
                        line = reader.ReadLine();
                    }
                }
            }
            catch
            {
                // Defaults replace every value, including any already read from the file before
                // the failure. Save then rewrites the file, so the next Load finds a complete one.
                instance.core.DebuggingMode = false;
                instance.core.Gamma = 2.2f;
                instance.physics.Gravity = 23;
                instance.physics.MaxVelocity = 200;
                instance.game.RoundTime = 45;
                instance.game.RoundLimit = 10;
                instance.game.MaxMovementSpeed = 30;
                instance.game.TrapsWorkingAfterPlacingInstatly = true;
                instance.game.ControllerTyp = ControllerType.XboxOne;
                Save();
            }
        }

        /// <summary>
        /// Writes every property of each group as "Name=value" under its header, in the order Core,
        /// Physics, Game, replacing any existing file. Values come from ToString, for example
        /// "RoundLimit=10" and "DebuggingMode=False", which is the text Load's converters read
        /// back.
        /// </summary>
        public static void Save() 
        {
            if (instance == null)
            {
                instance = new Settings();
            }
            // Creating the folder first lets the very first save succeed; it does nothing if the
            // folder already exists.
            Directory.CreateDirectory(Path);
            using (TextWriter writer = File.CreateText(Path + filename))
            {
                writer.WriteLine("[Core]");
                foreach (PropertyInfo var in instance.core.GetType().GetProperties())
                {
                    writer.WriteLine(var.Name + "=" + var.GetValue(instance.core));
                }
                writer.WriteLine("[Physics]");
                foreach (PropertyInfo var in instance.physics.GetType().GetProperties())
                {
                    writer.WriteLine(var.Name + "=" + var.GetValue(instance.physics));
                }
                writer.WriteLine("[Game]");
                foreach (PropertyInfo var in instance.game.GetType().GetProperties())
                {
                    writer.WriteLine(var.Name + "=" + var.GetValue(instance.game));
                }
            }
        }

        /// <summary>
        /// Looks up the property by exact, case-sensitive name in the chosen group and unboxes its
        /// value, so T must be the property's own type. Get&lt;float&gt;(SettingsCategory.Physics,
        /// "Gravity") works, while Get&lt;int&gt; for the same key throws InvalidCastException. A
        /// name matching no property makes Single throw.
        /// </summary>
        public static T Get<T>(SettingsCategory category, string variable)
        {
            if (instance == null)
            {
                instance = new Settings();
            }
            object value = null;
            PropertyInfo var = null;
            switch (category)
            {
                case SettingsCategory.Core:
                    var = instance.core.GetType().GetProperties().Where(p => p.Name == variable).Single();
                    if (var != null)
                    {
                        value = var.GetValue(instance.core);
                    }
                    else
                    {
                        throw new System.ArgumentException("Variable not found", "variable");
                    }
                    break;
                case SettingsCategory.Physics:
                    var = instance.physics.GetType().GetProperties().Where(p => p.Name == variable).Single();
                    if (var != null)
                    {
                        value = var.GetValue(instance.physics);
                    }
                    else
                    {
                        throw new System.ArgumentException("Variable not found", "variable");
                    }
                    break;
                case SettingsCategory.Game:
                    var = instance.game.GetType().GetProperties().Where(p => p.Name == variable).Single();
                    if (var != null)
                    {
                        value = var.GetValue(instance.game);
                    }
                    else
                    {
                        throw new System.ArgumentException("Variable not found", "variable");
                    }
                    break;
                default:
                    break;
            }
            // For an unlisted category the value stays null, which this cast turns into null for a
            // reference T and an exception for a value-type T.
            return (T)value;
        }

        /// <summary>
        /// Writes one value into the in-memory group only; call Save to persist it. The value must
        /// already have the property's exact type, since reflection does not convert, say, a boxed
        /// int to float.
        /// </summary>
        public static void Set<T>(SettingsCategory category, string variable, object value)
        {
            if (instance == null)
            {
                instance = new Settings();
            }
            PropertyInfo var = null;
            switch (category)
            {
                case SettingsCategory.Core:
                    var = instance.core.GetType().GetProperties().Where(p => p.Name == variable).Single();
                    if (var != null)
                    {
                        var.SetValue(instance.core, value);
                    }
                    else
                    {
                        throw new System.ArgumentException("Variable not found", "variable");
                    }
                    break;
                case SettingsCategory.Physics:
                    var = instance.physics.GetType().GetProperties().Where(p => p.Name == variable).Single();
                    if (var != null)
                    {
                        var.SetValue(instance.physics, value);
                    }
                    else
                    {
                        throw new System.ArgumentException("Variable not found", "variable");
                    }
                    break;
                case SettingsCategory.Game:
                    var = instance.game.GetType().GetProperties().Where(p => p.Name == variable).Single();
                    if (var != null)
                    {
                        var.SetValue(instance.game, value);
                    }
                    else
                    {
                        throw new System.ArgumentException("Variable not found", "variable");
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
