using System.Collections.Generic;
using System.Data;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Templates.Agents.Demographics;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Agents
{
    /// <summary>
    /// A prejudice held by agents of one demographic against agents of another. The desc column
    /// holds the text that follows the holder's pronoun in the dossier ("distrusts the wealthy").
    /// </summary>
    public class Prejudice : DataTemplate
    {
        public Demographic HolderDemographic { get; private set; }
        public Demographic TargetDemographic { get; private set; }

        public Prejudice(DataRow r, Database db, Demographic holder, Demographic target) : base(r, db)
        {
            HolderDemographic = holder;
            TargetDemographic = target;
        }

        /// <summary>
        /// A stand-in with a name and text but no demographics, such as the editor's "Random"
        /// choice; a row, when given, supplies only the id.
        /// </summary>
        public Prejudice(DataRow r, Database db, string name, string desc)
        {
            if (r != null) Id = r.GetInt32("id");
            Name = name;
            Desc = desc;
        }

        /// <summary>
        /// The agents among the candidates who carry the target demographic.
        /// </summary>
        public HashSet<AgentWorldData> GetTargetsOfPrejudice(IEnumerable<AgentWorldData> candidates)
        {
            return candidates.Where(c => c.Personal.Demographics.Contains(TargetDemographic)).ToHashSet();
        }

        /// <summary>
        /// The prejudice text, followed by the names of those it falls on among the others, when
        /// there are any.
        /// </summary>
        public string GetText(AgentWorldData holder, IEnumerable<AgentWorldData> others)
        {
            var targets = GetTargetsOfPrejudice(others.Where(o => o != holder));
            return targets.Any() ? Desc + " (" + targets.FirstNames() + ")" : Desc;
        }
    }
}
