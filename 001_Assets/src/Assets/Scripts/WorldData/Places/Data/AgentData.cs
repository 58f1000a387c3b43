/*
 * Tracks which agents are at a place, keeping living agents and dead ones in separate sets, and
 * offers filtered views of them. Registering or deregistering an agent repeats the same call on
 * each parent up the place hierarchy until the root, so every ancestor's sets also hold the agent.
 * Each view builds a new set on every read.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Broadcast;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Scenarios;
using Dalrolin.Core;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using ZafehouseDiaries.Unity.Entities;
using Obituary = Assets.Scripts.WorldData.Agents.Injuries.Obituary;
using Severity = Assets.Scripts.WorldData.Templates.Agents.Injuries.Severity;

namespace Assets.Scripts.WorldData.Places.Data
{
    public class AgentData
    {
        public HashSet<AgentWorldData> AgentsHere = new HashSet<AgentWorldData>();
        public HashSet<AgentWorldData> Morgue = new HashSet<AgentWorldData>();

        private readonly PlaceData _place;

        public MovementController Movement;

        public AgentData(PlaceData place)
        {
            _place = place;
            Movement = new MovementController(_place);
        }

        /// <summary>
        /// Union of living and dead; an agent present in both sets appears once.
        /// </summary>
        public HashSet<AgentWorldData> LivingAndDead { get { return AgentsHere.Concat(Morgue).ToHashSet(); } }

        public HashSet<AgentWorldData> NonRejectedDead
        { get { return Morgue.Where(a => a.Status.Obituary.Flag != Obituary.Flags.REJECTED).ToHashSet(); } }

        /// <summary>
        /// Living agents are split by whether the player of the Domain above the agent's town lists
        /// them in BlockAdditionalRelationshipAdjustments. This view keeps those not listed and the
        /// next keeps those listed, so together they cover every living agent here.
        /// </summary>
        public HashSet<AgentWorldData> RelEventAvailable
        { get { return AgentsHere.Living().Where(a => !(a.Place.CurrentLocation.Town.Hierarchy.Parent as Domain).Player.Social.BlockAdditionalRelationshipAdjustments.Contains(a)).ToHashSet(); } }

        public HashSet<AgentWorldData> NoRelEventAvailable
        { get { return AgentsHere.Living().Where(a => (a.Place.CurrentLocation.Town.Hierarchy.Parent as Domain).Player.Social.BlockAdditionalRelationshipAdjustments.Contains(a)).ToHashSet(); } }

        public void RegisterAgent(AgentWorldData agent, bool output = false)
        {
            if (output) Debugging.Log($"{_place.Template.Name}: registering agent: {agent.Identity.FullName} (is dead: {agent.Status.IsDead})");

            // The set is picked by IsDead at call time, and deregistration picks the same way, so
            // it only finds the agent if its dead status is unchanged since registration.
            if (agent.Status.IsDead) Morgue.Add(agent);
            else AgentsHere.Add(agent);

            if (!_place.Hierarchy.IsRoot) _place.Hierarchy.Parent.Agents.RegisterAgent(agent, output);
        }

        public void DeregisterAgent(AgentWorldData agent, bool output = false)
        {
            if (output) Debugging.Log(_place.Template.Name + ":DEregistering agent: " + agent.Identity.FullName + " (is dead: " + agent.Status.IsDead + ")");

            if (agent.Status.IsDead) Morgue.Remove(agent);
            else AgentsHere.Remove(agent);

            if (!_place.Hierarchy.IsRoot) _place.Hierarchy.Parent.Agents.DeregisterAgent(agent, output);
        }
    }
}
