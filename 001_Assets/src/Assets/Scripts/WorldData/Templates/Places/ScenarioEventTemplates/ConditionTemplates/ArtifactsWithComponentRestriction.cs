/*
 * Decides whether the building the focal agents occupy holds a wanted number of artifacts carrying
 * a given component, with the limits read from the data row as at_least_here, at_most_here and
 * visible_only. The component template comes from the caller, and the limits and visibility switch
 * are fixed at construction and reused on every check.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates
{
    public class ArtifactsWithComponentRestriction : ConditionTemplate
    {
        public ComponentTemplate ComponentRequired { get; private set; }
        public int Min { get; private set; }
        public int Max { get; private set; }
        public bool MustBeVisible { get; private set; }

        public ArtifactsWithComponentRestriction(ComponentTemplate prop, String flagString, DataRow data, Database db) : base(flagString, data, db)
        {
            ComponentRequired = prop;
            Min = data.GetInt32("at_least_here");
            Max = data.GetInt32("at_most_here");
            MustBeVisible = data.GetBool("visible_only");
        }


        public override bool ConditionsMet(Sector town, IEnumerable<AgentWorldData> focalAgents)
        {
            // Only the first focal agent's location is checked. First throws on an empty sequence,
            // and a location that is not a building raises an exception instead of returning
            // false.
            var location = focalAgents.First().Place.CurrentLocation;
            if (location.Category != Location.Categories.BUILDING)
            {
                throw new Exception("Can only check room restriction if focal agents are in a building");
            }

            var matches = location.Artifacts.ArtifactsHere.Where(x => x.Template.HasProperty(ComponentRequired.Flag));

            if (MustBeVisible)
            {
                matches = matches.Where(a => (a.Concealment.Flag == ConcealmentState.Flags.VISIBLE));
            }

            var count = matches.Count();
            if (count < Min)
                return false;
            // A Max of zero or less turns off the upper bound, while Min always applies: with Min
            // 2, Max 0 and five matches, the result is true.
            if (this.Max > 0 && count > Max)
                return false;
            return true;
        }

        public override string ToString()
        {
            return "ARTIFACT (COMPONENT) SNAPSHOT: " + this.ComponentRequired.Flag + " | min/max: " + Min + "/" + Max + " | must be visible: " + MustBeVisible;
        }
    }
}
