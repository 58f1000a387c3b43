using System;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Modifiers;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Templates;
using Dalrolin.Unity.Entities;

namespace Assets.Scripts.WorldData.Agents
{
    /// <summary>
    /// An agent's own timed modifiers. A modifier can be given by flag; it is then looked up in
    /// the loaded scenario's templates, or the core templates before a domain is loaded.
    /// </summary>
    public class AgentModifierData : ModifierData
    {
        private readonly AgentWorldData _agent;

        public AgentModifierData(AgentWorldData agent)
        {
            _agent = agent;
        }

        private static MiscTemplateManager Templates
        {
            get
            {
                return DomainGameEntity.IsDomainLoaded
                    ? DomainGameEntity.CurrentModel.ActiveSector.Scenario.Data.MiscTemplates
                    : DataManager.Instance.DataTemplates.MiscTemplates;
            }
        }

        public void AssignModifier(Modifier mod)
        {
            AssignModifier(mod, null);
        }

        public void AssignModifier(Modifier.Flags flag, DateTime? time = null)
        {
            AssignModifier(Templates.GetModifier(flag), time);
        }

        public override string ToString()
        {
            return _agent.Identity.FullName + ": " + string.Join(", ", GetMods().Select(m => m.Flag.ToString()));
        }
    }
}
