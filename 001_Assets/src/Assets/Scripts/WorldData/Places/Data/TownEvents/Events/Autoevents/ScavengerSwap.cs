/*
 * Plays out a scheduled trade with scavengers at a location read from a town global flag. It
 * gathers up to five visible weapons there, taking unequipped ones first, and one concealed engine
 * part from anywhere in town. With both, the weapons are destroyed and the part is moved into a
 * random indoor room there and made visible. With weapons but no part, the weapons are destroyed
 * only when no living agent is present; in the other cases nothing in the world changes. The
 * report goes into the diary as a PostEventEntry, and the outcome text itself is empty.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.GlobalFlags;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Places;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using static Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.BaseEventTemplate;
using Dalrolin.Core;
using Dalrolin.Unity.Entities;
using System.Text;
using Assets.Scripts.WorldData.Artifacts;


namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Autoevents
{
    public class ScavengerSwap : SilentEvent
    {
        /// <summary>
        /// Resolved from the global flag on every access, so each use in DoIt reads the current
        /// association.
        /// </summary>
        public Location ScavengerLocation { get { return Location.Town.Globals.GetFlag<Location>(GlobalData.CoreFlags.SCAVENGER_LOCATION).Association; } }

        public ScavengerSwap(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(template, location, focalAgents)
        {
            ComplexOutcomes.Add(new ComplexOutcome(DoSwap));
        }

        private string DoSwap()
        {
            DoIt();
            return string.Empty;
        }

        private void DoIt()
        {
            // Ordering on the bool puts false first: with four loose and three equipped weapons,
            // the four loose ones plus one equipped are taken. Any agent here, living or dead,
            // counts as holding a primary.
            var allWeapons = ScavengerLocation.Artifacts.ArtifactsHere.Where(wep => wep.Concealment.Flag == ConcealmentState.Flags.VISIBLE && wep.Template.PrimaryCategory == ArtifactCategory.Flags.WEAPON)
                .Select(wep => new {wep, isInventoryItem = ScavengerLocation.Agents.AgentsHere.Select(a => a.Inventory.Primary).Contains(wep)})
                .OrderBy(a => a.isInventoryItem)
                .Select(a => a.wep)
                .Take(5)
                .ToList();
            // Any concealed engine part in the whole town qualifies; the code treats a null result
            // as no part being left.
            var brokenEngine = Town.Artifacts.ArtifactsHere.Where(a => a.HasProperty(ComponentTemplate.Flags.ENGINE_PART) && a.Concealment.Flag != ConcealmentState.Flags.VISIBLE).Random();
            var haveEngine = brokenEngine != null;
            // Take(5) caps the list, so anything short of five means too few to trade.
            var haveEnoughWeapons = allWeapons.Count() == 5;
            // True when any living agent is at the scavenger location; this chooses between a
            // handover and the scavengers helping themselves.
            var scavengersHere = ScavengerLocation.Agents.AgentsHere.Living().Any();
            var outText = new StringBuilder();
            outText.AppendLine("The scavengers arrived at the " + ScavengerLocation.Name.ToLower() + ", just as they said they would. ");
            if (haveEnoughWeapons && haveEngine)
            {
                if (scavengersHere)
                {
                    outText.AppendLine(ScavengerLocation.Agents.AgentsHere.First().Identity.FirstName + " handed over " + allWeapons.GroupsAndCountsAsString(true, false) + ". ");
                    outText.AppendLine("The scavengers left behind " + brokenEngine.Name.ToLower().AorAn() + ". ");
                }
                else
                {
                    outText.AppendLine("There was no one around, so the scavengers took the " + allWeapons.GroupsAndCountsAsString(false) + " and left behind " + brokenEngine.Name.ToLower().AorAn() + ". ");
                }
                // The part is moved and then set visible, so it turns up found at the scavenger
                // location.
                ArtifactData.MoveArtifact(brokenEngine, brokenEngine.CurrentPartition, ScavengerLocation.GetRandomIndoorRoom(), false, ConcealmentState.Flags.VISIBLE);
                brokenEngine.ChangeConcealment(ConcealmentState.Flags.VISIBLE);
                foreach (var wep in allWeapons)
                    wep.Destroy();
            }
            else if (haveEnoughWeapons && !haveEngine)
            {
                outText.AppendLine("They had nothing to offer because all engine parts have been discovered. ");
                if (!scavengersHere)
                {
                    outText.AppendLine("There was no around, so they helped themselves to the weapons anyway. They took " + allWeapons.GroupsAndCountsAsString(false) + ". ");
                }
                else
                {
                    outText.AppendLine("They left empty-handed. ");
                }
                // When living agents are present, the weapons stay where they are.
                if (!scavengersHere)
                    foreach (var wep in allWeapons)
                        wep.Destroy();
            }
            else if (!haveEnoughWeapons && haveEngine)
            {
                outText.AppendLine("They brought " + brokenEngine.Name.ToLower().AorAn() + " with them, but there weren't enough weapons to trade. ");
                outText.AppendLine("They left the " + ScavengerLocation.Name.ToLower() + ". There must be another " + brokenEngine.Name.ToLower() + " somewhere in town. ");
            }
            else if (!haveEnoughWeapons && !haveEngine)
            {
                outText.AppendLine("They had nothing to offer because all engine parts have been discovered. ");
                outText.AppendLine("They left empty-handed. ");
            }
            // The report goes straight into the diary, so DoSwap's empty return adds no outcome
            // text.
            var swapDiaryEntry = new PostEventEntry(this, ScavengerLocation, outText.ToString());
            DomainGameEntity.CurrentModel.Diary.RegisterEntry(swapDiaryEntry);
        }
    }
}
