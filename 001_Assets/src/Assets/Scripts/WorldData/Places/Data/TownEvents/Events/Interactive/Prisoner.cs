/*
 * Runs a two-camp choice about a prisoner who holds a survivor hostage. Initialise splits the
 * focal agents into camps 1 and 2, builds the options and writes the intro from the first member
 * of each camp. Letting him go picks a random other building, hides ammunition and food there and
 * may flag it as a trap. Trying to kill him rolls against relationships and defensive skill, and
 * on success leaves a body part in a cell-like room. Each option also passes its own camp to
 * AllAngryAtCamp, and GetInspection reports the camps, the trap and loot flags and the stash
 * contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.GlobalFlags;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Dalrolin.Core;
using BaseEventTemplate = Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.BaseEventTemplate;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
    public class Prisoner : ChoiceEvent
    {
        /// <summary>
        /// Set by TryKill to choose between PrisonerKilled and FailedToKill; nothing else here
        /// reads it.
        /// </summary>
        private bool _success;

        public override AgentWorldData PivotSurvivor { get { return null; } }
        public MultiCamp Camps { get; set; }
        /// <summary>
        /// Shortcut to the scenario's artifact templates, used to find the ammunition, food and
        /// body-part templates.
        /// </summary>
        public ArtifactTemplateManager Artifacts { get { return Location.Town.Scenario.Data.ArtifactTemplates; } }

        /// <summary>
        /// Filled by AddLootOrPrisonerTrap with every stash item so that GetInspection can list the
        /// loot by group and count.
        /// </summary>
        public List<ArtifactWorldData> AddedArtifacts = new List<ArtifactWorldData>();

        public Prisoner(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents)
            : base(template, location, focalAgents)
        {
        }

        public override void Initialise()
        {
            // Camps 1 (release) and 2 (kill) feed the option supporters, the intro names and the
            // anger outcomes, so each needs at least one agent: First() throws on an empty camp.
            Camps = new MultiCamp(FocalAgents, true, false, new int[] { 1, 2 });

            UpdateIntroText("[Prisoner - UPDATED TEXT - " + TimeManager.GameWorldTime + "] " + Camps.ToString());

            ConfigureOptions();

            // The first member of camp 1 is the hostage in the text and the first of camp 2 is the
            // doubter; Options[2]'s description also names the camp 1 agent.
            var alphaAgent = Camps.Camps[1].First();
            var betaAgent = Camps.Camps[2].First();

            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.Append(alphaAgent.Identity.FirstName + " stumbled on a prisoner in one of the cells. If the prisoner has taken " + alphaAgent.Identity.FirstName + " hostage, but will release " + alphaAgent.HimHerIt(appendSpace: false) + " if he is allowed to leave. ");
            stringBuilder.Append("He also promises to reveal the location of some hidden items. ");
            stringBuilder.AppendLine(alphaAgent.Identity.FirstName + " wants to release the prisoner, but " + betaAgent.Identity.FirstName + " thinks he could be trouble. ");

            UpdateIntroText(stringBuilder.ToString());
        }

        public override void ConfigureOptions()
        {
            // Options are created only when missing, with the matching camp as supporters, but
            // titles are reset and another pair of outcomes is appended on every call.
            if (!Options.ContainsKey(1)) Options.Add(1, new EventOption { Supporters = Camps.Camps[1] });
            if (!Options.ContainsKey(2)) Options.Add(2, new EventOption { Supporters = Camps.Camps[2] });

            Options[1].Title = "LET HIM GO";
            Options[1].Description = "Let the prisoner leave";

            // Choosing release pairs LetGo with AngryAtOpen, which passes camp 1 to
            // AllAngryAtCamp.
            Options[1].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(LetGo));
            Options[1].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(AngryAtOpen));

            Options[2].Title = "KILL HIM";
            Options[2].Description = "Try and rescue " + Camps.Camps[1].First().Identity.FirstName;

            // Choosing kill pairs TryKill with AngryAtBlock, which passes camp 2.
            Options[2].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(TryKill));
            Options[2].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(AngryAtBlock));
        }

        private string LetGo()
        {
            // Candidates are the town's buildings in shuffled order, minus this location. Each is
            // wrapped with its distance, its count of non-exposed artifacts capped at 1, and the
            // product of the two.
            var allUndiscoveredItems = Location.Town.TownMap.Buildings
                .Shuffle().ToList()
                .Where(building => building != Location)
                .Select(building => new { building, dist = building.Spatial.DistanceTo(Location.Spatial) })
                .Select(a => new { a, undiscoveredItems = a.building.Artifacts.ArtifactsHere.Count(b => b.Concealment.Flag != ConcealmentState.Flags.EXPOSED) })
                .Select(a => new { a, itemScore = Math.Min(a.undiscoveredItems, 1) })
                .Select(a => new { a, score = a.itemScore * a.a.a.dist });

            // The stash building is the first shuffled candidate, reached through the nested
            // anonymous wrappers; First() throws if the town has no other building.
            var buildingToPutLootIn = allUndiscoveredItems.First().a.a.a.building;

            // Records the stash building under ESCAPED_PRISONER_HAPPY with Boolean set, and
            // GetInspection reads this back through Town.Globals.
            var flag = new GlobalFlag<Location>(GlobalData.CoreFlags.ESCAPED_PRISONER_HAPPY, multiple: true, associations: new List<Location> { buildingToPutLootIn }) { Boolean = true };

            AddLootOrPrisonerTrap(buildingToPutLootIn);

            // The first member of camp 2 voices the suspicion of a trap in the outcome text.
            var bestAgent = Camps.Camps[2].First();

            var text =
        "The prisoner was let go. Before he left, he told the group about a hidden stash in the " + buildingToPutLootIn.NameLowerAndAddress + ". " +
        "He wouldn't say what the stash contained. " +
        bestAgent.Identity.FirstName + " thinks it could even be a trap. ";

            return text;
        }

        private string TryKill()
        {
            // Prepared before any custom effect is added to Cinematic below.
            PrepareCinematic();

            // The chance weighs the group's average relationship, as seen by the first focal
            // agent, and the best DEFEND skill equally. For example, an average of 0.6 and a skill
            // of 0.4 give 0.5, and the kill succeeds when Rng.Value is below that.
            var averageRelationshipScore = FocalAgents.First().Controller.Social.GetAverageRelationships(FocalAgents);
            // The agent with the highest actual DEFEND skill is named as the killer in either
            // outcome text.
            var bestKiller = FocalAgents.OrderByDescending(a => a.Personal.GetActualSkillScore(OrderTemplate.Flags.DEFEND)).First();
            var salary = 0.5f * averageRelationshipScore + 0.5f * bestKiller.Personal.GetActualSkillScore(OrderTemplate.Flags.DEFEND);

            _success = Rng.Value < salary;

            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.FIGHT_SCUFFLE);

            return _success ? PrisonerKilled(bestKiller) : FailedToKill(bestKiller);
        }

        private string FailedToKill(AgentWorldData bestKiller)
        {
            // Running footsteps and a slamming door are layered on top of the scuffle effect added
            // in TryKill.
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.FOOTSTEPS_RUNNING);
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.DOOR_SLAM);
            return bestKiller.Identity.FirstName + " tried to kill the prisoner, but he slipped away. Hopefully the infection will kill him quickly, otherwise he might cause trouble. ";
        }

        private string PrisonerKilled(AgentWorldData bestKiller)
        {
            // Prefers a room whose template name contains "cell" in any case, because true sorts
            // ahead of false in a descending order; otherwise the stable sort keeps the first
            // room. First() throws if the location has no rooms.
            var targetRoom = Location.Hierarchy.Children
                .Cast<Partition>()
                .Where(x => x.IsRoom)
                .Select(room => new { room, isCell = room.Template.Name.ToLower().Contains("cell") })
                .OrderByDescending(a => a.isCell)
                .Select(a => a.room)
                .First();

            // The first template flagged DEAD_BODY_PART becomes the corpse, which is added to the
            // chosen room with merging allowed.
            var bodyPartTemplate = Artifacts.GetTemplatesWithProperty(ComponentTemplate.Flags.DEAD_BODY_PART).First();
            var bodyPart = new ArtifactWorldData(bodyPartTemplate, generateComponents: true);

            ArtifactData.AddNewArtifact(bodyPart, targetRoom, attemptMerge: true);

            return bestKiller.Identity.FirstName + " killed the prisoner. The corpse should be cleaned up quickly. ";
        }

        /// <summary>
        /// On a coin toss this first constructs a PRISONER_TRAP_HERE flag for the building, then
        /// stocks the building's largest room with hidden ammunition and food.
        /// </summary>
        private void AddLootOrPrisonerTrap(Location loc)
        {
            // add 'trapped' flag to this building?
            if (Coin.Toss()) new GlobalFlag<Location>(GlobalData.CoreFlags.PRISONER_TRAP_HERE, multiple: true, associations: new List<Location> { loc });

            int ammo = Rng.Range(10, 40);
            int foodPacks = Rng.Range(1, 4);

            var ammoTypes = Artifacts.GetTemplatesOfCategory(ArtifactCategory.Flags.AMMUNITION).Shuffle();

            var itemsAdded = new List<ArtifactWorldData>();

            foreach (var template in ammoTypes)
            {
                // Each ammo type, in shuffled order, takes half the remaining rounds rounded up as
                // its ACCUMULATION. For example, 10 rounds split 5, 3, 1, 1, and the loop stops
                // once the remainder rounds up to less than 1; rounds left when the types run out
                // are not placed.
                int max = (int)Math.Ceiling(ammo / 2f);
                if (max < 1) break;

                var artifact = new ArtifactWorldData(template, generateComponents: true);
                artifact.ChangeConcealment(ConcealmentState.Flags.HIDDEN);
                artifact.SetPropertyValue(ComponentTemplate.Flags.ACCUMULATION, max);

                ammo -= max;
                itemsAdded.Add(artifact);
            }

            // Only food whose base quality is MEDIUM or lower qualifies. Each qualifying type gets
            // foodPacks separate hidden artifacts, so three types with foodPacks of 2 give six
            // items.
            var foodTypes = Artifacts.GetTemplatesOfCategory(ArtifactCategory.Flags.FOOD).Where(x => x.GetBaseQuality() <= ArtifactQualityLevel.Flags.MEDIUM).Shuffle();

            foreach (var template in foodTypes)
            {
                for (int i = 0; i < foodPacks; i++)
                {
                    var artifact = new ArtifactWorldData(template, generateComponents: true);
                    artifact.ChangeConcealment(ConcealmentState.Flags.HIDDEN);
                    itemsAdded.Add(artifact);
                }
            }

            // Everything goes into the room with the largest Spatial.Area; First() throws if the
            // building has no rooms.
            var biggestRoom = loc.Hierarchy.Children
                .Cast<Partition>()
                .Where(p => p.IsRoom)
                .OrderByDescending(x => x.Spatial.Area)
                .First();

            foreach (var artifact in itemsAdded)
            {
                ArtifactData.AddNewArtifact(artifact, biggestRoom, attemptMerge: true);
            }

            // Recorded for GetInspection before the final merge pass over the room.
            AddedArtifacts.AddRange(itemsAdded);

            ArtifactData.TryMergeAll(biggestRoom);
        }

        private string AngryAtOpen()
        {
            // Second outcome of option 1: passes camp 1 to AllAngryAtCamp and returns its text.
            return Camps.AllAngryAtCamp(Camps.Camps[1]);
        }

        private string AngryAtBlock()
        {
            // Second outcome of option 2: passes camp 2 to AllAngryAtCamp and returns its text.
            return Camps.AllAngryAtCamp(Camps.Camps[2]);
        }

        public override string GetInspection()
        {
            // Starts from the base inspection and adds the camp summary.
            var inspection = new StringBuilder(base.GetInspection());

            inspection.AppendLine(Camps.ToString());

            // Each flag line is written only when that flag exists in the town globals; the loot
            // line adds this event's AddedArtifacts, grouped with counts.
            if (Town.Globals.FlagExists(GlobalData.CoreFlags.PRISONER_TRAP_HERE)) inspection.AppendLine("TRAPPED: " + Town.Globals.GetFlag<Location>(GlobalData.CoreFlags.PRISONER_TRAP_HERE).Association.NameAndCoord);
            if (Town.Globals.FlagExists(GlobalData.CoreFlags.ESCAPED_PRISONER_HAPPY))  inspection.AppendLine("LOOT: " + Town.Globals.GetFlag<Location>(GlobalData.CoreFlags.ESCAPED_PRISONER_HAPPY).Association.NameAndCoord + " -> " + AddedArtifacts.GroupsAndCountsAsString(true, false, true, false));

            return inspection.ToString();
        }
    }
}
