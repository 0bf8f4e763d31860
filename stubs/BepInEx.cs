// Stand-in for the BepInEx mod loader: the plugin attribute and base class, a log source, and a config file that is
// really read and written, with the members the plugin calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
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

        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
    }

    public static class Paths
    {
        // the config folder, BepInEx/config under the game folder; set by the host
        public static string ConfigPath = "BepInEx/config";
    }

    public class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public void LogInfo(object data) { Console.WriteLine("[Info   :" + SourceName + "] " + data); }
        public void LogWarning(object data) { Console.WriteLine("[Warning:" + SourceName + "] " + data); }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly string _path;
        // values read from the file that no entry has claimed yet
        Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();
        public Dictionary<ConfigDefinition, ConfigEntryBase> Entries { get; } = new Dictionary<ConfigDefinition, ConfigEntryBase>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (eq > 0) OrphanedEntries[new ConfigDefinition(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var def = new ConfigDefinition(section, key);
            ConfigEntryBase old;
            if (Entries.TryGetValue(def, out old)) return (ConfigEntry<T>)old;
            var e = new ConfigEntry<T>(this, def, defaultValue, configDescription);
            string saved;
            if (OrphanedEntries.TryGetValue(def, out saved))
            {
                // a saved text that doesn't parse leaves the default
                try { e.SetSerializedValue(saved); } catch (Exception) { }
                OrphanedEntries.Remove(def);
            }
            Entries[def] = e;
            return e;
        }

        public void Save()
        {
            var sb = new StringBuilder();
            string section = null;
            foreach (ConfigEntryBase e in Entries.Values.OrderBy(x => x.Definition.Section, StringComparer.Ordinal).ThenBy(x => x.Definition.Key, StringComparer.Ordinal))
            {
                if (e.Definition.Section != section) sb.AppendLine("[" + (section = e.Definition.Section) + "]").AppendLine();
                sb.AppendLine("## " + e.Description?.Description);
                string accepted = e.Description?.AcceptableValues?.ToDescriptionString();
                if (accepted != null) sb.AppendLine(accepted);
                sb.AppendLine(e.Definition.Key + " = " + e.GetSerializedValue()).AppendLine();
            }
            foreach (var o in OrphanedEntries) sb.AppendLine("[" + o.Key.Section + "]").AppendLine(o.Key.Key + " = " + o.Value).AppendLine();
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllText(_path, sb.ToString());
        }
    }

    public class ConfigDefinition
    {
        public string Section { get; }
        public string Key { get; }

        public ConfigDefinition(string section, string key) { Section = section; Key = key; }

        public override bool Equals(object obj) { var d = obj as ConfigDefinition; return d != null && d.Section == Section && d.Key == Key; }
        public override int GetHashCode() { return (Section + "\n" + Key).GetHashCode(); }
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }

        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags;
        }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        // the comment line Save writes above the value
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        readonly T _min, _max;

        public AcceptableValueRange(T minValue, T maxValue) { _min = minValue; _max = maxValue; }

        public override object Clamp(object value)
        {
            if (_min.CompareTo(value) > 0) return _min;
            return _max.CompareTo(value) < 0 ? _max : value;
        }
        public override string ToDescriptionString() { return "# Acceptable value range: From " + _min + " to " + _max; }
    }

    public class AcceptableValueList<T> : AcceptableValueBase
    {
        readonly T[] _values;

        public AcceptableValueList(params T[] acceptableValues) { _values = acceptableValues; }

        // The list is what a menu offers; a value outside it is kept, as the plugin handles such values itself.
        public override object Clamp(object value) { return value; }
        public override string ToDescriptionString() { return "# Acceptable values: " + string.Join(", ", _values); }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public abstract object BoxedValue { get; set; }

        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, ConfigDescription description)
        {
            ConfigFile = configFile;
            Definition = definition;
            SettingType = settingType;
            Description = description;
        }

        public void SetSerializedValue(string value)
        {
            BoxedValue = SettingType == typeof(string) ? value
                : SettingType.IsEnum ? Enum.Parse(SettingType, value.Trim(), true)
                : Convert.ChangeType(value.Trim(), SettingType, CultureInfo.InvariantCulture);
        }

        public string GetSerializedValue() { return Convert.ToString(BoxedValue, CultureInfo.InvariantCulture); }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        T _value;
        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), description)
        {
            _value = defaultValue;
        }

        public T Value
        {
            get { return _value; }
            set
            {
                if (Description?.AcceptableValues != null) value = (T)Description.AcceptableValues.Clamp(value);
                if (Equals(_value, value)) return;
                _value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.Save();
            }
        }

        public override object BoxedValue { get { return Value; } set { Value = (T)value; } }
    }
}
