/*
 * TargetOption declares the three-way split of candidates that Rumour relies on. TargetOption<T>
 * maps setting keys to the objects they refer to. Its settings are the keys, and the selected key
 * resolves to an object.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Agents;

namespace Assets.Scripts.WorldData.Templates.Agents.Rumours
{
    public abstract class TargetOption : RumourOption
    {
        public abstract List<AgentWorldData> TargetSupporters(List<AgentWorldData> candidates);
        public abstract List<AgentWorldData> TargetDetractors(List<AgentWorldData> candidates);
        public abstract List<AgentWorldData> TargetNeutrals(List<AgentWorldData> candidates);
    }

    public abstract class TargetOption<T> : TargetOption where T : class
    {
        /// <summary>
        /// Throws if the selected key is missing from SubOptions or was never set.
        /// </summary>
        public T SelectedReference { get { return SubOptions[SelectedKey]; } }
        public Dictionary<string, T> SubOptions = new Dictionary<string, T>();

        protected TargetOption() { }

        protected TargetOption(Dictionary<string, T> subOptions)
        {
            SubOptions = subOptions.ToDictionary();
        }

        public void SelectByReference(T subOptionReference)
        {
            // Compares by reference because T is a class. It throws if no entry holds the given
            // object, and picks the first key if several do.
            SelectByKey(SubOptions.First(x => x.Value == subOptionReference).Key);
        }

        public override List<string> GetSettings()
        {
            return SubOptions.Keys.ToList();
        }
    }
}
