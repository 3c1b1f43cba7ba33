// Stand-in for BepInEx: the plug-in base class, its config file (a real .cfg on disk) and its logger.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The version argument is ignored in this stub, while BepInEx keeps it as the plug-in's
        /// Version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; }
        public string GUID { get; }
        public string Name { get; }
    }

    public static class Paths { public static string ConfigPath = Path.Combine("BepInEx", "config"); }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), true);
        }

        public ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string sourceName)
    {
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>(string section, string key, T defaultValue, string description)
    {
        public string Section => section;
        public string Key => key;
        public T DefaultValue => defaultValue;
        public string Description => description;
        /// <summary>
        /// Setting Value here neither saves the file nor raises any event, whereas BepInEx saves on
        /// each change by default.
        /// </summary>
        public T Value { get; set; } = defaultValue;
    }

    // Reads the saved values when it opens, and writes every entry bound so far, in order, on each bind.
    public class ConfigFile
    {
        private readonly List<(string section, string key, string description, object defaultValue, Func<object> value)> entries = new();
        private readonly Dictionary<string, string> saved = new();

        /// <summary>
        /// saveOnInit is ignored in this stub, whereas BepInEx writes the file when it is true.
        /// </summary>
        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            string section = "";
            foreach (string line in File.Exists(configPath) ? File.ReadAllLines(configPath) : new string[0])
            {
                if (line.StartsWith("[")) section = line.Trim('[', ']');
                else if (line.Contains(" = ") && !line.StartsWith("#"))
                    saved[section + "/" + line.Substring(0, line.IndexOf(" = "))] = line.Substring(line.IndexOf(" = ") + 3);
            }
        }

        public string ConfigFilePath { get; }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T>(section, key, defaultValue, description);
            if (saved.TryGetValue(section + "/" + key, out string text))
                entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            entries.Add((section, key, description, defaultValue, () => entry.Value));
            Save();
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllLines(ConfigFilePath, entries.GroupBy(e => e.section).SelectMany(group => group.SelectMany(e => new[]
            {
                $"## {e.description}", $"# Default value: {Text(e.defaultValue)}", $"{e.key} = {Text(e.value())}", ""
            }).Prepend($"[{group.Key}]")));
        }

        private static string Text(object value)
            => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
