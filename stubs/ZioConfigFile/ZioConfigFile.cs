// Stand-in for ZioConfigFile, which no registry serves: a settings file over a real Zio file
// system, written as [Section] headers, "## description" lines and "Key = Value" lines. Only the
// members the plug-in calls, for the types it binds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;
using Zio;

namespace ZioConfigFile
{
    public class ZioConfigFile
    {
        private readonly IFileSystem _fileSystem;
        private readonly UPath _path;

        /// <summary>Every value by section and key, including those not bound in this run, so a save keeps them.</summary>
        private readonly Dictionary<string, Dictionary<string, string>> _values = new Dictionary<string, Dictionary<string, string>>();
        private readonly Dictionary<(string, string), string> _descriptions = new Dictionary<(string, string), string>();

        public ZioConfigFile(IFileSystem fileSystem, UPath path, bool saveOnInit)
        {
            _fileSystem = fileSystem;
            _path = path;
            string section = "";
            if (fileSystem.FileExists(path))
                foreach (string line in fileSystem.ReadAllText(path).Split('\n').Select(l => l.Trim()))
                {
                    if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                    else if (!line.StartsWith("#") && line.Contains(" = "))
                    {
                        int split = line.IndexOf(" = ", StringComparison.Ordinal);
                        Section(section)[line.Substring(0, split)] = line.Substring(split + 3);
                    }
                }
            if (saveOnInit) Save();
        }

        /// <summary>Reads the value back from the file, or adds it with its default.</summary>
        public ZioConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            _descriptions[(section, key)] = description;
            var entry = new ZioConfigEntry<T>(this, section, key, defaultValue);
            if (!Section(section).ContainsKey(key)) Set(section, key, defaultValue);
            return entry;
        }

        internal string Get(string section, string key) => Section(section)[key];

        internal void Set(string section, string key, object value)
        {
            Section(section)[key] = value switch
            {
                float f => f.ToString("R", CultureInfo.InvariantCulture),
                Color c => string.Join(", ", new[] { c.r, c.g, c.b, c.a }.Select(v => v.ToString("R", CultureInfo.InvariantCulture))),
                _ => Convert.ToString(value, CultureInfo.InvariantCulture)
            };
            Save();
        }

        private Dictionary<string, string> Section(string name) =>
            _values.TryGetValue(name, out Dictionary<string, string> s) ? s : _values[name] = new Dictionary<string, string>();

        private void Save()
        {
            var text = new StringBuilder();
            foreach (KeyValuePair<string, Dictionary<string, string>> section in _values.Where(s => s.Value.Count > 0))
            {
                text.Append('[').Append(section.Key).Append("]\n");
                foreach (KeyValuePair<string, string> kv in section.Value)
                {
                    if (_descriptions.TryGetValue((section.Key, kv.Key), out string d) && d.Length > 0) text.Append("## ").Append(d).Append('\n');
                    text.Append(kv.Key).Append(" = ").Append(kv.Value).Append('\n');
                }
                text.Append('\n');
            }
            _fileSystem.WriteAllText(_path, text.ToString());
        }
    }

    /// <summary>One bound setting; setting Value writes the file.</summary>
    public class ZioConfigEntry<T>
    {
        private readonly ZioConfigFile _file;
        private readonly string _section, _key;

        internal ZioConfigEntry(ZioConfigFile file, string section, string key, T defaultValue)
        {
            _file = file;
            _section = section;
            _key = key;
            _default = defaultValue;
        }

        private readonly T _default;

        public T Value
        {
            get
            {
                string text = _file.Get(_section, _key);
                // A value that no longer parses reads as the default.
                try { return (T)Parse(text); }
                catch (Exception) { return _default; }
            }
            set => _file.Set(_section, _key, value);
        }

        private static object Parse(string text)
        {
            if (typeof(T) == typeof(KeyboardShortcut)) return KeyboardShortcut.Deserialize(text);
            if (typeof(T) != typeof(Color)) return Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            float[] c = text.Split(',').Select(v => float.Parse(v.Trim(), CultureInfo.InvariantCulture)).ToArray();
            return new Color(c[0], c[1], c[2], c[3]);
        }
    }
}
