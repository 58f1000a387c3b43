/*
 * Turns a school visit into one of four diary outcomes, reported by the present agent with the
 * highest modified ACUITY. The constructor picks the subcategory from the template's run count,
 * the zombie total around the location and its visible medical and food stock. ConfigureOutcomes
 * then registers the one matching text-producing delegate. The delegates run later, in the
 * inherited Execute. Give, steal and alarm also change the world, by creating artifacts,
 * destroying supplies or making noise, and they add cinematic effects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Core;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Autoevents
{
    public class SchoolEvents : SilentEvent
    {
        public enum SubCategories
        {
            SPOOKY,
            GIVE_SUPPLIES,
            STEAL_SUPPLIES,
            RING_ALARM
        }

        public SubCategories SubCategory { get; private set; }
        public AgentWorldData Spotter { get; private set; }

        public SchoolEvents(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents)
            : base(template, location, focalAgents)
        {
            SubCategory = GetKidsBehaviour();
            // The agent here with the highest modified ACUITY reports what happened. First throws
            // if no agents are present, so the location needs at least one agent when the event is
            // built.
            Spotter = Location.Agents.AgentsHere
                .OrderByDescending(a => a.Personal.GetModifiedVawg(Vawg.Flags.ACUITY)).First();

            ConfigureOutcomes();
        }



        public void ConfigureOutcomes()
        {
            // The cinematic is prepared before any outcome is registered because the Give, Steal
            // and Alarm delegates add effects to it when they later run.
            PrepareCinematic();

            // Each subcategory maps to exactly one complex outcome, and an unknown value throws.
            switch (SubCategory)
            {
                case SubCategories.GIVE_SUPPLIES:
                    ComplexOutcomes.Add(Give);
                    break;
                case SubCategories.STEAL_SUPPLIES:
                    ComplexOutcomes.Add(Steal);
                    break;
                case SubCategories.RING_ALARM:
                    ComplexOutcomes.Add(Alarm);
                    break;
                case SubCategories.SPOOKY:
                    ComplexOutcomes.Add(Warning);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Phrase pool for the SPOOKY outcome; Warning picks one phrase per run.
        /// </summary>
        private static readonly HashSet<string> HeardSomething = new HashSet<string>
        {
            "heard footsteps",
            "heard a strange banging sound inside the walls",
            "heard the faint tune of an old nursery rhyme",
            "heard someone whispering"
        };

        private string Warning()
        {
            return Spotter.Identity.FirstName + " thinks " + Spotter.HeSheIt() + " " +
                   HeardSomething.Random() + ". ";
        }

        /// <summary>
        /// Visible artifacts of these primary categories count as the school's stock. They decide
        /// LocationIsStocked and are exactly what Steal destroys.
        /// </summary>
        private static readonly HashSet<ArtifactCategory.Flags> CategoriesForStealing
            = new HashSet<ArtifactCategory.Flags>
            {
                ArtifactCategory.Flags.MEDICAL,
                ArtifactCategory.Flags.FOOD
            };

        /// <summary>
        /// Template categories drawn from when items are left behind; GetItemsForGiving splits them
        /// into an ammunition pool and an ingredient pool.
        /// </summary>
        private static readonly HashSet<ArtifactCategory.Flags> CategoriesForGiving
            = new HashSet<ArtifactCategory.Flags>
            {
                ArtifactCategory.Flags.INGREDIENT,
                ArtifactCategory.Flags.AMMUNITION
            };


        private string Give()
        {
            var room = Location.GetRandomIndoorRoom();

            // A coin toss picks one of two ambient loops for the cinematic; Steal chooses from the
            // same pair.
            Cinematic.CustomEffects.Add(Coin.Toss()
                ? CinematicData.CustomEffectTypes.BATTLEFIELD_1_LOOP
                : CinematicData.CustomEffectTypes.AMBIENT_WIND);
            Debugging.Log("Custom effects: " + Cinematic.CustomEffects.JoinAsString(","));

            var builder = new StringBuilder();

            // GetItemsForGiving creates the artifacts and places them at the location before their
            // names are listed. The room in the text is picked separately by GetRandomIndoorRoom.
            builder.Append(Spotter.Identity.FirstName + " found some " +
                           CollapseArtifactsToGroups(GetItemsForGiving(), true) + " in " +
                           room.NameWithArticle.ToLower() + ". ");

            builder.Append(Spotter.HeSheIt(true) + " swears they weren't there before. ");

            return builder.ToString();
        }

        private void DestroySupplies(List<ArtifactWorldData> supplies)
        {
            foreach (var supply in supplies)
            {
                supply.Destroy();
            }
        }

        private List<ArtifactWorldData> GetSuppliesForStealing()
        {
            // Only visible artifacts qualify, so concealed medical or food items are neither
            // counted as stock nor stolen.
            return Location.Artifacts.ArtifactsHere.Where(
                a => a.Concealment.Flag == ConcealmentState.Flags.VISIBLE &&
                     CategoriesForStealing.Contains(a.Template.PrimaryCategory))
                .ToList();
        }

        string CollapseArtifactsToGroups(IEnumerable<ArtifactWorldData> artifacts, bool lowerCase)
        {
            // Empty input yields an empty string instead of a joined phrase.
            if (!artifacts.Any())
            {
                return string.Empty;
            }

            // Gives one phrase per distinct template, using its plural name. For example, four
            // copies of one ammunition template plus one ingredient give two phrases before
            // joining.
            return artifacts.ToList().GroupBy(a => a.Template).Select(grp => new
            {
                grp,
                phrase = lowerCase ? grp.Key.PluralName.ToLower() : grp.Key.PluralName
            })
                .Select(a => a.phrase).JoinAsString(",", "and", true, true);
        }

        private List<ArtifactWorldData> GetItemsForGiving()
        {
            var templates =
                Location.Town.Scenario.Data.ArtifactTemplates.GetAllTemplates()
                    .Cast<ArtifactTemplate>()
                    .Where(template => CategoriesForGiving.Contains(template.PrimaryCategory))
                    .ToList();

            // These are deferred LINQ queries over the materialised templates list, so each is
            // filtered again whenever Random is called in the loop.
            var ammoTemps = templates.Where(t => t.PrimaryCategory == ArtifactCategory.Flags.AMMUNITION);
            var ingredientsTemps = templates.Where(t => t.PrimaryCategory == ArtifactCategory.Flags.INGREDIENT);

            var data = new List<ArtifactWorldData>();

            // Makes five draws, each choosing the ammunition or ingredient pool by coin toss. An
            // ammunition template yields Rng.Range(3, 11) copies and an ingredient yields one
            // copy, so one ammunition draw of 4 plus four ingredient draws makes 8 artifacts.
            for (int i = 0; i < 5; i++)
            {
                var template = Coin.Toss() ? ammoTemps.Random() : ingredientsTemps.Random();

                int count = 1;
                if (template.PrimaryCategory == ArtifactCategory.Flags.AMMUNITION)
                {
                    count = Rng.Range(3, 11);
                }

                for (int j = 0; j < count; j++)
                {
                    // Each copy is made visible and registered at this location, so the gifts
                    // exist in the world and not only in the text.
                    var newArtifact = new ArtifactWorldData(template, true);
                    newArtifact.ChangeConcealment(ConcealmentState.Flags.VISIBLE);
                    ArtifactData.AddNewArtifact(newArtifact, Location, true);
                    data.Add(newArtifact);
                }
            }

            return data;
        }

        private string Steal()
        {
            // Every visible medical and food artifact here is destroyed, not just part of the
            // stock.
            var supplies = GetSuppliesForStealing();
            DestroySupplies(supplies);

            Cinematic.CustomEffects.Add(Coin.Toss()
                ? CinematicData.CustomEffectTypes.BATTLEFIELD_1_LOOP
                : CinematicData.CustomEffectTypes.AMBIENT_WIND);

            var builder = new StringBuilder();
            builder.Append(Spotter.Identity.FirstName + " noticed some supplies were missing from " +
                           Location.GetRandomIndoorRoom().NameWithArticle.ToLower() + ". ");
            builder.Append(Spotter.HeSheIt(true) + " also discovered small footprints near the stash. ");
            return builder.ToString();
        }

        private string Alarm()
        {
            // The noise is made when the outcome runs; the text then warns the player that it will
            // draw zombies.
            SimpleEventOutcomeCreator.MakeMassiveNoise(Location);

            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.CHILD_LAUGH);
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.SCHOOL_BELL);

            var builder = new StringBuilder();
            builder.Append("The school bell suddenly rang. ");
            builder.Append(Spotter.Identity.FirstName + " says " + Spotter.HeSheIt() + " heard laughter a few moments before. ");
            builder.Append("The noise will attract zombies from all over. ");
            return builder.ToString();
        }

        private SubCategories GetKidsBehaviour()
        {
            // The first run of this template is always SPOOKY. Later runs are SPOOKY when the coin
            // toss comes up true; the toss happens only when the run count is non-zero.
            if (Location.Town.Events.GetRunCount(Template) == 0 || Coin.Toss())
            {
                return SubCategories.SPOOKY;
            }

            // Sums the zombie counts across all border entries reported for this location.
            var zombieCount = Location.Town.Zombies.GetZombieBorderCounts(Location).Values.Sum();

            // Example: 26 zombies with 6 visible medical or food items gives STEAL_SUPPLIES, and
            // 26 with 5 gives RING_ALARM. 25 or fewer gives GIVE_SUPPLIES whatever the stock.
            if (zombieCount > 25)
            {
                return LocationIsStocked() ? SubCategories.STEAL_SUPPLIES : SubCategories.RING_ALARM;
            }

            return SubCategories.GIVE_SUPPLIES;
        }

        private bool LocationIsStocked()
        {
            var supplies = GetSuppliesForStealing();
            // Stocked means more than five qualifying items, that is, six or more.
            return supplies.Count() > 5;
        }
    }
}
