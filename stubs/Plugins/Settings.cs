// Stand-in for Xam.Plugins.Settings: the app's preferences, kept in settings.txt in the device
// folder (one "key<TAB>value" a line), so they outlive a restart.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using AndroidStub;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue, string fileName = null);
        bool GetValueOrDefault(string key, bool defaultValue, string fileName = null);
        int GetValueOrDefault(string key, int defaultValue, string fileName = null);
        Guid GetValueOrDefault(string key, Guid defaultValue, string fileName = null);
        bool AddOrUpdateValue(string key, string value, string fileName = null);
        bool AddOrUpdateValue(string key, bool value, string fileName = null);
        bool AddOrUpdateValue(string key, int value, string fileName = null);
        bool AddOrUpdateValue(string key, Guid value, string fileName = null);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    internal class FileSettings : ISettings
    {
        private static readonly object Gate = new object();

        private static string FilePath => Path.Combine(DeviceStorage.Root, "settings.txt");

        private static Dictionary<string, string> Load()
        {
            if (!File.Exists(FilePath)) return new Dictionary<string, string>();
            return File.ReadAllLines(FilePath).Select(l => l.Split(new[] { '\t' }, 2)).Where(p => p.Length == 2)
                .GroupBy(p => p[0]).ToDictionary(g => g.Key, g => g.Last()[1]);
        }

        private static T Get<T>(string key, T defaultValue, Func<string, T> parse)
        {
            lock (Gate)
                return Load().TryGetValue(key, out var text) ? parse(text) : defaultValue;
        }

        private static bool Set(string key, string value)
        {
            lock (Gate)
            {
                var values = Load();
                // Line breaks in a value are stored as spaces, so a value read back can differ
                // from the one saved, unlike the plugin, which keeps strings as written.
                values[key] = (value ?? string.Empty).Replace("\n", " ").Replace("\r", " ");
                File.WriteAllLines(FilePath, values.Select(kv => kv.Key + "\t" + kv.Value));
                return true;
            }
        }

        /// <summary>
        /// Every overload ignores fileName, so all values share settings.txt, unlike
        /// Xam.Plugins.Settings, which keeps a separate preferences file for each fileName.
        /// </summary>
        public string GetValueOrDefault(string key, string defaultValue, string fileName = null) => Get(key, defaultValue, s => s);
        public bool GetValueOrDefault(string key, bool defaultValue, string fileName = null) => Get(key, defaultValue, bool.Parse);
        public int GetValueOrDefault(string key, int defaultValue, string fileName = null) => Get(key, defaultValue, s => int.Parse(s, CultureInfo.InvariantCulture));
        public Guid GetValueOrDefault(string key, Guid defaultValue, string fileName = null) => Get(key, defaultValue, Guid.Parse);
        public bool AddOrUpdateValue(string key, string value, string fileName = null) => Set(key, value);
        public bool AddOrUpdateValue(string key, bool value, string fileName = null) => Set(key, value.ToString());
        public bool AddOrUpdateValue(string key, int value, string fileName = null) => Set(key, value.ToString(CultureInfo.InvariantCulture));
        public bool AddOrUpdateValue(string key, Guid value, string fileName = null) => Set(key, value.ToString());
    }
}
