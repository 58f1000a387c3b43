/*
 * An interactive choice in which the survivor most skilled at breaching wants to open a bank vault
 * and the leader of a second camp objects. Initialise picks that survivor, splits the focal agents
 * into two camps, sets up the options and writes the intro and diary text. Option 1 rolls against
 * breach skill: success places weapons and ammo in the largest room, while failure is either quiet
 * or sets off an alarm. Option 2 seals the vault. Each option may also leave the opposing camp
 * angry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
    public class Vault : ChoiceEvent
    {
        /// <summary>
        /// Set by DoIt and read by AngryAtOpen; both are registered on option 1 in that order.
        /// </summary>
        private bool _success;

        public override AgentWorldData PivotSurvivor
        {
            get { return null; }
        }

        public Assets.Scripts.WorldData.Player.MultiCamp Camps { get; set; }
        public AgentWorldData EagerSurvivor { get; private set; }

        public ArtifactTemplateManager Artifacts
        {
            get { return Location.Town.Scenario.Data.ArtifactTemplates; }
        }

        public AgentWorldData IgnoreLeader { get; private set; }

        public Vault(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents)
            : base(template, location, focalAgents)
        {}

        /// <summary>
        /// Must run after the focal agents are known. It throws if there are none. Camps must exist
        /// before ConfigureOptions and the Leaders lookup, because both read it.
        /// </summary>
        public override void Initialise()
        {
            // On equal scores, the stable sort keeps the first focal agent in list order.
            EagerSurvivor = FocalAgents.OrderByDescending(x => x.Personal.GetIdealSkillScore(OrderTemplate.Flags.BREACH))
                .First();
            // Sorting by a bool in descending order puts EagerSurvivor first, since true sorts
            // after false.
            Camps = new MultiCamp(FocalAgents.OrderByDescending(x => x == EagerSurvivor),
                true,
                false,
                1, 2);
            UpdateIntroText("[Vault - UPDATED TEXT - " + TimeManager.GameWorldTime + "] " + Camps.ToString());

            ConfigureOptions();

            IgnoreLeader = Camps.Leaders[2];

            // The prompt is written in the present tense, while the diary entry below repeats it
            // in the past tense.
            var intro = new StringBuilder();
            intro.Append(EagerSurvivor.Identity.FirstName + " has been investigating the bank's vault. ");
            intro.Append(EagerSurvivor.HeSheIt(true) + " found some notes suggesting there might be weapons inside. ");
            intro.Append(EagerSurvivor.Identity.FirstName + " wants to break it open, but " + IgnoreLeader.Identity.FirstName +
                       " thinks the alarm could go off. ");
            intro.Append(IgnoreLeader.HeSheIt(true) + " doesn't want to risk attracting more zombies. ");
            UpdateIntroText(intro.ToString());
            var sb = new StringBuilder();
            sb.Append(EagerSurvivor.Identity.FirstName + " was investigating the bank's vault. ");
            sb.Append(EagerSurvivor.HeSheIt(true) + " found some notes suggesting there might be weapons inside. ");
            sb.Append(EagerSurvivor.Identity.FirstName + " wanted to break it open, but " + IgnoreLeader.Identity.FirstName +
                      " thought it could trip the alarm. ");
            sb.Append(IgnoreLeader.HeSheIt(true) + " didn't want to risk attracting more zombies. ");
            DiaryEntry.AppendText(sb.ToString());
        }

        /// <summary>
        /// Creates options 1 and 2 only if they are missing, with supporters taken from camps 1 and
        /// 2. The titles, descriptions and outcomes are assigned on every call.
        /// </summary>
        public override void ConfigureOptions()
        {
            if (!Options.ContainsKey(1))
                Options.Add(1, new EventOption { Supporters = Camps.Camps[1] });
            if (!Options.ContainsKey(2))
                Options.Add(2, new EventOption { Supporters = Camps.Camps[2] });

            Options[1].Title = "OPEN IT";
            Options[1].Description = "See what's inside";
            Options[1].ComplexOutcomes.Add(DoIt);
            Options[1].ComplexOutcomes.Add(AngryAtOpen);

            Options[2].Title = "LEAVE IT";
            Options[2].Description = "Leave it sealed forever";
            Options[2].ComplexOutcomes.Add(Refuse);
            Options[2].ComplexOutcomes.Add(AngryAtBlock);
        }

        /// <summary>
        /// The chance of success is the breach score capped at 1. For example, with a score of 0.7,
        /// a roll under 0.7 places the loot and any other roll gives SmallFail. With a score of
        /// 0.3, a failure gives BigFail and the alarm.
        /// </summary>
        private string DoIt()
        {
            DiaryEntry.AppendText(EagerSurvivor.Identity.FirstName + " ignored " + IgnoreLeader.HimHerIt(false) +
                                  " and broke into the vault. ");
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.VAULT_OPENING);

            var successChance = Math.Min(1f, EagerSurvivor.Personal.GetIdealSkillScore(OrderTemplate.Flags.BREACH));
            _success = Rng.Value < successChance;

            if (_success)
                return PlaceLoot();

            if (successChance >= 0.5f)
                return SmallFail();

            return BigFail();
        }

        /// <summary>
        /// Up to two ammunition templates are shuffled and filtered to non-virtual ones. Each
        /// pack's amount is the base amount times a random factor, rounded up. Weapons are
        /// weaponAmount copies, each drawn at random from at most two non-virtual sniping
        /// templates, so duplicates can occur.
        /// </summary>
        private string PlaceLoot()
        {
            var ammoAmountPerPack = Rng.Range(10, 20);
            var weaponAmount = Rng.Range(2, 4);
            var ammoPackTemplates = Artifacts.GetTemplatesOfCategory(ArtifactCategory.Flags.AMMUNITION)
                .Shuffle()
                .Where(a => !a.HasProperty(ComponentTemplate.Flags.VIRTUAL))
                .Take(2)
                .ToList();
            var artifacts = new List<ArtifactWorldData>();
            foreach (var packTemplate in ammoPackTemplates)
            {
                var artifact = new ArtifactWorldData(packTemplate, true);
                artifact.ChangeConcealment(ConcealmentState.Flags.VISIBLE);
                artifact.SetPropertyValue(ComponentTemplate.Flags.ACCUMULATION,
                    (int)Math.Ceiling((float)ammoAmountPerPack * Rng.Range(1, 3)));
                artifacts.Add(artifact);
            }
            var weaponTemplates = Artifacts.GetTemplatesOfCategory(ArtifactCategory.Flags.WEAPON)
                .Where(a => !a.HasProperty(ComponentTemplate.Flags.VIRTUAL))
                .Where(a => a.BaseFinalBonuses.ContainsKey(ArtifactWorldData.FinalBonuses.SNIPING))
                .Select(a => new { a, q = a.GetBaseQuality() })
                .Select(a => a.a)
                .Shuffle()
                .Take(2).ToList();
            for (int i = 0; i < weaponAmount; i++)
            {
                var artifact = new ArtifactWorldData(NumericUtilities.Random(weaponTemplates), true);
                artifact.ChangeConcealment(ConcealmentState.Flags.VISIBLE);
                artifacts.Add(artifact);
            }
            // The loot goes into the child room with the largest area. First throws if the
            // location has no room partitions.
            var bank = Location.Hierarchy.Children.Cast<Partition>()
                .Where(p => p.IsRoom)
                .OrderByDescending(x => x.Spatial.Area)
                .First();
            foreach (var artifact in artifacts)
            {
                ArtifactData.AddNewArtifact(artifact, bank, true);
            }
            // Visible artifacts in the room are merged after placement; the message still lists
            // the artifacts as created.
            ArtifactData.TryMergeAll(bank, ConcealmentState.Flags.VISIBLE);
            return "The vault was full of weapons and ammo: " + artifacts.GroupsAndCountsAsString(true, false, true, false) + ". ";
        }

        private string BigFail()
        {
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.SECURITY_ALARM);
            // The noise is raised at the vault's location together with the focal agents.
            SimpleEventOutcomeCreator.MakeMassiveNoise(Location, FocalAgents);
            return EagerSurvivor.HeSheIt(true) + " failed. Unfortunately, " + EagerSurvivor.HeSheIt(false) +
                   " set off the alarm. It will attract zombies from all over town. ";
        }

        private string SmallFail()
        {
            return EagerSurvivor.HeSheIt(true) + " failed. Fortunately, " + EagerSurvivor.HeSheIt(false) +
                   " didn't set off the alarm. ";
        }

        private string Refuse()
        {
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.VAULT_SLAM_SHUT);
            // Names the first member of camp 2, which may differ from IgnoreLeader.
            return Camps.Camps[2].First().Identity.FirstName + " smashed the lock, sealing it permanently. ";
        }

        /// <summary>
        /// Anger is possible only after a failed opening, and then only when the coin toss goes
        /// against it. It sets NoMotivation and turns everyone against camp 1.
        /// </summary>
        private string AngryAtOpen()
        {
            if (_success || Coin.Toss())
                return string.Empty;
            NoMotivation = true;
            return Camps.AllAngryAtCamp(Camps.Camps[1]);
        }

        /// <summary>
        /// Unlike AngryAtOpen, this depends only on the coin toss. When it triggers, it sets
        /// NoMotivation and turns everyone against camp 2.
        /// </summary>
        private string AngryAtBlock()
        {
            if (Coin.Toss())
                return string.Empty;
            NoMotivation = true;
            return Camps.AllAngryAtCamp(Camps.Camps[2]);
        }
    }
}
