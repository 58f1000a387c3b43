/*
 * A configurable part of a rumour: a symbol, a selected key, and settings supplied by the
 * subclass. GetEmbeddedString packs all three into one braced token that can be parsed back.
 */
using System.Collections.Generic;
using Assets.Scripts.Utilities;

namespace Assets.Scripts.WorldData.Templates.Agents.Rumours
{
    public abstract class RumourOption
    {
        public string OptionSymbol;
        public string SelectedKey { get; private set; }

        public abstract List<string> GetSettings();
        public void SelectByKey(string stringVal)
        {
            // Stores the key unchecked; it need not be one of GetSettings.
            SelectedKey = stringVal;
        }

        /// <summary>
        /// Return a string that, when parsed, will output the correct setting
        /// </summary>
        public virtual string GetEmbeddedString()
        {
            return "{[" + OptionSymbol + "][" + SelectedKey + "][" + GetSettings().JoinAsString("|", false) + "]}";
        }
    }
}
