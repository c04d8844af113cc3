// Stand-in for BepInEx, the plugin loader: plugin metadata, the loader that adds a plugin to a game
// object, logging to standard output, the paths, and .cfg settings that are read and written.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }

    public static class Paths
    {
        // Set by the host: the folder the game runs from.
        public static string GameRootPath { get; set; }
        public static string BepInExRootPath => Path.Combine(GameRootPath, "BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        // Loads a plugin as BepInEx does: its component is added to a game object of its own, so
        // its Awake runs at once.
        public static T LoadPlugin<T>() where T : BaseUnityPlugin
        {
            BepInPlugin info = typeof(T).GetCustomAttribute<BepInPlugin>();
            new ManualLogSource("BepInEx").LogMessage($"Loading [{info.Name} {info.Version}]");
            // Each plugin gets its own game object named after its GUID; BepInEx 5 adds every
            // plugin's component to one shared manager object.
            var host = new GameObject(info.GUID);
            return host.AddComponent<T>();
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string m_source;

        public ManualLogSource(string sourceName)
        {
            m_source = sourceName;
        }

        public void LogMessage(object data) => Write("Message", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);

        /// <summary>
        /// Lines go straight to standard output. In BepInEx a log source raises log events, and
        /// listeners such as the console and the disk log write them.
        /// </summary>
        private void Write(string level, object data) => Console.WriteLine($"[{level}:{m_source}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string m_path;
        // Values read from the file, by section and key.
        private readonly Dictionary<(string, string), string> m_read = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> m_entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            m_path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0) m_read[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // A second Bind of the same section and key makes a second entry, and both are
            // written; BepInEx returns the entry already bound for that key.
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            if (m_read.TryGetValue((section, key), out string text))
                entry.Value = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(text);
            m_entries.Add(entry);
            Save();
            return entry;
        }

        // Writes every bound setting, in BepInEx's layout.
        internal void Save()
        {
            // Only bound entries are written, so a key that is read from the file but never bound
            // is dropped; BepInEx keeps such keys and writes them back.
            var lines = new List<string>();
            string section = null;
            foreach (ConfigEntryBase entry in m_entries)
            {
                if (entry.Section != section) lines.AddRange(new[] { "[" + entry.Section + "]", "" });
                section = entry.Section;
                lines.Add("## " + entry.Description.Description);
                lines.Add(entry.Key + " = " + entry.Text);
                lines.Add("");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(m_path));
            File.WriteAllLines(m_path, lines);
        }
    }

    public abstract class ConfigEntryBase
    {
        internal string Section, Key;
        internal ConfigDescription Description;

        internal abstract string Text { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile m_file;
        private T m_value;

        internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description)
        {
            m_file = file;
            Section = section;
            Key = key;
            Description = description;
            m_value = defaultValue;
        }

        public event EventHandler SettingChanged;

        public T Value
        {
            get => m_value;
            set
            {
                if (Description.AcceptableValues != null) value = (T)Description.AcceptableValues.Clamp(value);
                if (Equals(value, m_value)) return;
                m_value = value;
                m_file.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal override string Text => m_value is bool b ? (b ? "true" : "false") : Convert.ToString(m_value, CultureInfo.InvariantCulture);
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        internal abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T m_min, m_max;

        /// <summary>
        /// Any pair is accepted; BepInEx throws when the minimum is greater than the maximum.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            m_min = minValue;
            m_max = maxValue;
        }

        internal override object Clamp(object value)
        {
            if (m_min.CompareTo(value) > 0) return m_min;
            return m_max.CompareTo(value) < 0 ? m_max : value;
        }
    }
}
