// Stand-in for Xamarin.Essentials FileSystem, Preferences and SecureStorage (Xamarin.Essentials): the app data folder comes from COMBINEDAPP_APPDATA; preferences and secure values are kept as JSON files in it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>COMBINEDAPP_APPDATA, else &lt;LocalApplicationData&gt;/CombinedApp; read on each call and created if missing.</summary>
        public static string AppDataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("COMBINEDAPP_APPDATA");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CombinedApp");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }

    /// <summary>A string-to-string map kept in a JSON file of the app data folder, read and written on each use.</summary>
    static class JsonStore
    {
        static readonly object Gate = new object();

        public static T Use<T>(string fileName, Func<Dictionary<string, string>, (T Result, bool Changed)> action)
        {
            lock (Gate)
            {
                var path = Path.Combine(FileSystem.AppDataDirectory, fileName);
                // The whole file is reread on every call, so edits made outside the process show
                // up at once. A file that is not a JSON object of strings makes every call throw
                // JsonException.
                var map = File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
                var (result, changed) = action(map);
                if (changed) File.WriteAllText(path, JsonSerializer.Serialize(map, new JsonSerializerOptions { WriteIndented = true }));
                return result;
            }
        }
    }

    public static class Preferences
    {
        const string FileName = "preferences.json";

        public static bool ContainsKey(string key) => JsonStore.Use(FileName, m => (m.ContainsKey(key), false));
        public static void Remove(string key) => JsonStore.Use(FileName, m => (0, m.Remove(key)));
        public static void Clear() => JsonStore.Use(FileName, m => { m.Clear(); return (0, true); });

        // A null string removes the key, as on the phone.
        public static void Set(string key, string value) => Store(key, value);
        public static void Set(string key, int value) => Store(key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, long value) => Store(key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, bool value) => Store(key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, double value) => Store(key, value.ToString("R", CultureInfo.InvariantCulture));

        public static string Get(string key, string defaultValue) => Read(key, out var s) ? s : defaultValue;
        public static int Get(string key, int defaultValue) => Read(key, out var s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
        public static long Get(string key, long defaultValue) => Read(key, out var s) && long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;
        public static bool Get(string key, bool defaultValue) => Read(key, out var s) && bool.TryParse(s, out var v) ? v : defaultValue;
        public static double Get(string key, double defaultValue) => Read(key, out var s) && double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : defaultValue;

        static void Store(string key, string value) => JsonStore.Use(FileName, m =>
        {
            if (value == null) return (0, m.Remove(key));
            m[key] = value;
            return (0, true);
        });

        static bool Read(string key, out string value)
        {
            var (found, v) = JsonStore.Use(FileName, m => ((m.TryGetValue(key, out var s), s), false));
            value = v;
            return found;
        }
    }

    public static class SecureStorage
    {
        const string FileName = "secure_storage.json";

        /// <summary>The stored value, or null when the key is not stored.</summary>
        public static Task<string> GetAsync(string key) => Task.FromResult(JsonStore.Use(FileName, m => (m.TryGetValue(key, out var s) ? s : null, false)));

        public static Task SetAsync(string key, string value)
        {
            // Values are kept as plain text in the JSON file, with no encryption, unlike the
            // library, which protects them with a key from the Android Keystore.
            JsonStore.Use(FileName, m => { m[key] = value; return (0, true); });
            return Task.CompletedTask;
        }

        public static bool Remove(string key) => JsonStore.Use(FileName, m => { var removed = m.Remove(key); return (removed, removed); });

        public static void RemoveAll() => JsonStore.Use(FileName, m => { m.Clear(); return (0, true); });
    }
}
