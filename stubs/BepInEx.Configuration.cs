// Stand-in for BepInEx.Configuration: ConfigFile binds entries and reads and writes a real .cfg text file
// in BepInEx's layout ([Section], "## description", "# Setting type", "# Default value", "key = value",
// sections in name order); values already in the file are taken on Bind (bool, int, float, string, enum,
// invariant culture); setting ConfigEntry.Value saves the file when SaveOnConfigSet is on.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Logging;

namespace BepInEx.Configuration
{
    public class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        /// <summary>
        /// This stub accepts any section or key text. BepInEx's ConfigDefinition also throws
        /// ArgumentException when either one has leading or trailing whitespace or contains =, [,
        /// ], quotes, a backslash, a tab or a newline.
        /// </summary>
        public ConfigDefinition(string section, string key)
        {
            Section = section ?? throw new ArgumentNullException(nameof(section));
            Key = key ?? throw new ArgumentNullException(nameof(key));
        }
        public string Section { get; }
        public string Key { get; }
        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => (Section, Key).GetHashCode();
        public override string ToString() => Section + "." + Key;
    }

    public class ConfigDescription
    {
        /// <summary>
        /// This stub keeps only a description string. BepInEx's ConfigDescription also takes
        /// acceptable values and tags, so no value range or value list is enforced or written here.
        /// </summary>
        public ConfigDescription(string description) => Description = description ?? "";
        public string Description { get; }
        public static ConfigDescription Empty { get; } = new ConfigDescription("");
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = configFile; Definition = definition; SettingType = settingType; DefaultValue = defaultValue;
            Description = description ?? ConfigDescription.Empty;
        }
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => TomlTypeConverter.ConvertToString(BoxedValue, SettingType);

        public void SetSerializedValue(string value)
        {
            try { BoxedValue = TomlTypeConverter.ConvertToValue(value, SettingType); }
            catch (Exception e)
            {
                ConfigFile.Log.LogWarning($"Config value of setting \"{Definition}\" could not be parsed and will be ignored. Reason: {e.Message}; Value: {value}");
            }
        }

        internal void WriteDescription(StringBuilder sb)
        {
            if (!string.IsNullOrEmpty(Description.Description))
                foreach (string line in Description.Description.Replace("\r\n", "\n").Split('\n'))
                    sb.Append("## ").Append(line).Append('\n');
            sb.Append("# Setting type: ").Append(SettingType.Name).Append('\n');
            sb.Append("# Default value: ").Append(TomlTypeConverter.ConvertToString(DefaultValue, SettingType)).Append('\n');
            if (SettingType.IsEnum)
                sb.Append("# Acceptable values: ").Append(string.Join(", ", Enum.GetNames(SettingType))).Append('\n');
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, typeof(T), defaultValue, description) => value = defaultValue;

        public T Value
        {
            get => value;
            // This stub compares and saves directly. BepInEx first clamps the value to the
            // description's acceptable values, then raises the SettingChanged events before
            // saving; this stub has no such events.
            set
            {
                if (Equals(this.value, value)) return;
                this.value = value;
                if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    public class ConfigFile
    {
        internal static readonly ManualLogSource Log = new ManualLogSource("BepInEx");

        readonly object ioLock = new object();
        readonly BepInPlugin ownerMetadata;
        readonly Dictionary<ConfigDefinition, ConfigEntryBase> entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        readonly Dictionary<ConfigDefinition, string> orphanedEntries = new Dictionary<ConfigDefinition, string>();

        public ConfigFile(string configPath, bool saveOnInit) : this(configPath, saveOnInit, null) { }

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata)
        {
            ConfigFilePath = Path.GetFullPath(configPath ?? throw new ArgumentNullException(nameof(configPath)));
            this.ownerMetadata = ownerMetadata;
            if (File.Exists(ConfigFilePath)) Read();
            else if (saveOnInit) Save();
        }

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
            => Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            if (!TomlTypeConverter.CanConvert(typeof(T)))
                throw new ArgumentException($"Type {typeof(T)} is not supported by the config system.");
            var definition = new ConfigDefinition(section, key);
            lock (ioLock)
            {
                if (entries.TryGetValue(definition, out ConfigEntryBase existing))
                    return existing as ConfigEntry<T> ?? throw new InvalidOperationException($"Setting \"{definition}\" is already bound with type {existing.SettingType.Name}.");
                var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
                entries[definition] = entry;
                if (orphanedEntries.TryGetValue(definition, out string text))
                {
                    entry.SetSerializedValue(text);
                    orphanedEntries.Remove(definition);
                }
                if (SaveOnConfigSet) Save();
                return entry;
            }
        }

        /// <summary>Writes every bound entry, and the values of the file that no entry binds, to the .cfg file.</summary>
        public void Save()
        {
            lock (ioLock)
            {
                var sb = new StringBuilder();
                if (ownerMetadata != null)
                {
                    sb.Append("## Settings file was created by plugin ").Append(ownerMetadata.Name).Append(" v").Append(ownerMetadata.Version).Append('\n');
                    sb.Append("## Plugin GUID: ").Append(ownerMetadata.GUID).Append('\n').Append('\n');
                }
                var all = entries.Select(kv => (def: kv.Key, entry: kv.Value, value: kv.Value.GetSerializedValue()))
                    .Concat(orphanedEntries.Select(kv => (def: kv.Key, entry: (ConfigEntryBase)null, value: kv.Value)));
                foreach (var section in all.GroupBy(x => x.def.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
                {
                    sb.Append('[').Append(section.Key).Append(']').Append('\n');
                    foreach (var item in section)
                    {
                        sb.Append('\n');
                        item.entry?.WriteDescription(sb);
                        sb.Append(item.def.Key).Append(" = ").Append(item.value).Append('\n');
                    }
                    sb.Append('\n');
                }
                Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
                File.WriteAllText(ConfigFilePath, sb.ToString(), new UTF8Encoding(false));
            }
        }

        void Read()
        {
            lock (ioLock)
            {
                string section = "";
                foreach (string raw in File.ReadAllLines(ConfigFilePath))
                {
                    string line = raw.Trim();
                    if (line.StartsWith("#")) continue;
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2);
                        continue;
                    }
                    int eq = line.IndexOf('=');
                    if (eq < 0) continue;
                    var definition = new ConfigDefinition(section, line.Substring(0, eq).Trim());
                    string value = line.Substring(eq + 1).Trim();
                    if (entries.TryGetValue(definition, out ConfigEntryBase entry)) entry.SetSerializedValue(value);
                    else orphanedEntries[definition] = value;
                }
            }
        }
    }

    internal static class TomlTypeConverter
    {
        /// <summary>
        /// This stub accepts only bool, int, float, string and enums. BepInEx also converts the
        /// other integral types, double and decimal, and lets plugins register their own
        /// converters.
        /// </summary>
        public static bool CanConvert(Type type) =>
            type == typeof(bool) || type == typeof(int) || type == typeof(float) || type == typeof(string) || type.IsEnum;

        public static string ConvertToString(object value, Type type)
        {
            if (type == typeof(string)) return Escape((string)value);
            if (type == typeof(bool)) return ((bool)value).ToString().ToLowerInvariant();
            if (type == typeof(int)) return ((int)value).ToString(CultureInfo.InvariantCulture);
            if (type == typeof(float)) return ((float)value).ToString(CultureInfo.InvariantCulture);
            return value.ToString();
        }

        public static object ConvertToValue(string text, Type type)
        {
            if (type == typeof(string)) return Unescape(text);
            if (type == typeof(bool)) return bool.Parse(text);
            if (type == typeof(int)) return int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
            if (type == typeof(float)) return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            return Enum.Parse(type, text, true);
        }

        static string Escape(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            var sb = new StringBuilder(text.Length + 2);
            foreach (char c in text)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '"': sb.Append("\\\""); break;
                    case '\'': sb.Append("\\'"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        static string Unescape(string text)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf('\\') < 0) return text ?? "";
            var sb = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c != '\\' || i + 1 == text.Length) { sb.Append(c); continue; }
                char n = text[++i];
                sb.Append(n == 'n' ? '\n' : n == 'r' ? '\r' : n == 't' ? '\t' : n);
            }
            return sb.ToString();
        }
    }
}
