/*
 * Holds a named set of agents together with forced prejudices between them, and builds game-ready
 * copies of the whole set. It can be built from a database row, which supplies its id, name and
 * optional description, or from a name alone. Agents are added and removed here, and removing an
 * agent also drops every forced prejudice that involves it, so the map never points at someone
 * outside the group. CloneForGame copies each agent and maps the forced prejudices onto the
 * copies. Global availability is a string flag in CustomSpecialFlags, and save and delete go
 * through the DataManager singleton.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Misc;
using Assets.Scripts.WorldData.Player;
using Dalrolin.Data;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Agents {
    public class CustomGroup {

        public string CustomSourceFile { get; set; }
        public string Name { get; private set; }
        public string Desc { get; private set; }

        /// <summary>
        /// Stays -1 for groups made with the name constructor; only the DataRow constructor sets
        /// it.
        /// </summary>
        public long DbRef = -1;
        public HashSet<AgentWorldData> Agents = new HashSet<AgentWorldData>();
        /// <summary>
        /// Key is the prejudiced agent and value is the target; ForcePrejudice allows each agent
        /// only one entry as a key.
        /// </summary>
        public Dictionary<AgentWorldData, AgentWorldData> ForcedPrejudices = new Dictionary<AgentWorldData, AgentWorldData>();
        public Dictionary<string, string> CustomSpecialFlags = new Dictionary<string, string>();

        /// <summary>
        /// A group with no availability flag counts as available; once the flag exists, it must
        /// equal the "on" option.
        /// </summary>
        public bool IsGloballyAvailable {
            get {
                return !CustomSpecialFlags.ContainsKey(AgentWorldData.GlobalAvailabilityKey) || // Not set
                    CustomSpecialFlags[AgentWorldData.GlobalAvailabilityKey] == AgentWorldData.GlobalAvailabilityOptionOn;                
            }
        }

        /// <summary>
        /// The description column may be absent, in which case TryGetString leaves Desc at whatever
        /// value it outputs for a miss.
        /// </summary>
        public CustomGroup(DataRow r) {
            DbRef = r.GetInt32("id");
            Name = r.GetString("name"); ;
            string desc;
            r.TryGetString("desc", out desc);
            Desc = desc;
        }

        public CustomGroup(string name, string desc = null) {
            Name = name;
            Desc = desc;
        }

        public void SetName(string name) {
            Name = name;
        }

        /// <summary>
        /// A null CustomSourceFile puts no limit on which agents may join. Agents is a HashSet, so
        /// adding the same agent again leaves the set unchanged after logging.
        /// </summary>
        public void AddAgent(AgentWorldData agent) {
            // Can't mix source locations
            if (CustomSourceFile != null && agent.CustomDataPackFile != CustomSourceFile) {
                throw new Exception("Can't add agent to group - agent must be in same source file as group");
            }
            Debugging.Log("Adding agent (db id: " + agent.DbRef + ") " + agent.Identity.FullName + " into group (db id: " + DbRef + ") " + Name);
            Agents.Add(agent);
        }

        /// <summary>
        /// Removes both the agent's own prejudice and any prejudice aimed at it. The keys are
        /// copied with ToList because removing entries while enumerating the live key collection
        /// would throw.
        /// </summary>
        public void RemoveAgent(AgentWorldData agent) {
            Agents.Remove(agent);
            ForcedPrejudices.Remove(agent);
            foreach (var key in ForcedPrejudices.Keys.ToList()) {
                if (ForcedPrejudices[key] == agent) {
                    ForcedPrejudices.Remove(key);
                }
            }
        }

        /// <summary>
        /// Iterates over a snapshot because RemoveAgent changes Agents during the loop.
        /// </summary>
        public void ClearAgents() {
            foreach (var a in Agents.ToList()) {
                RemoveAgent(a);
            }
        }

        /// <summary>
        /// Removes the entries keyed by both agents, which clears a mutual pair in both directions
        /// but also any other prejudice that 'against' held.
        /// </summary>
        public void ClearPrejudice(AgentWorldData isPrejudiced, AgentWorldData against) {
            ForcedPrejudices.Remove(isPrejudiced);
            ForcedPrejudices.Remove(against);
        }

        /// <summary>
        /// The duplicate check covers only isPrejudiced. With isMutual, Dictionary.Add throws if
        /// 'against' already has a forced prejudice, and the first entry stays in place.
        /// </summary>
        public void ForcePrejudice(AgentWorldData isPrejudiced, AgentWorldData against, bool isMutual = true) {
            if (ForcedPrejudices.ContainsKey(isPrejudiced)) {
                throw new Exception("Agent already has a forced prejudice. Only one forced prejudice is available for each survivor");
            }
            ForcedPrejudices.Add(isPrejudiced, against);
            if (isMutual) {
                ForcedPrejudices.Add(against, isPrejudiced);
            }
        }

        public Dictionary<AgentWorldData, Dictionary<AgentWorldData, SocialData.RelationshipStates>> GetPredictedRelationships() {
            return SocialData.GetPredictedRelationships(this);
        }

        public Dictionary<AgentWorldData, HashSet<AgentWorldData>> GetPredictedPrejudices() {
            return SocialData.GetPredictedPrejudices(this);
        }

        /// <summary>
        /// Builds a map from each original agent's DbRef to its clone; ToDictionary throws if two
        /// agents share a DbRef. Every ordered pair of clones is then checked against the
        /// originals, and where A is forced against B, A's clone gets B's clone as its
        /// Personal.ForcedPrejudice, so the copies reference each other and not the originals.
        /// </summary>
        public List<AgentWorldData> CloneForGame() {
            var old2new = (from agent in Agents
                           select new { agent, dbId = agent.DbRef } into a
                           select new { a, clone = a.agent.CloneAgent() } into a
                           select new { id = a.a.dbId, clone = a.clone }).ToDictionary(x => x.id, x => x.clone);
            // Re-associate personal prejudices
            foreach (KeyValuePair<long, AgentWorldData> old in old2new) {
                foreach (KeyValuePair<long, AgentWorldData> oldOther in old2new) {
                    if (old.Value == oldOther.Value) continue;
                    AgentWorldData oldAgent = (from a in this.Agents where a.DbRef == old.Key select a).First();
                    AgentWorldData oldAgainst = (from a in this.Agents where a.DbRef == oldOther.Key select a).First();
                    if (this.ForcedPrejudices.ContainsKey(oldAgent) && this.ForcedPrejudices[oldAgent] == oldAgainst) {
                        old.Value.Personal.ForcedPrejudice = oldOther.Value;
                    }
                }
            }
            var newSurvivors = old2new.Values.ToList();
            return newSurvivors;
        }

        /// <summary>
        /// Makes sure the key exists before setting it, so the flag ends up present and "on"
        /// whatever its earlier state; the off variant below mirrors this.
        /// </summary>
        public void SetCustomGroupGlobalOn() {
            if (!CustomSpecialFlags.ContainsKey(AgentWorldData.GlobalAvailabilityKey)) {
                CustomSpecialFlags.Add(AgentWorldData.GlobalAvailabilityKey, "");
            }
            CustomSpecialFlags[AgentWorldData.GlobalAvailabilityKey] = AgentWorldData.GlobalAvailabilityOptionOn;
        }

        public void SetCustomGroupGlobalOff() {
            if (!CustomSpecialFlags.ContainsKey(AgentWorldData.GlobalAvailabilityKey)) {
                CustomSpecialFlags.Add(AgentWorldData.GlobalAvailabilityKey, "");
            }
            CustomSpecialFlags[AgentWorldData.GlobalAvailabilityKey] = AgentWorldData.GlobalAvailabilityOptionOff;
        }

        public void SaveGroup() {
            Singleton<DataManager>.Instance.SaveGroup(this);
        }

        public void DeleteGroup() {
            Singleton<DataManager>.Instance.DeleteGroup(this);
        }
    }
}
