namespace Dalrolin.Unity
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Holds the player's accessibility options, each kept in the player preferences under
    /// "Accessibility." and its name, and the registered providers: interface components that
    /// change their look with an option, registered by the interface manager.
    /// </summary>
    public static class AccessibilityManager
    {
        public enum AccessibilityOptions
        {
            ColourBlind
        }

        public interface IAccessibilityProvider
        {
        }

        private static readonly HashSet<IAccessibilityProvider> providers = new HashSet<IAccessibilityProvider>();

        private static string GetKey(AccessibilityOptions option)
        {
            return "Accessibility." + option;
        }

        public static bool IsAccessibilityOptionSet(AccessibilityOptions option)
        {
            return PlayerPrefs.GetInt(GetKey(option), 0) != 0;
        }

        /// <summary>
        /// A provider registered twice is held once.
        /// </summary>
        public static void RegisterAccessibilityProvider(IAccessibilityProvider provider)
        {
            providers.Add(provider);
        }

        public static void UnregisterAccessibilityProvider(IAccessibilityProvider provider)
        {
            providers.Remove(provider);
        }
    }
}
