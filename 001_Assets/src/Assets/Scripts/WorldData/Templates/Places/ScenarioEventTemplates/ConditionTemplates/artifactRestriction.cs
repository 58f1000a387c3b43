using System.Data;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates
{
    /// <summary>
    /// Condition that restricts how many artifacts of a given template
    /// are present where the focal agents are
    /// </summary>
    public class ArtifactRestriction : ConditionTemplate
    {
        public ArtifactTemplate ArtifactRequired { get; private set; }

        public int Min { get; private set; }
        public int Max { get; private set; }

        public bool MustBeVisible { get; private set; }

        public ArtifactRestriction(ArtifactTemplate art, string flagString, DataRow data, Database db) : base(
            flagString, data, db)
        {
            ArtifactRequired = art;

            // Sets the lowest count of matching artifacts that must be present.
            Min = data.GetInt32("at_least_here");
            // Sets the highest count allowed; a value of zero or less means there is no upper
            // limit.
            Max = data.GetInt32("at_most_here");
            MustBeVisible = data.GetBool("visible_only");
        }

        public override bool ConditionsMet(Sector town, System.Collections.Generic.IEnumerable<AgentWorldData> focalAgents)
        {
            // note this assumes all people were in the same place and are fed through the arguments for this reason
            // (this check doesn't happen at the town level)
            var loc = focalAgents.First().Place.CurrentLocation;

            // Only building locations are checked; other categories throw rather than returning
            // false.
            if (loc.Category != Location.Categories.BUILDING)
            {
                throw new System.Exception("Can only check room restriction if focal agents are in a building");
            }
 
            // Matching is by template reference, not by name.
            var arts = loc.Artifacts.ArtifactsHere.Where(x => x.Template == ArtifactRequired);

            if (MustBeVisible)
            {
                // Hidden copies of the artifact do not count when the condition asks for visible
                // ones only.
                arts = arts.Where(a => a.Concealment.Flag == ConcealmentState.Flags.VISIBLE);
            }
            
            var numArt = arts.Count();

            if (numArt < Min)
            {
                return false;
            }

            // Because Max of 0 means no limit, a rule of "none here" cannot be expressed with Max.
            if (Max > 0 && numArt > Max)
            {
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            return "ARTIFACT SNAPSHOT: "
                + ArtifactRequired.Name + " | min/max: "
                + Min + "/" + Max + " | must be visible: "
                + MustBeVisible;
        }
    }
}
