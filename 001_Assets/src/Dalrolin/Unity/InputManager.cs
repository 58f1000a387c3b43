namespace Dalrolin.Unity
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Key bindings of the basic inputs, each kept in the player preferences under "Input." and
    /// the input's name as its key names joined by commas, and the keys the game keeps for its own
    /// fixed uses, which no binding may take.
    /// </summary>
    public static class InputManager
    {
        public enum BasicInputs
        {
            Left,
            Right
        }

        private static readonly Dictionary<BasicInputs, KeyCode[]> defaultBindings = new Dictionary<BasicInputs, KeyCode[]>
        {
            { BasicInputs.Left, new[] { KeyCode.LeftArrow, KeyCode.A } },
            { BasicInputs.Right, new[] { KeyCode.RightArrow, KeyCode.D } },
        };

        private static readonly Dictionary<BasicInputs, List<KeyCode>> bindings = new Dictionary<BasicInputs, List<KeyCode>>();
        private static readonly HashSet<KeyCode> reservedKeys = new HashSet<KeyCode>();

        private static string GetKey(BasicInputs input)
        {
            return "Input." + input;
        }

        /// <summary>
        /// Binds every input: the player's saved keys where there are any, the defaults otherwise.
        /// Saved key names that no longer parse are dropped.
        /// </summary>
        public static void GenerateDefaultBindings()
        {
            bindings.Clear();
            foreach (BasicInputs input in Enum.GetValues(typeof(BasicInputs)))
            {
                var keys = new List<KeyCode>();
                var saved = PlayerPrefs.GetString(GetKey(input), string.Empty);
                foreach (var name in saved.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    KeyCode key;
                    if (Enum.TryParse(name, out key) && !reservedKeys.Contains(key) && !keys.Contains(key))
                    {
                        keys.Add(key);
                    }
                }

                if (keys.Count == 0)
                {
                    keys.AddRange(defaultBindings[input]);
                }
                bindings[input] = keys;
            }
        }

        public static void SaveBindings()
        {
            foreach (var pair in bindings)
            {
                PlayerPrefs.SetString(GetKey(pair.Key), string.Join(",", pair.Value));
            }
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Keeps the key for the game's fixed uses: a basic input bound to it loses it.
        /// </summary>
        public static void ReserveKey(KeyCode key)
        {
            reservedKeys.Add(key);
            foreach (var keys in bindings.Values)
            {
                keys.Remove(key);
            }
        }

        /// <summary>
        /// True on the frame any key bound to the input goes down; before the bindings are
        /// generated the defaults are read.
        /// </summary>
        public static bool GetBasicInputDown(BasicInputs input)
        {
            List<KeyCode> keys;
            IEnumerable<KeyCode> bound = bindings.TryGetValue(input, out keys) ? keys : (IEnumerable<KeyCode>)defaultBindings[input];
            foreach (var key in bound)
            {
                if (UnityEngine.Input.GetKeyDown(key))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
