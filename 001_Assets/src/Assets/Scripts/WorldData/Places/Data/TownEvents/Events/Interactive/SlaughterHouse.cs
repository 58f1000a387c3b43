/*
 * Runs a choice over livestock found at a location: slaughter them for food, or release them to
 * draw zombies away. The survivor with the lowest satiation is put first in the agent order given
 * to the camps. That survivor's average relationship with the group sets the odds of success for
 * either choice. Each choice rolls once through SetSuccess into the shared _success field, then
 * branches three ways: success, failure with a ratio of at least 0.5, or failure below 0.5. The
 * anger outcomes read _success, so they depend on the main outcome having run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Places.Data.Noise;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Core;
using Dalrolin.Unity;
using ArtifactTemplateManager = Assets.Scripts.WorldData.Templates.ArtifactTemplateManager;
using Assets.Scripts.WorldData.Templates.Artifacts;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
    public class SlaughterHouse : ChoiceEvent
    {
        public override AgentWorldData PivotSurvivor => null;

        public MultiCamp Camps { get; set; }

        /// <summary>
        /// Set once in Initialise; both the success odds and most of the story text hang on this
        /// agent.
        /// </summary>
        public AgentWorldData HungrySurvivor { get; private set; }

        /// <summary>
        /// Written by SetSuccess during DoSlaughter or DoRelease and read by the anger outcomes; it
        /// stays false until one of those runs.
        /// </summary>
        public bool _success;

        /// <summary>
        /// Shortcut to the scenario's artifact templates, which TurnToFood uses to pick ingredient
        /// types.
        /// </summary>
        public ArtifactTemplateManager Artifacts => Location.Town.Scenario.Data.ArtifactTemplates;

        public SlaughterHouse(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(template, location, focalAgents)
        {
        }

        public override void Initialise()
        {
            // The agent with the lowest Satiation counts as hungry; First throws if FocalAgents is
            // empty.
            HungrySurvivor = FocalAgents.OrderBy(a => a.Status.Satiation).First();

            // Sorting descending on a == HungrySurvivor moves that agent to the front of the list
            // handed to MultiCamp, ahead of the rest in their original order.
            Camps = new MultiCamp(
                FocalAgents.OrderByDescending(a => a == HungrySurvivor),
                true, false, 1, 2);

            ConfigureOptions();

            // The opposing voice in the intro and diary is the first member of camp 2.
            var survivor1 = Camps.Camps[2].First();

            var introBuilder = new StringBuilder();
            introBuilder.Append(HungrySurvivor.Identity.FirstName + " found livestock locked up at the " + Location.Name.ToLower() + ". ");
            introBuilder.Append(HungrySurvivor.HeSheIt() + " wants to slaughter them for food, but " + survivor1.Identity.FirstName + " wants to release them so they can lead zombies away. ");
            UpdateIntroText(introBuilder.ToString());

            var historyBuilder = new StringBuilder();
            historyBuilder.Append(HungrySurvivor.Identity.FirstName + " found livestock locked up at the " + Location.Name.ToLower() + ". ");
            historyBuilder.Append(HungrySurvivor.HeSheIt() + " wanted to slaughter them for food, but " + survivor1.Identity.FirstName + " wanted to release them so they can lead zombies away. ");
            DiaryEntry.AppendText(historyBuilder.ToString());
        }

        public override void ConfigureOptions()
        {
            if (!Options.ContainsKey(1))
                Options.Add(1, new EventOption { Supporters = Camps.Camps[1] });

            if (!Options.ContainsKey(2))
                Options.Add(2, new EventOption { Supporters = Camps.Camps[2] });

            var stoleFoodOption = Options[1];
            stoleFoodOption.Title = "SLAUGHTER";
            stoleFoodOption.Description = "Kill the animals for food";
            stoleFoodOption.ComplexOutcomes.Add(DoSlaughter);
            stoleFoodOption.ComplexOutcomes.Add(AngryAtKill);

            var angerSatisfyOption = Options[2];
            angerSatisfyOption.Title = "RELEASE";
            angerSatisfyOption.Description = "Release the animals";
            angerSatisfyOption.ComplexOutcomes.Add(DoRelease);
            angerSatisfyOption.ComplexOutcomes.Add(AngryAtRelease);
        }

        void SetSuccess()
        {
            // First, calculate if they succeeded.
            var successRatio = ((float)HungrySurvivor.Controller.Social.GetAverageRelationships(FocalAgents)) / ((float)10);
            _success = Rng.Value < successRatio;
        }


        public string DoSlaughter()
        {
            DiaryEntry.Milestones.Add(new Milestone(Milestone.MilestoneTypes.DID_MOVABLE_FEAST, true, 1));

            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.FARM_ANIMAL_SCREAMING);
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.HACK_MEAT);

            DiaryEntry.AppendText(HungrySurvivor.Identity.FirstName + " thought that food was more important and began slaughtering the animals. ");

            // SetSuccess rolls exactly once per choice; the ratio is recomputed below only to
            // decide which failure branch applies.
            SetSuccess();

            var successRatio = ((float)HungrySurvivor.Controller.Social.GetAverageRelationships(FocalAgents)) / ((float)10);

            if (_success)
            {
                return TurnToFood();
            }

            // A failed roll with a ratio of at least 0.5 only spoils the attempt, while a ratio
            // below 0.5 also raises massive noise. Example: an average of 3 gives 0.3, so a failed
            // roll leads to MassiveNoise.
            if (!(successRatio < 0.5f))
            {
                return SpoiledFood();
            }
            return MassiveNoise();
        }

        string TurnToFood()
        {
            // Each ingredient template yields Rng.Range(5, 20) new visible items, so the size of
            // the haul grows with the number of ingredient types in the scenario.
            var ingredients = Artifacts.GetTemplatesOfCategory(ArtifactCategory.Flags.INGREDIENT).Shuffle();
            var normalInsideVisible = new List<ArtifactWorldData>();
            foreach (var i in ingredients)
            {
                var rng = Rng.Range(5, 20);
                for (var j = 0; j < rng; j++)
                {
                    var newArtifact = new ArtifactWorldData(i, true);
                    newArtifact.ChangeConcealment(ConcealmentState.Flags.VISIBLE);
                    normalInsideVisible.Add(newArtifact);
                }
            }

            // Everything lands in the child room with the largest area. Cast throws if a child is
            // not a Partition, and First throws if no child is a room.
            var p = Location.Hierarchy.Children.Cast<Partition>().Where(x => x.IsRoom).OrderByDescending(x => x.Spatial.Area).First();
            foreach (var artifact in normalInsideVisible)
            {
                ArtifactData.AddNewArtifact(artifact, p, true);
            }

            // TryMergeAll runs once, after every new item has been added to the room, rather than
            // once per item.
            ArtifactData.TryMergeAll(p, ConcealmentState.Flags.VISIBLE);

            var hungryBuilder = new StringBuilder();
            // Groups of two or fewer agents are named; larger groups are called "Everyone".
            hungryBuilder.Append((FocalAgents.Count <= 2 ? FocalAgents.FirstNames() : "Everyone") +
                " worked well together. The animals were slaughtered, adding " + normalInsideVisible.GroupsAndCountsAsString() + " to the stockpile. ");
            return hungryBuilder.ToString();
        }

        public string SpoiledFood()
        {
            var hungryBuilder = new StringBuilder();
            hungryBuilder.Append((FocalAgents.Count <= 2 ? FocalAgents.FirstNames() : "The group") +
                " couldn't coordinate. They tried hacking at the animals, but they ran away. The zombies didn't seem to care about them. ");
            return hungryBuilder.ToString();
        }

        public string MassiveNoise()
        {
            // This branch raises noise for the location and the focal agents through
            // SimpleEventOutcomeCreator, on top of returning text.
            SimpleEventOutcomeCreator.MakeMassiveNoise(Location, FocalAgents);

            return (FocalAgents.Count <= 2 ? FocalAgents.FirstNames() : "The group") +
                " couldn't coordinate. They hacked at the animals, but couldn't finish the job. " +
                "The bleeding animals dragged themselves around the location, attracting more zombies. ";
        }

        public string DoRelease()
        {
            DiaryEntry.Milestones.Add(new Milestone(Milestone.MilestoneTypes.DID_MOVABLE_FEAST, true, 1));

            // Camps.Leaders[2] is the one credited with the release in the diary.
            DiaryEntry.AppendText(Camps.Leaders[2].Identity.FirstName +
                                  " said they would become food themselves if the zombies beat down their doors. " + Camps.Leaders[2].HeSheIt() + " released them. ");

            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.FARM_ANIMAL_SCREAMING);

            SetSuccess();

            var successRatio = ((float)HungrySurvivor.Controller.Social.GetAverageRelationships(FocalAgents)) / ((float)10);
            // This follows the same three-way split as DoSlaughter: success frees the animals, a
            // failed roll with a ratio of 0.5 or more gives Attract, which only returns text, and
            // a ratio below 0.5 gives Destruction with massive noise.
            if (_success)
            {
                return FreedAnimals();
            }

            if (!(successRatio < 0.5f))
            {
                return Attract();
            }
            return Destruction();
        }

        public string FreedAnimals()
        {
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.FARM_ANIMAL_SCREAMING);
            // NukeWalkers is called for this location to match the text about the zombies being
            // led away.
            this.Location.Town.Zombies.NukeWalkers(this.Location, true);

            return (FocalAgents.Count <= 2 ? FocalAgents.FirstNames() : "Everyone") +
                " worked well together. The animals were released in all directions, leading the zombies away from the " + Location.Name.ToLower() + ". ";
        }

        public string Destruction()
        {
            SimpleEventOutcomeCreator.MakeMassiveNoise(Location, FocalAgents);

            return (FocalAgents.Count <= 2 ? FocalAgents.FirstNames() : "The group") +
                " couldn't coordinate. The animals ran in all directions, some ran in circles, others just stood around. This will likely attract more zombies to the location. ";
        }

        public string Attract()
        {
            return "The plan didn't work out. The animals were too weak to run from the zombies. ";
        }

        string AngryAtKill()
        {
            // Reads _success, which DoSlaughter sets; that is why DoSlaughter is added to the
            // option ahead of this outcome. There is no anger after a success, and after a failure
            // a coin toss can still skip it; the empty string is the no-op result. When anger does
            // apply, NoMotivation is set as well.
            if (_success || Coin.Toss()) return string.Empty;
            NoMotivation = true;
            return Camps.AllAngryAtCamp(Camps.Camps[1]);
        }

        string AngryAtRelease()
        {
            // Mirrors AngryAtKill for the release option and depends on DoRelease having set
            // _success first.
            if (_success || Coin.Toss()) return string.Empty;
            NoMotivation = true;
            return Camps.AllAngryAtCamp(Camps.Camps[2]);
        }
    }
}
