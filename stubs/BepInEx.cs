// Stand-in for the BepInEx mod loader: a small working replacement for the parts the plug-in
// uses. BaseUnityPlugin reads the plug-in's BepInPlugin attribute and gives it a logger and a
// config file at BepInEx/config/<GUID>.cfg under the working directory (the game's folder).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        public ConfigFile Config { get; }
        public ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogInfo(object data)
        {
            Console.WriteLine("[Info   :" + sourceName + "] " + data);
        }

        public void LogWarning(object data)
        {
            Console.WriteLine("[Warning:" + sourceName + "] " + data);
        }
    }
}

namespace BepInEx.Configuration
{
    public abstract class ConfigEntryBase
    {
        public string Section { get; }
        public string Key { get; }
        public string Description { get; }
        public object DefaultValue { get; }

        protected ConfigEntryBase(string section, string key, object defaultValue, string description)
        {
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
            Description = description;
        }

        public abstract Type SettingType { get; }
        public abstract object BoxedValue { get; set; }

        public object Parse(string text)
        {
            return Convert.ChangeType(text, SettingType, CultureInfo.InvariantCulture);
        }

        public string Serialize()
        {
            string text = Convert.ToString(BoxedValue, CultureInfo.InvariantCulture);
            return BoxedValue is bool ? text.ToLowerInvariant() : text;
        }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        /// <summary>
        /// In this stub setting Value only stores it, unlike BepInEx, where the setter raises
        /// SettingChanged and, with SaveOnConfigSet on by default, saves the file.
        /// </summary>
        public T Value { get; set; }

        public ConfigEntry(string section, string key, T defaultValue, string description)
            : base(section, key, defaultValue, description)
        {
            Value = defaultValue;
        }

        public override Type SettingType
        {
            get { return typeof(T); }
        }

        public override object BoxedValue
        {
            get { return Value; }
            set { Value = (T)value; }
        }
    }

    public class ConfigFile
    {
        private readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        private Dictionary<string, string> fileValues;

        public string ConfigFilePath { get; }

        public ConfigFile(string path)
        {
            ConfigFilePath = Path.GetFullPath(path);
            fileValues = Read();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // Binding a section and key twice adds a second entry and writes both in this stub,
            // unlike BepInEx, which returns the entry already bound.
            ConfigEntry<T> entry = new ConfigEntry<T>(section, key, defaultValue, description);
            string text;
            if (fileValues.TryGetValue(section + "\n" + key, out text))
                entry.BoxedValue = entry.Parse(text);
            entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>
        /// Reads the file again. Every value is parsed before any is set, so a file that cannot
        /// be read throws and leaves the values in force.
        /// </summary>
        public void Reload()
        {
            fileValues = Read();
            List<KeyValuePair<ConfigEntryBase, object>> parsed = new List<KeyValuePair<ConfigEntryBase, object>>();
            foreach (ConfigEntryBase entry in entries)
            {
                string text;
                if (fileValues.TryGetValue(entry.Section + "\n" + entry.Key, out text))
                    parsed.Add(new KeyValuePair<ConfigEntryBase, object>(entry, entry.Parse(text)));
            }
            foreach (KeyValuePair<ConfigEntryBase, object> p in parsed)
                p.Key.BoxedValue = p.Value;
        }

        // Keyed by "section\nkey"; lines are "[Section]", "Key = value", or comments after '#'.
        private Dictionary<string, string> Read()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (!File.Exists(ConfigFilePath))
                return values;
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2).Trim();
                else if (line.Length > 0 && !line.StartsWith("#") && eq > 0)
                    values[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            return values;
        }

        private void Save()
        {
            List<string> sections = new List<string>();
            foreach (ConfigEntryBase entry in entries)
                if (!sections.Contains(entry.Section))
                    sections.Add(entry.Section);

            using StringWriter w = new StringWriter(CultureInfo.InvariantCulture);
            foreach (string section in sections)
            {
                w.WriteLine("[" + section + "]");
                foreach (ConfigEntryBase entry in entries)
                {
                    if (entry.Section != section)
                        continue;
                    w.WriteLine();
                    // Descriptions are written as plain '# ' lines with no setting type or default
                    // value, unlike BepInEx, which writes '## ' before the description and adds '#
                    // Setting type:' and '# Default value:' lines.
                    foreach (string line in entry.Description.Split('\n'))
                        w.WriteLine("# " + line);
                    w.WriteLine(entry.Key + " = " + entry.Serialize());
                }
                w.WriteLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, w.ToString());
        }
    }
}
