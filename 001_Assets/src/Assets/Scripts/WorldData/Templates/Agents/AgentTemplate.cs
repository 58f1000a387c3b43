using System.Collections.Generic;
using System.Data;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Managers.TextHelpers;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Templates.Agents.Demographics;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Agents
{
    /// <summary>
    /// A kind of agent. New agents take the survivor kind; it names them from the loaded name
    /// lists.
    /// </summary>
    public class AgentTemplate : DataTemplate
    {
        public bool IsSurvivor { get; private set; }

        /// <summary>
        /// First names by gender, each with its weight.
        /// </summary>
        public Dictionary<GenderDemographic.Flags, Dictionary<string, int>> FirstNames
        {
            get { return DataManager.Instance.FirstNames; }
        }

        public Dictionary<string, int> SecondNames
        {
            get { return DataManager.Instance.SecondNames; }
        }

        public AgentTemplate(DataRow r, Database db) : base(r, db)
        {
            IsSurvivor = r.GetBool("is_survivor");
        }

        /// <summary>
        /// Gives the agent a first and second name not among the used ones where possible. First
        /// names are only listed for men and women, so any other gender draws from either list.
        /// </summary>
        public void AssignName(AgentWorldData agent, HashSet<string> usedFirstNames, HashSet<string> usedSecondNames)
        {
            var gender = agent.Personal.Gender.Flag;
            if (!FirstNames.ContainsKey(gender))
                gender = FirstNames.Keys.ToList().Random();
            agent.Identity.FirstName = Names.GenerateFirstName(this, gender, true, usedFirstNames);
            agent.Identity.SecondName = Names.GenerateSecondName(this, true, usedSecondNames);
        }
    }
}
