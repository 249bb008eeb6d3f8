// Stand-in for the Unity engine's PlayerPrefs: values kept in a file under
// Application.persistentDataPath, read on first use and written on Save().
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        class Values
        {
            /// <summary>
            /// Ints and strings sit in separate dictionaries, so one key can hold an int and a
            /// string at once here; in Unity, setting a key replaces whatever value it held.
            /// </summary>
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> Strings { get; set; } = new Dictionary<string, string>();
        }

        static Values s_values;
        static string s_path;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        // Read again whenever the data folder changed (the host or a test set another one).
        static Values Current
        {
            get
            {
                if (s_values == null || s_path != FilePath)
                {
                    s_path = FilePath;
                    s_values = File.Exists(s_path) ? JsonSerializer.Deserialize<Values>(File.ReadAllText(s_path)) : new Values();
                }
                return s_values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int value;
            return Current.Ints.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Current.Ints[key] = value;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            string value;
            return Current.Strings.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Current.Strings[key] = value;
        }

        public static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Current));
        }
    }
}
