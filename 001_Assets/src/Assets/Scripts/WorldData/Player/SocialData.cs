using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Player.BalanceOptions;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Agents.Rumours;
using Dalrolin.Core;

namespace Assets.Scripts.WorldData.Player
{
    /// <summary>
    /// The relationships among a player's survivors, with the rumours and redemptions that move
    /// them. A relationship is one-way: how the first agent feels about the second, as a score on
    /// the scale of the RelationshipRanges balance option.
    /// </summary>
    public class SocialData
    {
        /// <summary>
        /// In ascending order, so comparing states compares how well agents get on.
        /// </summary>
        public enum RelationshipStates
        {
            ENEMIES,
            DISLIKE,
            NEUTRAL,
            LIKE,
            FRIENDS
        }

        /// <summary>
        /// Game hours that must pass after a rumour before the next one can be spread.
        /// </summary>
        private const int RumourCooldownHours = 24;

        /// <summary>
        /// Hours of a redeeming order, or kills while defending, that a redemption asks for.
        /// </summary>
        private const int RedemptionOrderHours = 12;
        private const int RedemptionDefendKills = 3;

        private readonly PlayerController _controller;
        private readonly Dictionary<AgentWorldData, Dictionary<AgentWorldData, int>> _relationships = new Dictionary<AgentWorldData, Dictionary<AgentWorldData, int>>();

        /// <summary>
        /// Survivors whose relationships events should leave alone for now.
        /// </summary>
        public HashSet<AgentWorldData> BlockAdditionalRelationshipAdjustments = new HashSet<AgentWorldData>();

        public List<RedemptionTracker> ActiveRedemptions = new List<RedemptionTracker>();

        private RelationshipRanges Ranges { get { return _controller.Balance.GetOption<RelationshipRanges>(); } }

        public SocialData(PlayerController controller)
        {
            _controller = controller;
        }

        #region relationships

        /// <summary>
        /// Gives every pair of survivors without a relationship a neutral one; existing
        /// relationships are kept.
        /// </summary>
        public void CreateRelationships()
        {
            foreach (var a in _controller.Survivors)
            {
                foreach (var b in _controller.Survivors.Where(b => b != a))
                {
                    if (!HasRelationship(a, b))
                        SetRelationship(a, b, RelationshipStates.NEUTRAL);
                }
            }
        }

        /// <summary>
        /// Drops every relationship held by or towards an agent who is no longer a survivor.
        /// </summary>
        public void CleanRelationships()
        {
            foreach (var gone in _relationships.Keys.Where(a => !_controller.Survivors.Contains(a)).ToList())
                _relationships.Remove(gone);
            foreach (var towards in _relationships.Values)
            {
                foreach (var gone in towards.Keys.Where(a => !_controller.Survivors.Contains(a)).ToList())
                    towards.Remove(gone);
            }
            BlockAdditionalRelationshipAdjustments.RemoveWhere(a => !_controller.Survivors.Contains(a));
        }

        public void ResetRelationships()
        {
            _relationships.Clear();
        }

        private bool HasRelationship(AgentWorldData a, AgentWorldData b)
        {
            return _relationships.ContainsKey(a) && _relationships[a].ContainsKey(b);
        }

        /// <summary>
        /// The score is clamped to the scale.
        /// </summary>
        public void SetRelationship(AgentWorldData a, AgentWorldData b, int score)
        {
            if (!_relationships.ContainsKey(a))
                _relationships.Add(a, new Dictionary<AgentWorldData, int>());
            _relationships[a][b] = Ranges.Clamp(score);
        }

        public void SetRelationship(AgentWorldData a, AgentWorldData b, RelationshipStates state)
        {
            SetRelationship(a, b, Ranges.GetScore(state));
        }

        /// <summary>
        /// How a feels about b; a pair without a relationship counts as neutral.
        /// </summary>
        public int GetRelationship(AgentWorldData a, AgentWorldData b)
        {
            return HasRelationship(a, b) ? _relationships[a][b] : Ranges.GetScore(RelationshipStates.NEUTRAL);
        }

        public RelationshipStates GetRelationshipState(AgentWorldData a, AgentWorldData b)
        {
            return Ranges.GetState(GetRelationship(a, b));
        }

        public bool IsRelationshipStateBetween(AgentWorldData a, AgentWorldData b, RelationshipStates min, RelationshipStates max)
        {
            var state = GetRelationshipState(a, b);
            return state >= min && state <= max;
        }

        /// <summary>
        /// Every agent of the group gets a random feeling, anywhere on the scale, about every
        /// other.
        /// </summary>
        public void RandomiseRelationships(IEnumerable<AgentWorldData> agents)
        {
            var members = agents.Distinct().ToList();
            foreach (var a in members)
                foreach (var b in members.Where(b => b != a))
                    SetRelationship(a, b, Rng.Range(Ranges.Minimum, Ranges.Maximum + 1));
        }

        /// <summary>
        /// Two agents of the group who both feel this way about each other, picked at random; an
        /// empty list when no pair does.
        /// </summary>
        public List<AgentWorldData> GetRandomRelationshipPairOfState(RelationshipStates state, IEnumerable<AgentWorldData> agents)
        {
            var pair = agents.FilteredPairs((a, b) => GetRelationshipState(a, b) == state && GetRelationshipState(b, a) == state).Random();
            return pair != null ? new List<AgentWorldData> { pair.First, pair.Second } : new List<AgentWorldData>();
        }

        /// <summary>
        /// Changes how a feels about b, unless either is blocked from further adjustments or they
        /// are the same agent.
        /// </summary>
        public void AdjustRelationship(AgentWorldData a, AgentWorldData b, int adjustment)
        {
            if (a == b) return;
            if (BlockAdditionalRelationshipAdjustments.Contains(a) || BlockAdditionalRelationshipAdjustments.Contains(b)) return;
            SetRelationship(a, b, GetRelationship(a, b) + adjustment);
        }

        /// <summary>
        /// Every agent of the group changes how it feels about every other.
        /// </summary>
        public void AdjustRelationshipAmongGroup<T>(IEnumerable<T> agents, int adjustment) where T : AgentWorldData
        {
            var group = agents.Distinct().ToList();
            foreach (var a in group)
                foreach (var b in group)
                    AdjustRelationship(a, b, adjustment);
        }

        /// <summary>
        /// Every agent of the group (but the focal agent) changes how it feels about the focal
        /// agent.
        /// </summary>
        public void AdjustRelationshipsAroundAgent<T>(IEnumerable<T> agents, T focalAgent, int adjustment) where T : AgentWorldData
        {
            foreach (var a in agents.Distinct().Where(a => a != focalAgent).ToList())
                AdjustRelationship(a, focalAgent, adjustment);
        }

        /// <summary>
        /// The two groups change how they feel about each other, both ways.
        /// </summary>
        public void AdjustRelationshipBetweenGroups<T>(IEnumerable<T> thisGroup, IEnumerable<T> otherGroup, int adjustment) where T : AgentWorldData
        {
            var others = otherGroup.Distinct().ToList();
            foreach (var a in thisGroup.Distinct().ToList())
            {
                foreach (var b in others)
                {
                    AdjustRelationship(a, b, adjustment);
                    AdjustRelationship(b, a, adjustment);
                }
            }
        }

        /// <summary>
        /// The mean score over every ordered pair of different agents of the group; neutral for a
        /// group of fewer than two.
        /// </summary>
        public float GetAverageRelationships<T>(IEnumerable<T> agents) where T : AgentWorldData
        {
            var members = agents.Distinct().ToList();
            var scores = (from a in members from b in members where a != b select GetRelationship(a, b)).ToList();
            return scores.Any() ? (float) scores.Average() : Ranges.GetScore(RelationshipStates.NEUTRAL);
        }

        public RelationshipStates GetAverageRelationshipsAsState<T>(IEnumerable<T> agents) where T : AgentWorldData
        {
            return Ranges.GetState(GetAverageRelationships(agents));
        }

        /// <summary>
        /// Each survivor's feelings towards those it is prejudiced against fall to dislike at
        /// best.
        /// </summary>
        public void DriftRelationshipsToPrejudice(IEnumerable<AgentWorldData> survivors)
        {
            var group = survivors.ToList();
            var dislike = Ranges.GetScore(RelationshipStates.DISLIKE);
            foreach (var a in group)
            {
                foreach (var target in a.Personal.PrejudiceAgainst.Where(t => t != a && group.Contains(t)))
                    SetRelationship(a, target, Math.Min(GetRelationship(a, target), dislike));
            }
        }

        /// <summary>
        /// After an order, those who did clearly better than a fellow worker (a whole result step
        /// on average) think less of them, while two who both did well think more of each other.
        /// The report names who was frustrated with whom, or is null when nobody was.
        /// </summary>
        public void AdjustRelationshipsForPerformance(Dictionary<AgentWorldData, List<Order.Results>> performance, out string report, OrderTemplate order)
        {
            var averages = performance.Where(p => p.Value.Any()).ToDictionary(p => p.Key, p => p.Value.Average(r => (int) r));
            var sb = new StringBuilder();
            foreach (var a in averages)
            {
                var letDown = averages.Where(b => b.Key != a.Key && a.Value - b.Value >= 1).Select(b => b.Key).ToList();
                foreach (var b in letDown)
                    AdjustRelationship(a.Key, b, -1);
                if (letDown.Any())
                    sb.Append(a.Key.Identity.FirstName + " was frustrated with " + letDown.FirstNames(true) + " while " + order.Gerund + ". ");

                foreach (var b in averages.Where(b => b.Key != a.Key && a.Value >= (int) Order.Results.GOOD && b.Value >= (int) Order.Results.GOOD))
                    AdjustRelationship(a.Key, b.Key, 1);
            }
            report = sb.Length > 0 ? sb.ToString() : null;
        }

        #endregion relationships

        #region popularity

        private static float Popularity(SocialData social, AgentWorldData agent, IEnumerable<AgentWorldData> among)
        {
            var others = among.Where(o => o != agent).ToList();
            return others.Any() ? (float) others.Average(o => social.GetRelationship(o, agent)) : 0f;
        }

        /// <summary>
        /// Most liked by the rest of the group first; ties fall randomly.
        /// </summary>
        public static List<AgentWorldData> GetAgentsOrderedByPopularity(IEnumerable<AgentWorldData> agents)
        {
            var group = agents.Distinct().ToList();
            if (!group.Any()) return group;
            var social = group.First().Controller.Social;
            return group.Shuffle().OrderByDescending(a => Popularity(social, a, group)).ToList();
        }

        public static AgentWorldData MostPopular(IEnumerable<AgentWorldData> agents)
        {
            return GetAgentsOrderedByPopularity(agents).FirstOrDefault();
        }

        /// <summary>
        /// Of the agents, the one the leaders like least on average.
        /// </summary>
        public static AgentWorldData LeastPopularAmongGroups(IEnumerable<AgentWorldData> leaders, IEnumerable<AgentWorldData> agents)
        {
            var leaderList = leaders.ToList();
            if (!leaderList.Any()) return null;
            var social = leaderList.First().Controller.Social;
            return agents.Shuffle().OrderBy(a => Popularity(social, a, leaderList)).First();
        }

        /// <summary>
        /// The agent who feels best about the focal agent; ties fall randomly.
        /// </summary>
        public static AgentWorldData MostFriendly(IEnumerable<AgentWorldData> agents, AgentWorldData focalAgent)
        {
            var social = focalAgent.Controller.Social;
            return agents.Where(a => a != focalAgent).Shuffle().OrderByDescending(a => social.GetRelationship(a, focalAgent)).FirstOrDefault();
        }

        public static AgentWorldData LeastFriendly(IEnumerable<AgentWorldData> agents, AgentWorldData focalAgent)
        {
            var social = focalAgent.Controller.Social;
            return agents.Where(a => a != focalAgent).Shuffle().OrderBy(a => social.GetRelationship(a, focalAgent)).FirstOrDefault();
        }

        /// <summary>
        /// Agents that others of the group are prejudiced against, the most resented first.
        /// </summary>
        public static List<AgentWorldData> MostPrejudicedAgainst(IEnumerable<AgentWorldData> agents)
        {
            var group = agents.ToList();
            return group.Select(a => new { a, count = group.Count(o => o != a && o.Personal.PrejudiceAgainst.Contains(a)) })
                .Where(x => x.count > 0).OrderByDescending(x => x.count).Select(x => x.a).ToList();
        }

        #endregion popularity

        #region custom groups

        /// <summary>
        /// Who in the custom group would be prejudiced against whom once in a game: the forced
        /// prejudice where one is set, otherwise everyone else in the group carrying the target
        /// demographic.
        /// </summary>
        public static Dictionary<AgentWorldData, HashSet<AgentWorldData>> GetPredictedPrejudices(CustomGroup group)
        {
            return group.Agents.ToDictionary(a => a, a =>
            {
                if (group.ForcedPrejudices.ContainsKey(a))
                    return new HashSet<AgentWorldData> { group.ForcedPrejudices[a] };
                return a.Personal.Prejudice != null
                    ? a.Personal.Prejudice.GetTargetsOfPrejudice(group.Agents.Where(o => o != a))
                    : new HashSet<AgentWorldData>();
            });
        }

        /// <summary>
        /// The starting state between every two agents of the custom group: neutral, or dislike
        /// towards those they would be prejudiced against.
        /// </summary>
        public static Dictionary<AgentWorldData, Dictionary<AgentWorldData, RelationshipStates>> GetPredictedRelationships(CustomGroup group)
        {
            var prejudices = GetPredictedPrejudices(group);
            return group.Agents.ToDictionary(a => a, a => group.Agents.Where(b => b != a)
                .ToDictionary(b => b, b => prejudices[a].Contains(b) ? RelationshipStates.DISLIKE : RelationshipStates.NEUTRAL));
        }

        #endregion custom groups

        #region rumours

        /// <summary>
        /// The latest time a rumour was spread about any survivor, if ever.
        /// </summary>
        private DateTime? LastRumourTime
        {
            get
            {
                var times = _controller.Survivors.SelectMany(s => s.Personal.RumourHistory.Values).Select(r => r.Timestamp).ToList();
                return times.Any() ? times.Max() : (DateTime?) null;
            }
        }

        public int HoursUntilNextRumour
        {
            get
            {
                var last = LastRumourTime;
                if (last == null) return 0;
                var left = last.Value.AddHours(RumourCooldownHours) - TimeManager.GameWorldTime;
                return left <= TimeSpan.Zero ? 0 : (int) Math.Ceiling(left.TotalHours);
            }
        }

        /// <summary>
        /// A rumour needs a subject and at least two listeners, and the cooldown must be over.
        /// </summary>
        public bool CanApplyRumour()
        {
            return _controller.Survivors.Count >= 3 && HoursUntilNextRumour == 0;
        }

        /// <summary>
        /// Every kind of rumour the game knows.
        /// </summary>
        public List<Type> GetAvailableRumours()
        {
            return typeof(Rumour).Assembly.GetTypes().Where(t => typeof(Rumour).IsAssignableFrom(t) && !t.IsAbstract).OrderBy(t => t.Name).ToList();
        }

        /// <summary>
        /// A rumour of the given kind about the agent, heard by the other survivors.
        /// </summary>
        public Rumour GetNewRumour(Type rumourType, AgentWorldData agent)
        {
            return (Rumour) Activator.CreateInstance(rumourType, agent, _controller.Survivors.Where(s => s != agent).ToList());
        }

        #endregion rumours

        #region redemption

        /// <summary>
        /// Starts the target's redemption in the eyes of the prejudiced agent: a stint at a
        /// redeeming order or kills while defending, chosen at random. A pair already being
        /// redeemed keeps its tracker.
        /// </summary>
        public RedemptionTracker TryCreateRedemption(AgentWorldData prejudiced, AgentWorldData target)
        {
            var existing = ActiveRedemptions.FirstOrDefault(r => r.Prejudiced == prejudiced && r.Target == target);
            if (existing != null) return existing;

            RedemptionTracker tracker = Coin.Toss()
                ? new OrderRedemptionTracker(_controller, prejudiced, target, RedemptionOrderHours, OrderRedemptionTracker.AcceptableRedemptionOrders.Random(), null)
                : (RedemptionTracker) new DefendRedemptionTracker(_controller, prejudiced, target, RedemptionDefendKills);
            ActiveRedemptions.Add(tracker);
            return tracker;
        }

        /// <summary>
        /// Ends the redemptions that are met (or no longer possible); those with something to tell
        /// go to the diary.
        /// </summary>
        public void EndMetRedemptions()
        {
            foreach (var tracker in ActiveRedemptions.ToList())
            {
                string result;
                if (!tracker.IsMet(out result))
                    continue;
                ActiveRedemptions.Remove(tracker);
                // A target who died leaves nothing to tell.
                if (result == string.Empty)
                    continue;
                var entry = new RedemptionEntry(tracker.Prejudiced, tracker.AllRedeemed, tracker.Target.Place.CurrentLocation, result, null,
                    new HashSet<AgentWorldData>(tracker.AllRedeemed));
                entry.AttachCinematicData(new CinematicData { CustomEffects = { CinematicData.CustomEffectTypes.REDEMPTION_END } });
                _controller.Diary.RegisterEntry(entry);
            }
        }

        #endregion redemption
    }
}
