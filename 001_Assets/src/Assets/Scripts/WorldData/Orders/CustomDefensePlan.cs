/*
 * Resolves a defense of a location against antags, keeping every count in a CustomDefenseResult:
 * AntagsAtBorder per direction and InsideAntags per room. The constructor copies agent start rooms
 * from the location's zombie defense plan and usually moves living agents into them. TryBreaching
 * turns border counts into entrance attempts and moves antags that got in into rooms. MoveAntags
 * walks inside antags one route step toward agents, through any traps, and TryRoomFights resolves
 * rooms where antags meet living agents. Kills from snipes, traps and fights are subtracted from
 * these counts, and each event is registered as a moment.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Orders.Combat;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Dalrolin.Core;
using static Dalrolin.Data.BoxSpatial;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Orders
{
    public class CustomDefensePlan : DefensePlan
    {
        private bool _survivorsInPosition;

        /// <summary>
        /// Negative strength change for a failed hold, scaled by the active player's
        /// entrance-damage difficulty.
        /// </summary>
        const float BaseBreachDamage = -0.1f;

        /// <summary>
        /// Start rooms always come from the location's zombie defense plan; passing false for
        /// moveIntoPosition leaves agents where they stand.
        /// </summary>
        public CustomDefensePlan(OrderTemplate template, Location location, Antagonist.Flags antag,
            bool moveIntoPosition = true) : base(template, location, antag)
        {
            LoadStartPositions();
            if (moveIntoPosition) MoveIntoPosition();
        }

        public void LoadStartPositions(DefensePlan basePlan)
        {
            foreach (var kvPair in basePlan.GetAgentStartRooms())
                SetAgentStartRoom(kvPair.Key, kvPair.Value);
            _survivorsInPosition = true;
        }

        public void LoadStartPositions()
        { LoadStartPositions(Location.Combat.ZombieDefensePlan); }

        public void MoveIntoPosition()
        {
            var startRooms = GetAgentStartRooms();
            // Only living agents move, and they are copied to a list first so the loop walks a
            // fixed set even if moving changes the location's agent collections.
            foreach (AgentWorldData agent in Location.Agents.AgentsHere.Living().ToList())
                agent.Place.MoveTo(startRooms[agent]);
        }

        /// <summary>
        /// One opportunistic snipe runs per start room entry, so a room holding two agents snipes
        /// twice; its strength is the number of border entries, not their antag total, and its
        /// kills come off random borders before the next snipe.
        /// </summary>
        public virtual void DoOpportunisticSnipe(CustomDefenseResult result)
        {
            foreach (var room in GetAgentStartRooms().Values)
            {
                var sniper = new SnipeDefense(room, Antag, true);
                sniper.Generate(result.AntagsAtBorder.Values.Count, 1f, 1);

                RemoveFromRandomBorder(result, sniper.Kills.Values.SelectMany(x => x.Values).Sum());
                result.RegisterMoment(sniper);
            }
        }

        /// <summary>
        /// Takes toRemove antags off the borders one at a time, each from a random border that
        /// still holds more than zero. Throws up front if the border total is below toRemove, and
        /// throws mid-loop if no positive border is left. Example: North 3, East 1, toRemove 2
        /// leaves a total of 2, split by the random picks.
        /// </summary>
        public void RemoveFromRandomBorder(CustomDefenseResult result, int toRemove)
        {
            if (result.AntagsAtBorder.Sum(x => x.Value) < toRemove)
                throw new Exception($@"Trying to remove {toRemove} from a random border, but not enough around border to remove");

            while (toRemove > 0)
            {
                var borders = result.AntagsAtBorder
                    .Shuffle()
                    .OrderByDescending(x => x.Value)
                    .ToList()
                    .Where(x => x.Value > 0);

                if (!borders.Any())
                    throw new Exception("Can't find a border to remove from");
                var border = borders.Random().Key;

                if (result.AntagsAtBorder[border] <= 0) throw new Exception("Picked a border with 0 for some reason");

                result.AntagsAtBorder[border] = result.AntagsAtBorder[border] - 1;
                toRemove--;
                Debugging.Log($"Removed 1 from {border}, now {result.AntagsAtBorder[border]}");
            }
        }


        public void TryBreaching(CustomDefenseResult result)
        {
            // Agents are put back in their start rooms first, so they stand where
            // TryEnterLocation's defender checks assume they are.
            var startingRooms = GetAgentStartRooms();
            foreach (var start in startingRooms)
                start.Key.Place.MoveTo(start.Value);

            var antagsAtBorder = result.AntagsAtBorder;
            if (antagsAtBorder.Values.Sum() < 1f) return;

            // The loop walks a copy of the keys because it writes back into AntagsAtBorder.
            var borders = antagsAtBorder.Keys.ToList();
            foreach (var border in borders)
            {
                var borderAntags = result.AntagsAtBorder[border];
                if (borderAntags <= 0f) continue;

                // Fractional counts round up: 2.3 antags at a border make 3 entrance attempts, and
                // only those that got in leave the border count.
                var breach = TryEnterLocation(border, (int)Math.Ceiling(borderAntags));
                PlaceAntagsAndRegisterMoment(result, breach);
                if (breach == null) continue;

                var numEntered = breach.BreachedEntrances.Values.Sum();
                result.AntagsAtBorder[border] -= numEntered;
            }
        }


        /// <summary>
        /// Adds each entrance's breach count to the room behind it, creating that room's entry at
        /// zero when absent, then registers the breach as one moment; null results and results with
        /// no breaches register nothing.
        /// </summary>
        private void PlaceAntagsAndRegisterMoment(CustomDefenseResult cdr, BreachResult br)
        {
            if (br == null) return;

            if (br.BreachedEntrances.Sum(x => x.Value) == 0) return;

            foreach (var entranceToCount in br.BreachedEntrances)
            {
                var toInside = entranceToCount.Value;
                if (toInside <= 0) continue;

                var innerRoom = entranceToCount.Key.GetInnerRoom();
                if (!cdr.InsideAntags.ContainsKey(innerRoom)) cdr.InsideAntags.Add(innerRoom, 0f);
                cdr.InsideAntags[innerRoom] += toInside;
            }
            
            cdr.RegisterMoment(br);
        }

        /// <summary>
        /// Computes the paths that should be used to find successful agents, then selects a step in the paths as a destination.
        /// </summary>
        /// <param name="result"></param>
        public void MoveAntags(CustomDefenseResult result)
        {
            if (RoomGraph == null) SetRoomGraph();
            // Walks a copy of the pairs because moves rewrite InsideAntags, so a room listed with
            // fewer than one antag is skipped even if antags arrived there earlier in this pass.
            foreach (var antagsInRoom in result.InsideAntags.ToList())
            {
                if (antagsInRoom.Value < 1) continue;

                if (antagsInRoom.Key.Agents.AgentsHere.Any(a => a.Status.IsAlive)) continue;
                // Targets are the current partitions of the first two agents in AgentsHere; rooms
                // holding a living agent were skipped above and are left to TryRoomFights.
                var livingSurvivorLocations = Location.Agents.AgentsHere.Take(2).Select(r => r.Place.CurrentPartition);

                var destinations = new HashSet<Partition>();
                foreach (var destination in livingSurvivorLocations)
                {
                    if (!RoomGraph.ContainsKey(antagsInRoom.Key))
                        throw new Exception("Antag room is not in graph!");
                    if (!RoomGraph.ContainsKey(destination))
                        throw new Exception("Destination room is not in graph!");

                    var routeToIt = GetRoute(antagsInRoom.Key, destination);
                    if (routeToIt.Count == 0)
                        throw new Exception(
                            $@"Tried to find route to a living survivor not in this room, but couldn't find a route");

                    if (routeToIt.Count < 2)
                        throw new Exception(
                            $@"Tried to find route a living survivor, but route steps are less than one");

                    // The route entry at index 1 is taken as the next room; routes of fewer than
                    // two entries throw, and the set drops a duplicate when both targets share
                    // that room.
                    destinations.Add(routeToIt[1]);
                }

                TrySendAntagsToRooms(result, antagsInRoom.Key, destinations, result.InsideAntags);
            }

            result.TakeSnapshot();
        }

        public void TryRoomFights(CustomDefenseResult result, bool addSnapshot = true)
        {
            // Only rooms with a positive count and a living agent fight, over a copied list since
            // counts are rewritten inside the loop.
            foreach (var roomAntags in result.InsideAntags.Where(x => x.Value > 0).ToList())
            {
                if (!roomAntags.Key.Agents.AgentsHere.Any(a => a.Status.IsAlive)) continue;
                var roomFight = new RoomFight(roomAntags.Key, Antag);
                var roomFightStrength = result.InsideAntags[roomAntags.Key];
                roomFight.Generate(roomFightStrength, 1f, -1, true);

                // Kills are summed across the fight's kill table and taken off the room, clamped
                // at zero: 2 antags with 3 kills leaves 0.
                result.InsideAntags[roomAntags.Key] -= roomFight.Kills.SelectMany(k => k.Value.Values).Sum();
                if (result.InsideAntags[roomAntags.Key] < 0) result.InsideAntags[roomAntags.Key] = 0f;
                result.RegisterMoment(roomFight);
            }
            if (addSnapshot) result.TakeSnapshot();
        }

        /// <summary>
        /// Tries to fill up as many destination rooms as possible, without leaving more
        /// in the original room than currently stacked
        /// </summary>
        /// <param name="cdr"></param>
        /// <param name="sourceRoom"></param>
        /// <param name="destinations"></param>
        /// <param name="insideAntags"></param>
        static void TrySendAntagsToRooms(CustomDefenseResult cdr, Partition sourceRoom, HashSet<Partition> destinations, Dictionary<Partition, float> insideAntags)
        {
            // Shuffled so no destination is always filled first; an earlier pick can take every
            // antag the source can send.
            foreach (var destination in destinations.Shuffle().ToList())
                TrySendAntagsToRoom(cdr, sourceRoom, destination, insideAntags);
        }

        /// <summary>
        /// Tries to send as many antags to a destination room as possible. If traps are between rooms on this order,
        /// determines which traps will be the destination of those antags
        /// </summary>
        /// <param name="cdr"></param>
        /// <param name="sourceRoom"></param>
        /// <param name="destination"></param>
        /// <param name="insideAntags"></param>
        /// <returns></returns>
        static bool TrySendAntagsToRoom(CustomDefenseResult cdr, Partition sourceRoom, Partition destination, Dictionary<Partition, float> insideAntags)
        {
            // At most four antags move per order, and amounts near zero count as none.
            var antagsObeingOrder = Math.Min(insideAntags[sourceRoom], 4f);
            if (antagsObeingOrder <= 0.0001f) return false;
            // Free space is the truncated area capped at 8, minus the rounded-up count already
            // there. The destination needs an entry in insideAntags. Example: source 5,
            // destination area 6 holding 2.5 gives min(4, 6 - 3) = 3 movers.
            var roomAvailable = GetRoomAvailable(destination, insideAntags);

            if (roomAvailable <= 0.0001f) return false;

            antagsObeingOrder = Math.Min((float)roomAvailable, antagsObeingOrder);
            var entrances = (sourceRoom.Hierarchy.Parent as Location).EntranceInfo;
            var trapsBetween = entrances.TrapsBetweenRooms(sourceRoom, destination);
            
            if (!trapsBetween.Any())
            {
                insideAntags[sourceRoom] -= antagsObeingOrder;
                insideAntags[destination] += antagsObeingOrder;
                return true;
            }

            // Share of inner entrances between the rooms that carry a trap; 1 trapped of 2 gives
            // each mover a 0.5 chance of meeting a trap.
            var percentTraps = trapsBetween.Count / (float)entrances.InnerEntrancesBetweenRooms(sourceRoom, destination).Count;
            
            var totalAntagsSucceeded = antagsObeingOrder;
            // One roll per mover against a float bound, so 2.5 movers make three rolls; a killed
            // antag is taken off the source and never arrives.
            for (var i = 0; i < antagsObeingOrder; i++)
            {
                if (Rng.Value < percentTraps)
                {
                    var trap = trapsBetween.Random();
                    if (trap == null) break;
                    var trapResult = new TrapResult(trap, trap.Trap, 0, 0, false);
                    if (trap.TryTriggerTrap())
                    {
                        totalAntagsSucceeded--;
                        insideAntags[sourceRoom]--;
                        trapResult.KilledByTrap++;
                        Debugging.Log("Killed by trap!");

                    }
                    else
                    {
                        trapResult.MissedByTrap++;
                        Debugging.Log("Missed by trap!");
                    }
                    // A trap with no uses left is cleaned up and dropped from the list, so later
                    // rolls pick among the rest while the trap share keeps its first value.
                    if (trap.Trap.Uses <= 0)
                    {
                        trap.TryCleanupTrap();
                        trapResult.TrapFinished = true;
                        trapsBetween.Remove(trap);
                        Debugging.Log("Cleaning up trap!");
                    }
                    cdr.RegisterMoment(trapResult);
                }
            }

            // If every mover died, nothing moves; their deaths were already taken off the source.
            if (totalAntagsSucceeded <= 0) return false;

            insideAntags[sourceRoom] -= totalAntagsSucceeded;
            insideAntags[destination] += totalAntagsSucceeded;
            return true;
        }

        private static int GetRoomAvailable(Partition partition, Dictionary<Partition, float> insideAntags)
        {
            return (int)Math.Min(partition.Spatial.Area, 8f) -
                   (int)Math.Ceiling(insideAntags[partition]);
        }

        /// <summary>
        /// Gives each outer entrance vulnerable from this border, most vulnerable first, at most
        /// one attempt. Antags beyond that number make no attempt, and each entrance breaches at
        /// most once per call. Returns null when no entrance is vulnerable.
        /// </summary>
        private BreachResult TryEnterLocation(Directions border, int antagsAtBorder, float startingMomentum = 1f)
        {
            var entrances = Location.EntranceInfo.OuterEntrances
                .Select(e => new { e, vuln = e.GetProximityVulnerability(border) })
                .Where(a => a.vuln > 0)
                .OrderByDescending(a => a.vuln)
                .Select(a => a.e)
                .ToList();
            if (!entrances.Any()) return null;

            var breach = new BreachResult(Location, border, antagsAtBorder);

            var antagRoomToSurvAgents = GetAgentStartRooms();
            
            foreach (var entrance in entrances)
            {
                if (antagsAtBorder <= 0) break;
                antagsAtBorder--;

                // The entrance holds when a draw up to the antag's base challenge is lower than a
                // draw up to the entrance's strength percent.
                var antagForce = Antag.BaseChallenge;
                var entranceStrength = entrance.StrengthPercent;
                //for each antag, there's a roll to see if it goes in
                if (Rng.Range(0f, antagForce) < Rng.Range(0f, entranceStrength))
                {
                    breach.StandStrongEntrances.Add(entrance);
                }
                else
                {
                    var diffFactor = Location.Town.Players.ActivePlayer.GetDifficulty(Player.DiffOptions.DiffOption.DiffFlags.ZOMBIE_DAMAGE_ENTRANCES);
                    var adjustFactor = BaseBreachDamage * diffFactor;
                    entrance.AdjustStrength(adjustFactor, Entrance.Statuses.FORTIFIED);

                    var wasDefended = false;
                    // Each agent whose start room lies behind this entrance rolls entrance
                    // strength plus performance against the antag force; any success stops the
                    // breach, and the first successful agent is the one recorded.
                    foreach (var agent in antagRoomToSurvAgents)
                    {
                        if (entrance.GetInnerRoom() != agent.Value) continue;

                        var agentForce = entrance.StrengthPercent + GetFinalPerformance(agent.Key, null);
                        if (Rng.Range(0f, agentForce) > Rng.Range(0f, antagForce))
                        {
                            if (!breach.DefendedEntrances.ContainsKey(entrance)) breach.DefendedEntrances.Add(entrance, agent.Key);
                            wasDefended = true;
                        }
                    }

                    if (!wasDefended)
                    {
                        if (!breach.BreachedEntrances.ContainsKey(entrance)) breach.BreachedEntrances.Add(entrance, 0);
                        breach.BreachedEntrances[entrance] += 1;
                        Debugging.Log($"Breached: {entrance.GetInnerRoom().NameWithCoord} from {border}");
                    }
                }
            }

            return breach;
        }
    }
}
