/*
 * Runs an interactive choice event in which the focal survivors split into two camps over whether
 * to test a found vaccine on their infected members. Initialise picks the doctor and the infected,
 * builds the camps, registers the two options and writes the intro and diary text. Choosing the
 * first option runs TryIt, which rolls once and branches to one of four outcome methods that
 * change modifiers on the infected. Both options then may make every survivor angry at the camp
 * that chose it. The roll result is kept in _success so that the later anger outcome can read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Modifiers;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates;
using static Assets.Scripts.WorldData.Templates.Agents.Vawg;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
    public class Vaccine : ChoiceEvent
    {
        /// <summary>
        /// Set only by TryIt; AngryAtAttempt reads it to skip anger after a full success.
        /// </summary>
        private bool _success;

        /// <summary>
        /// No single survivor is the focus of this event, so this returns null.
        /// </summary>
        public override AgentWorldData PivotSurvivor
        {
            get { return null; }
        }

        public MultiCamp Camps { get; set; }

        public AgentWorldData Doctor { get; set; }

        /// <summary>
        /// Focal agents that carried the INFECTED or FEVER modifier when Initialise ran; every
        /// outcome applies its modifiers to this list only.
        /// </summary>
        public List<AgentWorldData> Infecteds { get; set; }

        public MiscTemplateManager Templates
        {
            get { return Location.Town.Scenario.Data.MiscTemplates; }
        }

        private static readonly HashSet<Modifier.Flags> goodMods = new HashSet<Modifier.Flags>() { Modifier.Flags.SUPER_ACUITY, Modifier.Flags.SUPER_GRIT, Modifier.Flags.SUPER_VIGOR, Modifier.Flags.SUPER_WITS };
        private static readonly HashSet<Modifier.Flags> badMods = new HashSet<Modifier.Flags>() { Modifier.Flags.CRIPPLED_ACUITY, Modifier.Flags.CRIPPLED_VIGOR, Modifier.Flags.CRIPPLED_WITS, Modifier.Flags.CRIPPLED_GRIT };

        /// <summary>
        /// Maps each VAWG stat to a pair: the phrase for a rise first, the phrase for a fall
        /// second. GetFeeling picks from it by which stat a modifier adjusts.
        /// </summary>
        private readonly Dictionary<Flags, System.Collections.Generic.Tuple<string, string>> _feelings = new Dictionary<Flags, System.Collections.Generic.Tuple<string, string>>()
        {
            { Flags.VIGOR, new System.Collections.Generic.Tuple<string, string>("stronger", "weaker") },
            { Flags.ACUITY, new System.Collections.Generic.Tuple<string, string>("more perceptive", "less perceptive") },
            { Flags.WITS, new System.Collections.Generic.Tuple<string, string>("smarter", "more confused") },
            { Flags.GRIT, new System.Collections.Generic.Tuple<string, string>("braver", "more timid") }
        };

        public Vaccine(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) : base(template, location, focalAgents) { }

        public override void Initialise()
        {
            // The focal agent with the highest TREAT score becomes the doctor; First throws if
            // there are no focal agents.
            Doctor = FocalAgents.OrderByDescending(x => x.Personal.GetActualSkillScore(OrderTemplate.Flags.TREAT)).First();
            Infecteds = FocalAgents.Where(x => x.Status.Modifiers.HasMod(Modifier.Flags.INFECTED) || x.Status.Modifiers.HasMod(Modifier.Flags.FEVER)).ToList();

            // Ordering by a bool with OrderByDescending puts true first, so the doctor leads the
            // list handed to MultiCamp.
            Camps = new MultiCamp(FocalAgents.OrderByDescending(d => d == Doctor), true, false, new[] { 1, 2 });

            UpdateIntroText("[Vaccine - UPDATED TEXT - " + TimeManager.GameWorldTime + "] " + Camps.ToString());

            ConfigureOptions();

            //Update intro text in a nicer way
            var sb = new StringBuilder();
            // Camps.Leaders is read only after ConfigureOptions has run; the leader of camp 2
            // voices the objection.
            AgentWorldData denier = Camps.Leaders[2];
            sb.Append(Doctor.Identity.FirstName + " found some notes and laboratory equipment. ");
            sb.Append("It looks like someone was working on a vaccine. ");
            sb.Append(Doctor.HeSheIt(true) + " wants to try it. ");
            sb.Append(denier.Identity.FirstName + " says " + Doctor.Identity.FirstName + " has no idea what " + Doctor.HeSheIt(false) + "'s doing. ");
            sb.Append(Doctor.Identity.FirstName + " says it's worth the risk. ");
            UpdateIntroText(sb.ToString());

            //Update diary
            var diary = new StringBuilder();
            diary.Append(Doctor.Identity.FirstName + " found some notes and laboratory equipment. ");
            diary.Append("It looked like someone was working on a vaccine. ");
            diary.Append(Doctor.HeSheIt(true) + " wanted to try it. ");
            diary.Append(denier.Identity.FirstName + " said " + Doctor.Identity.FirstName + " had no idea what " + Doctor.HeSheIt(false) + " was doing. ");
            diary.Append(Doctor.Identity.FirstName + " said it was worth the risk. ");
            DiaryEntry.AppendText(diary.ToString());
        }

        /// <summary>
        /// Options are created only when missing, each with the matching camp as supporters, so
        /// option numbers line up with camp ids 1 and 2.
        /// </summary>
        public override void ConfigureOptions()
        {
            //In this case we're hard-coding the number of options based on our camps
            if (!Options.ContainsKey(1))
                Options.Add(1, new EventOption { Supporters = Camps.Camps[1] });
            if (!Options.ContainsKey(2))
                Options.Add(2, new EventOption { Supporters = Camps.Camps[2] });

            PrepareCinematic();

            Options[1].Title = "DO IT";
            Options[1].Description = "Try the vaccine";
            Options[1].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(TryIt));
            // AngryAtAttempt depends on _success, which only TryIt sets, so it is listed after
            // TryIt.
            Options[1].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(AngryAtAttempt));

            Options[2].Title = "REFUSE";
            Options[2].Description = "Destroy it";
            Options[2].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(Destroy));
            Options[2].ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(AngryAtRefuse));
        }

        private string TryIt()
        {
            DiaryEntry.AppendText(Doctor.HeSheIt(true) + " went ahead and tried the vaccine. ");

            // Average relationship with the focal agents is divided by 10 below, so it is treated
            // as a score on a scale of ten.
            var friend = Doctor.Controller.Social.GetAverageRelationships(FocalAgents);
            // Half comes from social standing and half from TREAT skill. For example, friend 6 and
            // skill 0.4 give 0.3 + 0.2 = 0.5.
            var willPower = (0.5f * (friend / 10f)) + (0.5f * Doctor.Personal.GetActualSkillScore(OrderTemplate.Flags.TREAT));
            // Success needs willPower above the roll, so higher willPower gives a better chance.
            _success = willPower > Rng.Value;

            if (_success)
                return TotalSuccess();

            if (willPower < 0.25f)
                return TotalFailure();
            if (willPower < 0.75f)
                return GoodAndBad();
            return Nothing();
        }

        private string TotalFailure()
        {
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.BODY_MORPHING);

            // Shuffles the crippling flags, turns them into modifier templates and takes a random
            // count of them.
            var mods = badMods.Shuffle().Select(bMod => new { bMod, modTemplate = Templates.GetModifier(bMod) }).Select(a => a.modTemplate).Take(Rng.Range(1, 5));

            // Every chosen modifier goes onto every infected agent. TotalFailure does not cure
            // anyone, unlike GoodAndBad and TotalSuccess.
            foreach (Modifier mod in mods)
                foreach (AgentWorldData infected in Infecteds)
                    infected.Status.Modifiers.AssignModifier(mod);

            // Each modifier gives its negative phrase, and the phrases are joined into one list
            // for the sentence.
            string feelings = mods.Select(m => GetFeeling(m, false)).JoinAsString(",", "and", true, true);

            if (Infecteds.Count == 1)
            {
                AgentWorldData infected = Infecteds.First();
                return "It was a disaster. Not only did the vaccine fail, but " + infected.Identity.FirstName + " has physically changed. " + infected.HeSheIt(true) + " feels " + feelings + " than before. ";
            }
            return "It was a disaster. Not only did the vaccine fail, but " + Infecteds.FirstNames(true) + " have physically changed. They feel " + feelings + " than before. ";
        }

        private string GoodAndBad()
        {
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.BODY_MORPHING);

            // Cures and immunises first, then adds one random crippling modifier to each of the
            // infected.
            Vaccinate(Infecteds);
            Modifier mod = Templates.GetModifier(badMods.Random());

            foreach (AgentWorldData infected in Infecteds)
                infected.Status.Modifiers.AssignModifier(mod);

            if (Infecteds.Count == 1)
            {
                AgentWorldData infected = Infecteds.First();
                return "The vaccine worked, but " + infected.Identity.FirstName + " feels " + GetFeeling(mod, false) + " than before. ";
            }
            return "The vaccine worked, but it had some adverse side effects. " + Infecteds.FirstNames(true) + " are immune to the infection, but they feel " + GetFeeling(mod, false) + " than before. ";
        }

        private string GetFeeling(Modifier mod, bool positive)
        {
            // Returns the phrase for the first stat, in dictionary order, that the modifier
            // adjusts by a nonzero amount. The positive flag picks the "stronger" side of the
            // pair, otherwise the "weaker" side.
            foreach (Flags vawg in _feelings.Keys)
                if (mod.GetVawgAdjustment(vawg) != 0)
                    return positive ? _feelings[vawg].First : _feelings[vawg].Second;
            // Reached only when the modifier changes none of the four stats.
            throw new Exception("Can't get feeling for " + mod.Flag);
        }

        private string TotalSuccess()
        {
            Vaccinate(Infecteds);

            if (Infecteds.Count == 1)
            {
                AgentWorldData infected = Infecteds.First();
                return "The vaccine worked. " + infected.Identity.FirstName + " was cured of the infection, and is now immune to becoming infected again. ";
            }
            if (Infecteds.Count == 2)
                return "The vaccine worked perfectly. " + Infecteds.FirstNames(true) + " were not only cured of the infection, they are also immune to becoming infected again. ";
            return "The vaccine worked perfectly. " + Infecteds.FirstNames(true) + " were not only cured of the infection, they are also immune to becoming infected again. ";
        }

        private void Vaccinate(IEnumerable<AgentWorldData> agents)
        {
            // Only agents that still have INFECTED or FEVER are changed. Both flags are removed
            // and IMMUNE is added.
            foreach (AgentWorldData a in agents)
                if (a.Status.Modifiers.HasMod(Modifier.Flags.INFECTED) || a.Status.Modifiers.HasMod(Modifier.Flags.FEVER))
                {
                    a.Status.Modifiers.UnassignModifier(Modifier.Flags.INFECTED);
                    a.Status.Modifiers.UnassignModifier(Modifier.Flags.FEVER);
                    Modifier mod = Templates.GetModifier(Modifier.Flags.IMMUNE);
                    a.Status.Modifiers.AssignModifier(mod);
                }
        }

        private string Nothing()
        {
            // The failed-but-harmless branch leaves all modifiers unchanged and only adds a visual
            // effect.
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.GLASS_BREAKING);
            return "Nothing happened and vaccine was wasted. This is not as bad as it sounds. ";
        }

        private string Destroy()
        {
            // The first member of camp 2 is credited with destroying the equipment; First throws
            // if that camp is empty.
            return Camps.Camps[2].First().Identity.FirstName + " refused to do the experiment and destroyed the equipment. ";
        }

        private string AngryAtAttempt()
        {
            // A full success never causes anger. Otherwise anger is skipped whenever Coin.Toss
            // returns true.
            if (_success || Coin.Toss())
                return string.Empty;

            // Set together with the anger text, so anger and lost motivation come as a pair.
            NoMotivation = true;
            return Camps.AllAngryAtCamp(Camps.Camps[1]);
        }

        private string AngryAtRefuse()
        {
            // Refusing carries the same chance of resentment, this time aimed at camp 2, which
            // refused.
            if (Coin.Toss())
                return string.Empty;

            NoMotivation = true;
            return Camps.AllAngryAtCamp(Camps.Camps[2]);
        }
    }
}
