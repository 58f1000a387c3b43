using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.WorldData.Templates.Agents.Rumours
{
    /// <summary>
    /// Option whose string keys map to how strongly the rumour moves relationships.
    /// </summary>
    public class ImpactOption : RumourOption
    {
        public Dictionary<string, float> SubOptions = new Dictionary<string, float>();

        public ImpactOption(Dictionary<string, float> subOptions)
        {
            // Copies the caller's dictionary, as TargetOption does.
            SubOptions = subOptions.ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// The score of the selected key; an option with nothing selected adds no impact.
        /// </summary>
        public float GetImpactAsScore()
        {
            return SelectedKey == null ? 0f : SubOptions[SelectedKey];
        }

        public override List<string> GetSettings()
        {
            return SubOptions.Keys.ToList();
        }
    }
}
