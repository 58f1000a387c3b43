using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.WorldData.GlobalFlags;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates;

namespace Assets.Scripts.WorldData.Templates.Places.EndingEvents
{
    /// <summary>
    /// One ending of a scenario (win or lose) and its conditions: a win needs them all to hold
    /// together; a loss comes of any one of them (every survivor dead, or a scenario's own
    /// deadline passing). Conditions from the content data stay across games; custom ones,
    /// registered by the scenario for one game, are cleared on reset.
    /// </summary>
    public class EndingEventTemplate
    {
        public enum EndingTypes
        {
            WIN,
            LOSE
        }

        public EndingTypes EndingType { get; private set; }

        private readonly List<ICondition> _conditions = new List<ICondition>();
        private readonly List<ICondition> _customConditions = new List<ICondition>();

        public EndingEventTemplate(EndingTypes ending)
        {
            EndingType = ending;
        }

        public void RegisterCondition(ICondition condition)
        {
            _conditions.Add(condition);
        }

        public void RegisterCustomCondition(ICondition condition)
        {
            _customConditions.Add(condition);
        }

        public void ResetCustomConditions()
        {
            _customConditions.Clear();
        }

        /// <summary>
        /// An ending with no condition at all can never be reached.
        /// </summary>
        public bool IsValid()
        {
            return _conditions.Any() || _customConditions.Any();
        }

        /// <summary>
        /// True when the conditions hold for the town's agents, the living and the dead (an ending
        /// may count the dead, as the lose ending does). In a scenario with an exit location the
        /// final (phase) check of a win also needs the survivors to have left town through it; the
        /// exit order asks without that, to know whether leaving is possible yet. With no
        /// condition at all the game cannot end.
        /// </summary>
        public bool CanEndGame(Sector town, bool isFinalCheck)
        {
            if (!IsValid() || !AreMet(_conditions.Concat(_customConditions).Select(c => c.ConditionsMet(town, town.Agents.LivingAndDead))))
                return false;

            return !(isFinalCheck && EndingType == EndingTypes.WIN
                     && town.Globals.FlagExists(GlobalData.CoreFlags.EXIT_LOCATION)
                     && town.Players.ActivePlayer.SurvivorsInTown);
        }

        private bool AreMet(IEnumerable<bool> results)
        {
            return EndingType == EndingTypes.WIN ? results.All(x => x) : results.Any(x => x);
        }

        /// <summary>
        /// Checks every condition, custom ones included, and reports each result.
        /// </summary>
        public bool SoftConditionCheck(Sector town, out string report)
        {
            var sb = new StringBuilder();
            sb.AppendLine("ENDING: " + EndingType);
            var results = new List<bool>();
            foreach (var condition in _conditions.Concat(_customConditions))
            {
                bool met = condition.ConditionsMet(town, town.Agents.LivingAndDead);
                results.Add(met);
                sb.AppendLine((_customConditions.Contains(condition) ? " - CUSTOM " : " - ") + condition + ": " + (met ? "MET" : "NOT MET"));
            }
            bool canEnd = IsValid() && AreMet(results);
            sb.AppendLine("CAN END: " + canEnd);
            report = sb.ToString();
            return canEnd;
        }
    }
}
