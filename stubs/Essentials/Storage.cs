// Stand-in for Xamarin.Essentials: FileSystem, SecureStorage and VersionTracking kept in files under the app data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        /// <summary>NORVENEX_DATA_DIR when set, else LocalApplicationData/NorveNex; read on every call.</summary>
        public static string AppDataDirectory => Folder(Environment.GetEnvironmentVariable("NORVENEX_DATA_DIR") is string dir && dir.Length > 0
            ? dir : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NorveNex"));

        public static string CacheDirectory => Folder(Path.Combine(AppDataDirectory, "cache"));

        static string Folder(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }

    /// <summary>
    /// Values are kept as plain JSON text in securestorage.json, whereas Xamarin.Essentials
    /// encrypts them with the platform keystore or keychain.
    /// </summary>
    public static class SecureStorage
    {
        static readonly JsonFile file = new JsonFile("securestorage.json");

        public static Task<string> GetAsync(string key) => Task.FromResult(file.Get(key));

        public static Task SetAsync(string key, string value)
        {
            file.Update(values => values[key] = value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var removed = false;
            file.Update(values => removed = values.Remove(key));
            return removed;
        }

        public static void RemoveAll() => file.Update(values => values.Clear());
    }

    public static class VersionTracking
    {
        static readonly JsonFile preferences = new JsonFile("preferences.json");

        public static string CurrentVersion => AppInfo.VersionString;

        public static string CurrentBuild => AppInfo.BuildString;

        /// <summary>Records this launch's version and build in the preferences file.</summary>
        public static void Track()
        {
            Remember("VersionTracking.Versions", CurrentVersion);
            Remember("VersionTracking.Builds", CurrentBuild);
        }

        static void Remember(string key, string value) => preferences.Update(values =>
        {
            if (!values.TryGetValue(key, out var list))
                values[key] = value;
            else if (Array.IndexOf(list.Split('|'), value) < 0)
                values[key] = list + "|" + value;
        });
    }

    /// <summary>A string map kept as one JSON file in FileSystem.AppDataDirectory.</summary>
    class JsonFile
    {
        static readonly object gate = new object();
        readonly string name;

        internal JsonFile(string name) => this.name = name;

        internal string Get(string key)
        {
            lock (gate)
                return Load(out _).TryGetValue(key, out var value) ? value : null;
        }

        internal void Update(Action<Dictionary<string, string>> change)
        {
            lock (gate)
            {
                var values = Load(out var path);
                change(values);
                File.WriteAllText(path, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }

        Dictionary<string, string> Load(out string path)
        {
            path = Path.Combine(FileSystem.AppDataDirectory, name);
            return (File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : null)
                ?? new Dictionary<string, string>();
        }
    }
}
