// Stand-in for Unity's engine: PlayerPrefs, kept in a JSON file under Application.persistentDataPath (not the engine).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        // key -> [type ("s" or "i"), value]
        static Dictionary<string, string[]> prefs;
        /// <summary>
        /// Calls from any thread are serialized by this lock, unlike Unity, where PlayerPrefs may
        /// be called only from the main thread.
        /// </summary>
        static readonly object gate = new object();

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        /// <summary>
        /// Reload has no counterpart in Unity: it drops the in-memory copy so the next access
        /// rereads the file.
        /// </summary>
        internal static void Reload() { lock (gate) prefs = null; }

        static Dictionary<string, string[]> Prefs
        {
            get
            {
                if (prefs != null) return prefs;
                try { prefs = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath)); }
                catch (IOException) { } catch (JsonException) { } catch (System.UnauthorizedAccessException) { }
                return prefs ??= new Dictionary<string, string[]>();
            }
        }

        static void Set(string key, string type, string value)
        {
            lock (gate) { Prefs[key] = new[] { type, value }; Save(); }
        }

        static string Get(string key, string type)
        {
            lock (gate) return Prefs.TryGetValue(key, out var v) && v[0] == type ? v[1] : null;
        }

        public static void SetString(string key, string value) => Set(key, "s", value ?? "");
        public static string GetString(string key, string defaultValue = "") => Get(key, "s") ?? defaultValue;
        public static void SetInt(string key, int value) => Set(key, "i", value.ToString(CultureInfo.InvariantCulture));
        public static int GetInt(string key, int defaultValue = 0) { var v = Get(key, "i"); return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture); }
        public static bool HasKey(string key) { lock (gate) return Prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (gate) { if (Prefs.Remove(key)) Save(); } }
        public static void DeleteAll() { lock (gate) { Prefs.Clear(); Save(); } }

        // Every change is written at once, so a later run finds it even without an explicit Save.
        public static void Save()
        {
            lock (gate)
            {
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
            }
        }
    }
}
