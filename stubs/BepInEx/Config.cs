// Stand-in for BepInEx's configuration and logging: a ConfigFile of "[Section]" and "Key = value" lines,
// read on Bind and written back whole when a value is set; a ManualLogSource printing "[Level:Source] text".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        readonly string _path;
        readonly Dictionary<string, string> _read = new();
        readonly List<ConfigEntryBase> _entries = new();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith('[')) section = line.Trim('[', ']');
                else if (eq > 0 && !line.StartsWith('#')) _read[section + "." + line[..eq].Trim()] = line[(eq + 1)..].Trim();
            }
        }

        /// <summary>
        /// Binding the same section and key twice adds a second entry here, and Save then writes
        /// both; BepInEx returns the entry already bound.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(this, section, key, description, defaultValue);
            if (_read.TryGetValue(section + "." + key, out string text)) entry.Parse(text);
            _entries.Add(entry);
            return entry;
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            var lines = new List<string>();
            foreach (var group in _entries.GroupBy(e => e.Section))
            {
                lines.Add($"[{group.Key}]");
                foreach (var e in group) lines.AddRange(new[] { "## " + e.Description, $"{e.Key} = {e.Text}", "" });
            }
            File.WriteAllLines(_path, lines);
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; protected init; }
        public string Key { get; protected init; }
        public string Description { get; protected init; }
        internal abstract string Text { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        readonly ConfigFile _file;
        T _value;

        internal ConfigEntry(ConfigFile file, string section, string key, string description, T value)
        {
            (_file, Section, Key, Description, _value) = (file, section, key, description, value);
        }

        public T Value
        {
            get => _value;
            set { _value = value; _file.Save(); }
        }

        internal override string Text => Convert.ToString(_value, CultureInfo.InvariantCulture);

        internal void Parse(string text) => _value = typeof(T).IsEnum
            ? (T)Enum.Parse(typeof(T), text, true)
            : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string sourceName) => SourceName = sourceName;
        public void LogInfo(object data) => Console.WriteLine($"[Info:{SourceName}] {data}");
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{SourceName}] {data}");
    }
}
