using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.GlobalFlags;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive
{
    /// <summary>
    /// Dilemma where a visitor offers goods of one tradeable category for five items of another;
    /// the group can accept, refuse or attack her.
    /// </summary>
    public class Trader : ChoiceEvent
    {
        public override AgentWorldData PivotSurvivor => null;

        public MultiCamp Camps { get; set; }

        public ArtifactCategory.Flags TraderGives { get; set; }

        public ArtifactCategory.Flags TraderWants { get; set; }

        private IEnumerable<ArtifactWorldData> ToTake { get; set; }


        public Trader(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents)
            : base(template, location, focalAgents)
        {

        }

        public override void Initialise()
        {
            Camps = new MultiCamp(FocalAgents, true, false, 1, 2);
            // Only categories with at least five items here qualify, which guarantees the five
            // items taken in ToTake.
            var desired = NumericUtilities.Random(Location.Artifacts.Tradeable.Where(x => x.Value.Count >= 5));

            // The offered category is drawn from all tradeable categories except the one wanted,
            // so the trader never offers what she asks for.
            var offerable = NumericUtilities.Random(Location.Town.Scenario.Data.ArtifactTemplates.GetArtifactCategories().Where(c => c.IsTradeable).ToList().Where(x => x.Flag != desired.Key));
            TraderWants = desired.Key;
            TraderGives = offerable.Flag;

            // The list is materialised now, so the same five items are destroyed and named in
            // DoTrade.
            ToTake = desired.Value.Take(5).ToList();

            UpdateIntroText($"[Trader - UPDATED TEXT - {TimeManager.GameWorldTime}] {Camps}");
            ConfigureOptions();

            var intro = new StringBuilder();
            intro.Append("An old lady has arrived at the " + Location.Name.ToLower() + ". She is offering to trade her " + ParseCategory(TraderGives) + " for some of our " + ParseCategory(TraderWants).ToLower() + ". ");
            // The first member of each camp speaks for that camp.
            var leaderA = Camps.Camps[1].First();
            var leaderB = Camps.Camps[2].First();

            intro.Append(leaderA.Identity.FirstName + " thinks it's a good deal, but " + leaderB.Identity.FirstName + " disagrees. " + leaderB.HeSheIt(true) + " even suggested killing her and taking her stuff. ");
            UpdateIntroText(intro.ToString());

            var diary = new StringBuilder();
            diary.AppendLine("An old lady arrived at the " + Location.Name.ToLower() + ". She offered to trade " + ParseCategory(TraderGives) + " for some " + ParseCategory(TraderWants).ToLower() + ". ");
            diary.AppendLine(leaderA.Identity.FirstName + " thought it was a good deal, but " + leaderB.Identity.FirstName + " disagreed. ");
            DiaryEntry.AppendText(diary.ToString());
        }

        public override void ConfigureOptions()
        {
            PrepareCinematic();

            // Refuse and kill are both backed by camp 2, whose leader suggested killing her.
            if (!Options.ContainsKey(1)) Options.Add(1, new EventOption { Supporters = Camps.Camps[1] });
            if (!Options.ContainsKey(2)) Options.Add(2, new EventOption { Supporters = Camps.Camps[2] });
            if (!Options.ContainsKey(3)) Options.Add(3, new EventOption { Supporters = Camps.Camps[2] });

            Options[1].Title = "ACCEPT";
            Options[1].Description = "Swap our " + ParseCategory(TraderWants) + " for the trader's " + ParseCategory(TraderGives);
            // Outcomes run in the order added: the trade happens first, then camp 1 draws the
            // anger.
            Options[1].ComplexOutcomes.Add(DoTrade);
            Options[1].ComplexOutcomes.Add(AngryAtTrade);
            Options[2].Title = "REFUSE";
            Options[2].Description = "Send her away";
            Options[2].ComplexOutcomes.Add(AngryAtRefuse);
            Options[3].Title = "KILL TRADER";
            Options[3].Description = "Try to kill the trader and take her stuff";
            Options[3].ComplexOutcomes.Add(KillTrader);
            Options[3].ComplexOutcomes.Add(AngryAtKill);
        }

        private string ParseCategory(ArtifactCategory.Flags cat)
        {
            // The returned text is lower case; unsupported categories throw, so a new tradeable
            // flag needs a case here.
            switch (cat)
            {
                case ArtifactCategory.Flags.FOOD:
                    return "food";
                case ArtifactCategory.Flags.MEDICAL:
                    return "medical supplies";
                case ArtifactCategory.Flags.WEAPON:
                    return "weapons";
                case ArtifactCategory.Flags.TOOL:
                    return "tools";
                case ArtifactCategory.Flags.WASTE:
                    return "waste";
                case ArtifactCategory.Flags.AMMUNITION:
                    return "ammunition";
                case ArtifactCategory.Flags.CLEANING:
                    return "cleaning supplies";
                default:
                    throw new ArgumentOutOfRangeException(nameof(cat), cat, null);
            }
        }

        private string DoTrade()
        {
            // Iterating a copy lets Destroy change collections that the items belong to.
            foreach (var t in ToTake.ToList()) t.Destroy();

            // Ammunition comes in the 50 to 100 range because it is counted per round; other
            // categories give 4 to 7 items.
            var taken = GiveItemsFromTrader(TraderGives == ArtifactCategory.Flags.AMMUNITION ? new MinMaxInt(50, 100) : new MinMaxInt(4, 7));
            return "The old lady took " + ToTake.GroupsAndCountsAsString(true) + " and left behind " +
                   taken.GroupsAndCountsAsString(true) + ". She said she might come back in the future. ";
        }

        private string KillTrader()
        {
            DiaryEntry.AppendText("They immediately attacked the woman. ");
            // The flag marks the trader as dead, in line with the text saying she will not come
            // back.
            var globalFlag = new GlobalFlag(GlobalData.CoreFlags.DILEMMA_TRADER_DEAD, true)
            {
                Boolean = true
            };

            // Killing yields more than trading: 100 to 200 rounds or 3 to 10 items.
            var taken = GiveItemsFromTrader(TraderGives == ArtifactCategory.Flags.AMMUNITION ? new MinMaxInt(100, 200) : new MinMaxInt(3, 10));

            // Only living agents with a DEFEND score under 0.5 can be shot, and the weakest
            // defender is chosen; null means she cannot fight back.
            var target = Location.Agents.AgentsHere.Living().Select(a => new {a, defendScore = a.Personal.GetActualSkillScore(OrderTemplate.Flags.DEFEND)}).Where(a => a.defendScore < 0.5f).OrderBy(a => a.defendScore).Select(a => a.a).FirstOrDefault();
            // First throws unless the weapon templates contain one named "shotgun", compared
            // case-insensitively.
            var shotgun = Location.Town.Scenario.Data.ArtifactTemplates.GetTemplatesOfCategory(ArtifactCategory.Flags.WEAPON).First(a => a.Name.ToLower() == "shotgun");
            var round = Location.Town.Scenario.Data.ArtifactTemplates.GetTemplatesWithProperty(ComponentTemplate.Flags.SHOTGUN_ROUND).First();

            // The shotgun and 20 to 100 rounds are always left in the loot, whether or not she
            // fires.
            var artifact = ArtifactData.CreateAndAddNewArtifact(shotgun, 1, Location, ConcealmentState.Flags.VISIBLE).First();
            var ammo = new ArtifactWorldData(round, true);
            ammo.AdjustPropertyValue(ComponentTemplate.Flags.ACCUMULATION, Rng.Range(20, 100));
            ammo.Concealment = Location.Town.Scenario.Data.ArtifactTemplates.GetConcealmentState(ConcealmentState.Flags.VISIBLE);
            ArtifactData.AddNewArtifact(ammo, Location, true);

            taken.Add(artifact);
            taken.Add(ammo);

            var result = new StringBuilder();
            // With a target there is a coin-toss chance she shoots back; otherwise the group kills
            // her without loss.
            if (target != null && Coin.Toss())
            {
                result.AppendLine("But she caught them by surprise. She pulled a shotgun out of her trolley and shot at " + target.Identity.FirstName + ". ");
                var template = Location.Town.Scenario.Data.AgentTemplateManager.GetInjuries().First(x => x.CausedBy.ContainsKey(ComponentTemplate.Flags.SHOTGUN_MECHANISM));
                var inj = target.Status.CauseInjury(template);
                // A null injury is reported as a miss and is the only branch that mentions her
                // stash.
                if (inj == null)
                {
                    result.AppendLine("Fortunately she missed. ");
                    result.AppendLine("She left quickly, leaving her stash behind: " + taken.GroupsAndCountsAsString(true) + ". ");
                    result.AppendLine("She won't be back again. ");
                }
                else
                {
                    Cinematic.Injuries = Breach.GetInjuryCinematics(new Dictionary<AgentWorldData, List<Injury>> { { target, new List<Injury> { inj } } });
                }
                // Three shotgun uses are converted into the cinematic sounds.
                Cinematic.ParseWeaponItemUseToSounds(new Dictionary<ArtifactWorldData, int> {{ artifact, 3 }});
            }
            else
            {
                result.AppendLine("The group murdered the old lady. " + FocalAgents.Living().FirstNames(true) + " took " + taken.GroupsAndCountsAsString(true) + ". She won't come back again. ");
            }
            return result.ToString();
        }

        private List<ArtifactWorldData> GiveItemsFromTrader(MinMaxInt minMax)
        {
            var howMany = minMax.ComputeValueBetween();
            // Virtual templates are excluded so that only physical items are spawned.
            var things = ((Sector)Location.Hierarchy.Parent).Scenario.Data.ArtifactTemplates.GetTemplatesOfCategory(TraderGives).Where(template => !template.HasProperty(ComponentTemplate.Flags.VIRTUAL)).ToList();
            var list = new List<ArtifactWorldData>();
            for (var i = 0; i < howMany; i++)
            {
                var artifact = new ArtifactWorldData(NumericUtilities.Random(things), true);
                artifact.ChangeConcealment(ConcealmentState.Flags.VISIBLE);
                list.Add(artifact);
                // Each item goes into a random child partition that is a room; First throws if the
                // location has none.
                ArtifactData.AddNewArtifact(artifact, Location.Hierarchy.Children.Cast<Partition>().Shuffle().First(x => x.IsRoom), true);
            }
            return list;
        }

        private string AngryAtTrade()
        {
            // The whole group turns against the camp whose choice was carried out.
            return Camps.AllAngryAtCamp(Camps.Camps[1]);
        }

        private string AngryAtRefuse()
        {
            return Camps.AllAngryAtCamp(Camps.Camps[2]);
        }

        private string AngryAtKill()
        {
            return Camps.AllAngryAtCamp(Camps.Camps[2]);
        }
    }
}
