// Stand-in for the Xam.Plugins.Settings package (not served here): a key/value store kept in
// settings.json in the app's data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        string GetValueOrDefault(string key, string defaultValue);
        int GetValueOrDefault(string key, int defaultValue);
        bool GetValueOrDefault(string key, bool defaultValue);
        DateTime GetValueOrDefault(string key, DateTime defaultValue);
        bool AddOrUpdateValue(string key, string value);
        bool AddOrUpdateValue(string key, int value);
        bool AddOrUpdateValue(string key, bool value);
        bool AddOrUpdateValue(string key, DateTime value);
        void Clear();
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        /// <summary>
        /// Settable here, so that another store can be swapped in; the plugin's own
        /// CrossSettings.Current has only a getter.
        /// </summary>
        public static ISettings Current { get; set; } = new FileSettings();
    }

    /// <summary>Values are kept as invariant text; every change is written to the file at once.</summary>
    public class FileSettings : ISettings
    {
        static readonly JsonSerializerSettings Json = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public string FilePath { get; }

        public FileSettings()
        {
            var dir = Environment.GetEnvironmentVariable("ZALRARIA_DATA");
            if (string.IsNullOrEmpty(dir))
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Zalraria");
            Directory.CreateDirectory(dir);
            FilePath = Path.Combine(dir, "settings.json");
            if (File.Exists(FilePath))
                _values = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath), Json) ?? _values;
        }

        T Get<T>(string key, T defaultValue, Func<string, T> parse)
        {
            lock (_values)
                return _values.TryGetValue(key, out var text) && text != null ? parse(text) : defaultValue;
        }

        bool Set(string key, string text)
        {
            lock (_values)
            {
                _values[key] = text;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(_values, Formatting.Indented));
            }
            return true;
        }

        public string GetValueOrDefault(string key, string defaultValue) => Get(key, defaultValue, t => t);
        public int GetValueOrDefault(string key, int defaultValue) => Get(key, defaultValue, t => int.Parse(t, Inv));
        public bool GetValueOrDefault(string key, bool defaultValue) => Get(key, defaultValue, bool.Parse);
        public DateTime GetValueOrDefault(string key, DateTime defaultValue) => Get(key, defaultValue, t => DateTime.Parse(t, Inv, DateTimeStyles.RoundtripKind));

        public bool AddOrUpdateValue(string key, string value) => Set(key, value);
        public bool AddOrUpdateValue(string key, int value) => Set(key, value.ToString(Inv));
        public bool AddOrUpdateValue(string key, bool value) => Set(key, value.ToString(Inv));
        public bool AddOrUpdateValue(string key, DateTime value) => Set(key, value.ToString("o", Inv));

        public void Clear()
        {
            lock (_values)
            {
                _values.Clear();
                File.WriteAllText(FilePath, "{}");
            }
        }
    }
}
