using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.GlobalFlags;
using static Assets.Scripts.WorldData.GlobalFlags.GlobalData;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Orders.Combat;
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
    /// <summary>
    /// A hunter tracking a monstrous zombie asks the group for help. Helping means fighting the
    /// creature at the hunter's side; refusing sends him after it alone. Either way, a creature
    /// that survives roams the town afterwards, and its return is the MOBY_DICK event.
    /// </summary>
    public class TheHunter : ChoiceEvent
    {
        /// <summary>
        /// How many ordinary zombies the creature counts as in a room fight; the hunter's help
        /// halves it.
        /// </summary>
        public const int CreatureStrength = 12;

        private bool _success;
        public override AgentWorldData PivotSurvivor => null;
        public MultiCamp Camps { get; set; }

        public TheHunter(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(template, location, focalAgents) { }

        public override void Initialise()
        {
            // The best defender leads the camp that wants to help, as in MobyDick.
            Camps = new MultiCamp(FocalAgents.OrderByDescending(x => x.Personal.GetActualSkillScore(OrderTemplate.Flags.DEFEND)), true, false, new int[] { 1, 2 });

            ConfigureOptions();

            var helper = Camps.Leaders[1];
            var refuser = Camps.Leaders[2];
            var intro = new StringBuilder();
            intro.Append($"A hunter turned up at the {Location.Name.ToLower()}. ");
            intro.Append("He has been tracking a creature through town, a zombie unlike any other, and he needs help to bring it down. ");
            intro.AppendLine($"{helper.Identity.FirstName} wants to help him. ");
            intro.AppendLine($"{refuser.Identity.FirstName} says it's not their fight. ");
            UpdateIntroText(intro.ToString());

            DiaryEntry.AppendText($"A hunter tracking a monstrous zombie asked for help. {helper.Identity.FirstName} wanted to help him; {refuser.Identity.FirstName} didn't. ");
        }

        public override void ConfigureOptions()
        {
            PrepareCinematic();

            if (!Options.ContainsKey(1))
                Options.Add(1, new EventOption { Supporters = Camps.Camps[1] });

            if (!Options.ContainsKey(2))
                Options.Add(2, new EventOption { Supporters = Camps.Camps[2] });

            Options[1].Title = "HELP";
            Options[1].Description = "Fight the creature with the hunter";
            Options[1].ComplexOutcomes.Add(Help);

            Options[2].Title = "REFUSE";
            Options[2].Description = "Let the hunter go after it alone";
            Options[2].ComplexOutcomes.Add(Refuse);
            Options[2].ComplexOutcomes.Add(AngryAtRefuse);
        }

        private string Help()
        {
            string endQuirkText;
            _success = DoHunterFight(Location, out endQuirkText, Cinematic, true);
            if (_success)
            {
                DiaryEntry.Milestones.Add(new Milestone(Milestone.MilestoneTypes.DID_BEAT_SUPER_ZOMBIE));
                return endQuirkText + "The hunter thanked them and left town. ";
            }

            // The hunter falls in the fight and the creature gets away.
            new GlobalFlag(CoreFlags.DID_HUNTER_DIE, true) { Boolean = true };
            ReleaseCreature(Location);
            return endQuirkText + "The hunter was killed, and the creature escaped into the town. ";
        }

        private string Refuse()
        {
            new GlobalFlag(CoreFlags.DID_HUNTER_DIE, true) { Boolean = true };
            ReleaseCreature(Location);
            return "The hunter went after the creature alone. He never came back, and the creature is still out there. ";
        }

        private string AngryAtRefuse()
        {
            // Refusing draws anger from those who wanted to help half the time.
            if (Coin.Toss())
                return string.Empty;

            NoMotivation = true;
            return Camps.AllAngryAtCamp(Camps.Camps[2]);
        }

        /// <summary>
        /// The creature starts roaming from a field or road bordering the location.
        /// </summary>
        private static void ReleaseCreature(Location location)
        {
            var start = location.Borders.BorderLocations.Values
                .Where(b => b.Category == Location.Categories.FIELD || b.Category == Location.Categories.ROAD)
                .Random() ?? location;
            location.Town.Roamers.RegisterRoamer(new CreatureRoamer(start));
        }

        /// <summary>
        /// The living survivors at the location fight the creature in one of its rooms. The fight is
        /// won when anyone is left standing; the text tells who fought and who fell. With the
        /// hunter's help the creature counts for half.
        /// </summary>
        public static bool DoHunterFight(Location location, out string endQuirkText, CinematicData cinematic, bool withHunter)
        {
            var fighters = location.Agents.AgentsHere.Living().ToList();
            var room = location.Hierarchy.Children.Cast<Partition>().Where(r => r.IsRoom).Random();
            foreach (var fighter in fighters)
                fighter.Place.MoveTo(room);

            var fight = new ZombieRoomFight(room);
            fight.Generate(withHunter ? CreatureStrength / 2 : CreatureStrength, 1f, -1, true);

            PrepareCinematics(cinematic, fight.AllWeaponsUsed);
            cinematic.Injuries = Breach.GetInjuryCinematics(fight.Injuries.Values.SelectMany(x => x).ToList());
            var dead = fight.Deaths.Keys.ToHashSet();
            if (dead.Any())
                cinematic.Deaths = dead.Select(a => a.Status.Obituary).ToHashSet();

            var standing = fighters.Where(f => !dead.Contains(f)).ToList();
            var text = new StringBuilder();
            text.Append(fighters.FirstNames(true) + " fought the creature" + (withHunter ? " alongside the hunter. " : ". "));
            if (dead.Any())
                text.Append(dead.FirstNames(true) + " " + dead.WasWere(false) + " torn apart. ");

            if (!standing.Any())
            {
                text.Append("Nobody was left standing. ");
                endQuirkText = text.ToString();
                return false;
            }

            text.Append(standing.FirstNames(true) + " brought it down. ");
            endQuirkText = text.ToString();
            return true;
        }

        /// <summary>
        /// Adds each agent's weapon use to the running tally, summing uses of the same weapon.
        /// </summary>
        public static void PopulateArtifactUse(Dictionary<ArtifactWorldData, int> artifactUse, Dictionary<AgentWorldData, Dictionary<ArtifactWorldData, int>> weaponsUsedByAgents)
        {
            foreach (var use in weaponsUsedByAgents.Values.SelectMany(x => x))
            {
                if (!artifactUse.ContainsKey(use.Key))
                    artifactUse.Add(use.Key, 0);
                artifactUse[use.Key] += use.Value;
            }
        }

        /// <summary>
        /// Weapon sounds from the tally, then injuries and deaths when a fight produced them.
        /// </summary>
        public static void PrepareCinematics(CinematicData cinematic, Dictionary<ArtifactWorldData, int> artifactUse, Dictionary<AgentWorldData, List<Injury>> injuries = null, List<AgentWorldData> deaths = null)
        {
            cinematic.ParseWeaponItemUseToSounds(artifactUse);
            if (injuries != null && injuries.Any())
                cinematic.Injuries = Breach.GetInjuryCinematics(injuries);
            if (deaths != null && deaths.Any())
                cinematic.Deaths = deaths.Select(a => a.Status.Obituary).ToHashSet();
        }
    }
}
