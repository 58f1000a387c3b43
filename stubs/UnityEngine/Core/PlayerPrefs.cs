// Stands in for the Unity engine's PlayerPrefs: preferences kept in a file in
// Application.persistentDataPath, read on first use and written by Save.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Only ints and strings can be stored here; Unity's PlayerPrefs also stores floats and has
    /// HasKey, DeleteKey and DeleteAll.
    /// </summary>
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.txt";

        private static Dictionary<string, object> values;
        private static string loadedFrom;

        /// <summary>The preferences of the current persistentDataPath, loaded when first needed.</summary>
        private static Dictionary<string, object> Values
        {
            get
            {
                // Preferences are kept in a plain text file under persistentDataPath, whereas
                // Unity keeps them in a platform store, such as the registry on Windows.
                string file = Path.Combine(Application.persistentDataPath, FileName);
                if (values == null || loadedFrom != file)
                {
                    values = Load(file);
                    loadedFrom = file;
                }
                return values;
            }
        }

        // Each line: a type letter (i for int, s for string), the escaped key and the escaped value, tab separated.
        private static Dictionary<string, object> Load(string file)
        {
            Dictionary<string, object> loaded = new Dictionary<string, object>(StringComparer.Ordinal);
            if (!File.Exists(file))
            {
                return loaded;
            }
            foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3)
                {
                    continue;
                }
                string key = Uri.UnescapeDataString(parts[1]);
                string text = Uri.UnescapeDataString(parts[2]);
                if (parts[0] == "i")
                {
                    loaded[key] = int.Parse(text, CultureInfo.InvariantCulture);
                }
                else
                {
                    loaded[key] = text;
                }
            }
            return loaded;
        }

        public static void Save()
        {
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, object> pair in Values)
            {
                string type = pair.Value is int ? "i" : "s";
                string value = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
                text.Append(type).Append('\t').Append(Uri.EscapeDataString(pair.Key)).Append('\t').Append(Uri.EscapeDataString(value)).Append('\n');
            }
            File.WriteAllText(loadedFrom, text.ToString(), Encoding.UTF8);
        }

        /// <summary>The engine writes the preferences when the application quits.</summary>
        internal static void SaveOnQuit()
        {
            if (values != null)
            {
                Save();
            }
        }

        public static int GetInt(string key, int defaultValue)
        {
            object value;
            return Values.TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static string GetString(string key, string defaultValue)
        {
            object value;
            return Values.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value ?? string.Empty;
        }
    }
}
