// Stand-in for the Unity engine: PlayerPrefs (Save writes JSON under Application.persistentDataPath).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_values;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_values == null) Load();
                return s_values;
            }
        }

        static void Load()
        {
            s_values = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return;
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(FilePath)))
            {
                JsonElement root = doc.RootElement;
                if (root.TryGetProperty("ints", out JsonElement ints))
                    foreach (JsonProperty p in ints.EnumerateObject()) s_values[p.Name] = p.Value.GetInt32();
                if (root.TryGetProperty("floats", out JsonElement floats))
                    foreach (JsonProperty p in floats.EnumerateObject()) s_values[p.Name] = p.Value.GetSingle();
                if (root.TryGetProperty("strings", out JsonElement strings))
                    foreach (JsonProperty p in strings.EnumerateObject()) s_values[p.Name] = p.Value.GetString();
            }
        }

        /// <summary>
        /// Values reach the file only here; Unity also writes them when the application quits,
        /// while this stub's ResetMemory drops anything set since the last Save.
        /// </summary>
        public static void Save()
        {
            var ints = new SortedDictionary<string, int>();
            var floats = new SortedDictionary<string, float>();
            var strings = new SortedDictionary<string, string>();
            foreach (KeyValuePair<string, object> kv in Values)
            {
                if (kv.Value is int i) ints[kv.Key] = i;
                else if (kv.Value is float f) floats[kv.Key] = f;
                else strings[kv.Key] = (string)kv.Value;
            }
            var all = new Dictionary<string, object> { { "ints", ints }, { "floats", floats }, { "strings", strings } };
            File.WriteAllText(FilePath, JsonSerializer.Serialize(all, new JsonSerializerOptions { WriteIndented = true }));
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            Values[key] = value;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value ?? "";
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteAll()
        {
            Values.Clear();
        }

        internal static void ResetMemory()
        {
            s_values = null;
        }
    }
}
