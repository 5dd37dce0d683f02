/*
 * Stand-in for BepInEx's config file: settings bound by section and key, read from and saved to a
 * cfg file of [Section] headers and "Key = Value" lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        /// <summary>In bind order.</summary>
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();
        /// <summary>Values read from the file, until their setting is bound.</summary>
        readonly Dictionary<ConfigDefinition, string> unbound = new Dictionary<ConfigDefinition, string>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                Read();
            }
            if (saveOnInit)
            {
                Save();
            }
        }

        public string ConfigFilePath { get; }

        /// <summary>Save after each change and after each Bind.</summary>
        public bool SaveOnConfigSet { get; set; } = true;

        /// <summary>Fired for every value change of any entry in this file.</summary>
        public event EventHandler<SettingChangedEventArgs> SettingChanged;

        public IEnumerable<ConfigDefinition> Keys => entries.Select(e => e.Definition).ToList();

        public ConfigEntryBase this[ConfigDefinition key] =>
            entries.FirstOrDefault(e => e.Definition.Equals(key)) ?? throw new KeyNotFoundException(key.ToString());

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));

        /// <summary>
        /// A setting bound again gives the same entry; a new one takes its value from the file
        /// when the file has a readable one.
        /// </summary>
        public ConfigEntry<T> Bind<T>(ConfigDefinition configDefinition, T defaultValue, ConfigDescription configDescription)
        {
            if (entries.FirstOrDefault(e => e.Definition.Equals(configDefinition)) is ConfigEntryBase existing)
            {
                return (ConfigEntry<T>)existing;
            }
            var entry = new ConfigEntry<T>(this, configDefinition, defaultValue, configDescription);
            if (unbound.TryGetValue(configDefinition, out var text))
            {
                entry.SetSerializedValue(text);
                unbound.Remove(configDefinition);
            }
            entries.Add(entry);
            if (SaveOnConfigSet)
            {
                Save();
            }
            return entry;
        }

        public bool TryGetEntry<T>(ConfigDefinition configDefinition, out ConfigEntry<T> entry)
        {
            entry = entries.FirstOrDefault(e => e.Definition.Equals(configDefinition)) as ConfigEntry<T>;
            return entry != null;
        }

        public void Save()
        {
            var lines = new List<string>();
            foreach (var section in entries.GroupBy(e => e.Definition.Section))
            {
                lines.Add($"[{section.Key}]");
                lines.AddRange(section.Select(e => $"{e.Definition.Key} = {e.GetSerializedValue()}"));
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllLines(ConfigFilePath, lines);
        }

        internal void OnSettingChanged(ConfigEntryBase entry)
        {
            SettingChanged?.Invoke(this, new SettingChangedEventArgs(entry));
            if (SaveOnConfigSet)
            {
                Save();
            }
        }

        void Read()
        {
            var section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                var split = line.IndexOf('=');
                if (line.StartsWith("#") || split < 0)
                {
                    continue;
                }
                unbound[new ConfigDefinition(section, line.Substring(0, split).Trim())] = line.Substring(split + 1).Trim();
            }
        }
    }

    public sealed class SettingChangedEventArgs : EventArgs
    {
        public SettingChangedEventArgs(ConfigEntryBase changedSetting) => ChangedSetting = changedSetting;

        public ConfigEntryBase ChangedSetting { get; }
    }
}
