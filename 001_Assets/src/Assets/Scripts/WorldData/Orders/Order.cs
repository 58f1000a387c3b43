using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.BalanceOptions;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Dalrolin.Core;
using Dalrolin.Unity.Entities;

namespace Assets.Scripts.WorldData.Orders
{
    /// <summary>
    /// Base of every order given at a location. Assigned survivors roll challenges against their
    /// skill at the order; the rolls are kept per survivor in Scores and the items they used in
    /// RawItemUse until ResetOrEnd clears them after the report.
    /// </summary>
    public abstract class Order
    {
        /// <summary>
        /// Grades of a challenge roll, worst first, so grades compare with &lt; and &gt;. The
        /// second names are the same grades under the words some orders use.
        /// </summary>
        public enum Results
        {
            TERRIBLE,
            POOR,
            AVERAGE,
            GOOD,
            EXCELLENT,
            CRIT_FAIL = TERRIBLE,
            BAD = POOR,
            SUCCESS = AVERAGE,
            GREAT_SUCCESS = EXCELLENT
        }

        /// <summary>
        /// Upper bounds of the roll margin (skill minus a uniform roll in [0, 1]) for each grade
        /// below EXCELLENT. A skill of 0.5 gives POOR, AVERAGE or GOOD; a skill of 1 gives EXCELLENT
        /// half the time.
        /// </summary>
        private static readonly float[] GradeBounds = { -0.5f, -0.15f, 0.15f, 0.5f };

        /// <summary>
        /// Teamwork moves a group's skill by up to this fraction either way, with a group at odds
        /// doing worse and a close one better.
        /// </summary>
        private const float TeamworkSpread = 0.1f;

        private readonly HashSet<AgentWorldData> _assigned = new HashSet<AgentWorldData>();

        public OrderTemplate Template { get; private set; }
        public Location Location { get; protected set; }

        /// <summary>
        /// The live set; change it through AssignAgent and RemoveAgent so subclasses can follow.
        /// </summary>
        public HashSet<AgentWorldData> Assigned
        {
            get { return _assigned; }
        }

        /// <summary>
        /// Why IsAvailable last returned false, for the orders screen.
        /// </summary>
        public string WhyUnavailable { get; protected set; }

        /// <summary>
        /// Every grade rolled per survivor since the last reset, in order, so Last() is the latest.
        /// </summary>
        public Dictionary<AgentWorldData, List<Results>> Scores { get; private set; }

        /// <summary>
        /// Times each item was used for a roll since the last reset; drives breakage and the
        /// utility sounds of the report cinematic.
        /// </summary>
        public Dictionary<ArtifactWorldData, int> RawItemUse { get; private set; }

        /// <summary>
        /// Resting survivors can only be given the rest order.
        /// </summary>
        public bool BlockOnRest
        {
            get { return Template == null || Template.Flag != OrderTemplate.Flags.REST; }
        }

        protected Order(OrderTemplate template, Location location)
        {
            Template = template;
            Location = location;
            Scores = new Dictionary<AgentWorldData, List<Results>>();
            RawItemUse = new Dictionary<ArtifactWorldData, int>();
        }

        #region Availability and running

        /// <summary>
        /// An order needs a living survivor at its location. Subclasses add their own conditions
        /// after this one and set WhyUnavailable when they fail.
        /// </summary>
        public virtual bool IsAvailable()
        {
            WhyUnavailable = null;
            if (!Location.Agents.AgentsHere.Living().Any())
            {
                WhyUnavailable = "No survivors here. ";
                return false;
            }
            return true;
        }

        /// <summary>
        /// A subclass's own condition, checked after the base ones: when it fails, WhyUnavailable
        /// gives the reason.
        /// </summary>
        protected bool AvailableIf(bool condition, string whyNot)
        {
            if (!condition)
            {
                WhyUnavailable = whyNot;
            }
            return condition;
        }

        /// <summary>
        /// Whether the orders phase should execute this order: someone alive is assigned and the
        /// order is still available. Rest is never offered, yet runs for whoever rests.
        /// </summary>
        public virtual bool CanRun()
        {
            return Assigned.Living().Any() && (!BlockOnRest || IsAvailable());
        }

        public abstract void Execute();

        /// <summary>
        /// Each living survivor in turn rolls, with the equipment at hand and teamwork, at the
        /// next target; the run stops once there is none left.
        /// </summary>
        protected void WorkOnNextTarget<T>(Func<T> nextTarget, Action<AgentWorldData, T, Results> work) where T : class
        {
            foreach (var agent in Assigned.Living().ToList())
            {
                var target = nextTarget();
                if (target == null)
                {
                    return;
                }
                work(agent, target, RollChallenge(agent, GetAvailableEquipment(), 1f, true));
            }
        }

        /// <summary>
        /// Orders without a diary entry of their own just reset after the orders phase.
        /// </summary>
        public virtual void Report()
        {
            ResetOrEnd();
        }

        /// <summary>
        /// Clears the rolls and item use of the last run and drops dead survivors. An order that can
        /// no longer be carried out ends: everyone is taken off it.
        /// </summary>
        public virtual void ResetOrEnd()
        {
            Scores.Clear();
            RawItemUse.Clear();
            RemoveAgents(Assigned.Where(a => a.Status.IsDead).ToList());
            if (Assigned.Any() && !IsAvailable())
            {
                RemoveAll();
            }
        }

        /// <summary>
        /// Ends the order at once, whatever its state.
        /// </summary>
        public void ForceEnd()
        {
            RemoveAll();
            ResetOrEnd();
        }

        #endregion

        #region Assignment

        public virtual void AssignAgent(AgentWorldData agent)
        {
            _assigned.Add(agent);
        }

        /// <summary>
        /// Assignment without the order noting it as news (used when restoring a saved game).
        /// </summary>
        public virtual void SilentAssign(AgentWorldData agent)
        {
            AssignAgent(agent);
        }

        public void AssignAgents(IEnumerable<AgentWorldData> agents)
        {
            foreach (var agent in agents.ToList())
            {
                AssignAgent(agent);
            }
        }

        public virtual void RemoveAgent(AgentWorldData agent)
        {
            _assigned.Remove(agent);
            Scores.Remove(agent);
        }

        public void RemoveAgents(IEnumerable<AgentWorldData> agents)
        {
            foreach (var agent in agents.ToList())
            {
                RemoveAgent(agent);
            }
        }

        public void RemoveAll()
        {
            RemoveAgents(Assigned.ToList());
        }

        /// <summary>
        /// How well the assigned survivors get on, 0 to 1. A lone survivor counts as 1.
        /// </summary>
        public float GetRelationshipScore()
        {
            var living = Assigned.Living().ToList();
            if (living.Count < 2)
            {
                return 1f;
            }
            float best = Location.Town.Players.ActivePlayer.Balance.GetOption<RelationshipRanges>().Maximum;
            return Maths.ClampToPercent(living.First().Controller.Social.GetAverageRelationships(living) / best);
        }

        #endregion

        #region Rolls

        /// <summary>
        /// Visible items at the location and the assigned survivors' own items.
        /// </summary>
        public HashSet<ArtifactWorldData> GetAvailableEquipment()
        {
            var equipment = Location.Artifacts.ArtifactsHere.Where(a => a.Concealment.Flag == ConcealmentState.Flags.VISIBLE).ToHashSet();
            foreach (var agent in Assigned)
            {
                equipment.UnionWith(agent.Inventory.All);
            }
            return equipment;
        }

        /// <summary>
        /// The survivor's skill at this order with the best of the items; with no items given, the
        /// survivor's own.
        /// </summary>
        public float GetFinalPerformance(AgentWorldData agent, IEnumerable<ArtifactWorldData> equipment = null)
        {
            return Template.GetBaseWithEquipment(agent, equipment ?? agent.Inventory.All);
        }

        /// <summary>
        /// Rolls the survivor's skill with the best of the items against a uniform roll and records
        /// the grade in Scores. The item that helped is logged as used with the chance given by
        /// usage (a sniping nest passes a quarter). A teamwork roll is moved by how well the
        /// assigned survivors get on.
        /// </summary>
        public Results RollChallenge(AgentWorldData agent, IEnumerable<ArtifactWorldData> equipment = null, float usage = 1f, bool teamwork = false)
        {
            var items = equipment == null ? new List<ArtifactWorldData>() : equipment.Where(i => i != null && !i.IsDestroyed).ToList();
            float performance = GetFinalPerformance(agent, equipment == null ? null : items);
            if (teamwork && Assigned.Count > 1)
            {
                performance *= 1f + TeamworkSpread * (GetRelationshipScore() * 2f - 1f);
            }

            float margin = Maths.ClampToPercent(performance) - Rng.Range(0f, 1f);
            var result = Results.EXCELLENT;
            for (int i = 0; i < GradeBounds.Length; i++)
            {
                if (margin < GradeBounds[i])
                {
                    result = (Results)i;
                    break;
                }
            }

            RecordFor(Scores, agent, result);

            var used = items.Select(i => new { i, bonus = Template.GetBestEquipmentBonus(new[] { i }) })
                .Where(a => a.bonus > 0).OrderByDescending(a => a.bonus).Select(a => a.i).FirstOrDefault();
            if (used != null && usage > 0f && (usage >= 1f || Rng.Value < usage))
            {
                if (!RawItemUse.ContainsKey(used))
                {
                    RawItemUse.Add(used, 0);
                }
                RawItemUse[used]++;
            }
            return result;
        }

        #endregion

        #region Reports

        public void SendEntryToDiary(Entry entry)
        {
            DomainGameEntity.CurrentModel.Diary.RegisterEntry(entry);
        }

        /// <summary>
        /// Sends the entry with what broke and how the workers got on added to its text.
        /// </summary>
        protected void SendWorkEntryToDiary(Entry entry)
        {
            entry.AppendText(GetBrokenDescription());
            entry.AppendText(AdjustRelationshipsAndGenerateReport());
            SendEntryToDiary(entry);
        }

        /// <summary>
        /// Adds the value to the survivor's collection in the record, starting one when needed.
        /// </summary>
        protected static void RecordFor<TCollection, T>(Dictionary<AgentWorldData, TCollection> record, AgentWorldData agent, T value)
            where TCollection : ICollection<T>, new()
        {
            if (!record.ContainsKey(agent))
            {
                record.Add(agent, new TCollection());
            }
            record[agent].Add(value);
        }

        /// <summary>
        /// Each used item with a corruption chance may break, once per use; broken items are
        /// destroyed and left as junk.
        /// </summary>
        internal virtual List<ArtifactWorldData> GetBrokenItems()
        {
            var broken = new List<ArtifactWorldData>();
            foreach (var item in RawItemUse.Where(x => x.Key.CorruptionChance > 0).ToList())
            {
                for (int i = 0; i < item.Value; i++)
                {
                    if (item.Key.CorruptionChance > Rng.Value)
                    {
                        broken.Add(item.Key);
                        item.Key.Destroy();
                        Location.Waste.AddJunk(1);
                        break;
                    }
                }
            }
            return broken;
        }

        public string GetBrokenDescription()
        {
            var broken = GetBrokenItems();
            if (!broken.Any())
            {
                return string.Empty;
            }
            return broken.GroupsAndCountsAsString().Capitalise() + " " + (broken.Count > 1 ? "were" : "was") + " broken while " + Template.Gerund + ". ";
        }

        /// <summary>
        /// Survivors who worked together grow closer or fall out by how each did (their grades this
        /// run); returns the text of the changes.
        /// </summary>
        public string AdjustRelationshipsAndGenerateReport()
        {
            var performance = Scores.Where(s => Assigned.Contains(s.Key) && !s.Key.Status.IsDead && s.Value.Any())
                .ToDictionary(s => s.Key, s => s.Value.ToList());
            if (performance.Count < 2)
            {
                return string.Empty;
            }
            string report;
            Location.Town.Players.ActivePlayer.Social.AdjustRelationshipsForPerformance(performance, out report, Template);
            return report ?? string.Empty;
        }

        /// <summary>
        /// Survivors who got nothing done give up: they are taken off the order and named.
        /// </summary>
        public static string GetFrustrateAndRemoveReport(List<AgentWorldData> frustrated, Order order)
        {
            var living = frustrated.Living().ToList();
            if (!living.Any())
            {
                return string.Empty;
            }
            order.RemoveAgents(living);
            return living.FirstNames() + " couldn't get anything done and gave up " + order.Template.Gerund + ". ";
        }

        /// <summary>
        /// Adds each item's use count to every context (sound) the item has: a knife used twice
        /// with one sound gives that sound 2.
        /// </summary>
        public static Dictionary<T, int> ConvertItemUseToContext<T>(Dictionary<ArtifactWorldData, int> items, Func<ArtifactWorldData, IEnumerable<T>> contexts)
        {
            var result = new Dictionary<T, int>();
            foreach (var item in items)
            {
                foreach (var context in contexts(item.Key))
                {
                    if (!result.ContainsKey(context))
                    {
                        result.Add(context, 0);
                    }
                    result[context] += item.Value;
                }
            }
            return result;
        }

        /// <summary>
        /// The same for the custom sound files of custom items.
        /// </summary>
        public static Dictionary<string, int> ConvertCustomItemUseToContext(Dictionary<ArtifactWorldData, int> items, Func<ArtifactWorldData, IEnumerable<string>> files)
        {
            return ConvertItemUseToContext(items, files);
        }

        #endregion

        #region Options

        public virtual string GetOptionSummary()
        {
            return Assigned.FirstNames() + " will be " + Template.Gerund + " at the " + Location.Name.ToLower() + ". ";
        }

        /// <summary>
        /// The player's choices for this order, keyed from 1, for saving.
        /// </summary>
        public virtual Dictionary<int, string> GetOptionSettings()
        {
            return new Dictionary<int, string>();
        }

        /// <summary>
        /// An order without choices accepts only an empty settings list.
        /// </summary>
        public virtual void LoadOptionSettings(string[] settings)
        {
            if (settings != null && settings.Length > 0)
            {
                throw new ArgumentException(GetType().Name + " has no option settings to load");
            }
        }

        #endregion

        public override string ToString()
        {
            return (Template == null ? GetType().Name : Template.Name) + " at " + Location.Name + ": " + Assigned.FirstNames(false);
        }
    }
}
