/*
 * Resolves a zombie attack on a location in stages. TryLocationBreach first puts agents in their
 * start rooms. It then picks borders weighted by how many zombies wait at each and tries to break
 * through the outer entrances facing them. MoveZombiesThroughBuilding advances zombies already
 * inside toward survivors' rooms and lets more in through breached entrances. TryRoomFights
 * resolves fights wherever zombies share a room with a living agent. All these stages share state
 * through ZombieDefenseResult, mainly per-room zombie counts, which may be fractional, and zombies
 * still waiting at each border.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Assets.Scripts.WorldData.Orders.Combat;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data;
using Dalrolin.Core;
using static Dalrolin.Data.BoxSpatial;
using Dalrolin.Unity;
using Assets.Scripts.WorldData.Player.DiffOptions;
namespace Assets.Scripts.WorldData.Orders {
public class ZombieDefensePlan : DefensePlan {
	/// <summary>
	/// Caps zombies per entrance and also scales attack strength, so five zombies at one entrance
	/// give full strength 1.
	/// </summary>
	private static readonly int _maxZsPerEntrance = 5;
	/// <summary>
	/// Negative so that AdjustStrength weakens the entrance; it is scaled by the active player's
	/// difficulty multiplier.
	/// </summary>
	private const float BaseBreachDamage = -0.1f;
	public ZombieData TownZombies => (Location.Hierarchy.Parent as Sector).Zombies;
	public ZombieDefensePlan(OrderTemplate template, Location location, Antagonist.Flags antag) : base(template, location, antag) {
	}
	public void TryLocationBreach(ZombieDefenseResult result) {
		// Agents must stand in their start rooms before entrances are attacked, because defence
		// checks compare each entrance's inner room with these rooms.
		foreach (KeyValuePair<AgentWorldData, Partition> agentRoom in GetAgentStartRooms()) {
			agentRoom.Key.Place.MoveTo(agentRoom.Value);
		}
		var borderCounts = TownZombies.GetZombieBorderCounts(Location, false);
		int zombieCount = borderCounts.Values.Sum();
		if (zombieCount < 1) {
			return;
		}
		// Weights are count^1.5, so borders with 4 and 9 zombies weigh 8 and 27, and the 9-zombie
		// border is chosen about 77% of the time.
		KeyValuePair<Directions, int> borderPreference = NumericUtilities.RandomElementByWeight(borderCounts, (KeyValuePair<Directions, int> x) => Math.Pow(x.Value, 1.5));
		BreachResult breachResult = TryEnterLocation(borderPreference.Key, borderPreference.Value);
		if (breachResult == null) {
			return;
		}
		result.RegisterMoment(breachResult);
		var breachedEntrances = breachResult.BreachedEntrances;
		if (breachedEntrances.Any()) {
			// Dropping the chosen border makes the next wave hit a different one; a further wave
			// follows only if this one breached at least one entrance.
			borderCounts.Remove(borderPreference.Key);
			if (borderCounts.Values.Sum() >= 1) {
				KeyValuePair<Directions, int> borderPreference2 = NumericUtilities.RandomElementByWeight(borderCounts, (KeyValuePair<Directions, int> x) => Math.Pow(x.Value, 1.5));
				// Later waves start with less momentum (0.75, then 0.5, then 0.25), so each extra
				// border is attacked more weakly.
				BreachResult breachResult2 = TryEnterLocation(borderPreference2.Key, borderPreference2.Value, 0.75f);
				if (breachResult2 == null) {
					return;
				}
				result.RegisterMoment(breachResult2);
				var breachedEntrances2 = breachResult2.BreachedEntrances;
				if (breachedEntrances2.Any()) {
					borderCounts.Remove(borderPreference.Key);
					borderCounts.Remove(borderPreference2.Key);
					if (borderCounts.Values.Sum() < 1) {
						return;
					}
					KeyValuePair<Directions, int> borderPreference3 = NumericUtilities.RandomElementByWeight(borderCounts, (KeyValuePair<Directions, int> x) => Math.Pow(x.Value, 1.5));
					BreachResult breachResult3 = TryEnterLocation(borderPreference3.Key, borderPreference3.Value, 0.5f);
					if (breachResult3 == null) {
						return;
					}
					result.RegisterMoment(breachResult3);
					var breachedEntrances3 = breachResult3.BreachedEntrances;
					if (breachedEntrances3.Any()) {
						borderCounts.Remove(borderPreference.Key);
						borderCounts.Remove(borderPreference2.Key);
						borderCounts.Remove(borderPreference3.Key);
						if (borderCounts.Values.Sum() < 1) {
							return;
						}
						KeyValuePair<Directions, int> borderPreference4 = NumericUtilities.RandomElementByWeight(borderCounts, (KeyValuePair<Directions, int> x) => Math.Pow(x.Value, 1.5));
						BreachResult breachResult4 = TryEnterLocation(borderPreference4.Key, borderPreference4.Value, 0.25f);
						if (breachResult4 != null) {
							result.RegisterMoment(breachResult4);
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Returns null when no zombies wait, no entrance faces the border, or there are fewer zombies
	/// than exposed entrances. For example, 7 zombies over 3 entrances gives floor(2.33) = 2 per
	/// entrance, while 30 zombies over 2 entrances is capped at 5.
	/// </summary>
	private BreachResult TryEnterLocation(Directions border, int zombiesAtBorder, float startingMomentum = 1f) {
		if (zombiesAtBorder < 1) {
			return null;
		}
		// Only entrances with positive vulnerability to this border are attacked, most vulnerable
		// first; order matters because momentum decays as entrances hold.
		List<ExternalEntrance> exposedEntrances = (from a in (from e in Location.EntranceInfo.OuterEntrances
				select new
				{
					e = e,
					vuln = e.GetProximityVulnerability(border)
				}).Where(a => a.vuln > 0f).OrderByDescending(a => a.vuln)
			select a.e).ToList();
		if (!exposedEntrances.Any()) {
			return null;
		}
		if (Location.Borders.BorderLocations[border].Traps.FieldTrap != null) {
			// A field trap halves the attackers, rounding up (7 becomes 4), and the halved number
			// is what the BreachResult records.
			zombiesAtBorder = (int)Math.Ceiling(zombiesAtBorder / 2f);
		}
		float zombiesPerEntrance = (float)Math.Min(_maxZsPerEntrance, Math.Floor((float)zombiesAtBorder / exposedEntrances.Count));
		if (zombiesPerEntrance <= 0f) {
			return null;
		}
		float momentum = startingMomentum;
		if (momentum > 1f) {
			momentum = 1f;
		}
		BreachResult breachResult = new BreachResult(Location, border, zombiesAtBorder);
		// Only living agents can defend an entrance.
		var agentStartRooms = GetAgentStartRooms().Where(a => a.Key.Status.IsAlive).ToList();
		foreach (ExternalEntrance entrance in exposedEntrances) {
			// Recomputed per entrance because momentum falls as entrances hold: 2 zombies give
			// 0.4, and at 0.75 momentum that becomes 0.3.
			float attackStrength = zombiesPerEntrance / _maxZsPerEntrance;
			attackStrength *= momentum;
			float strengthPercent = entrance.StrengthPercent;
			float attackRoll = Rng.Range(0f, attackStrength);
			float strengthRoll = Rng.Range(0f, strengthPercent);
			// The entrance holds when a random roll up to the attack strength falls below a random
			// roll up to the entrance's strength percent.
			if (attackRoll < strengthRoll) {
				breachResult.StandStrongEntrances.Add(entrance);
				momentum *= 0.95f;
			} else {
				// The entrance takes damage on every failed hold, even if an agent then defends
				// it.
				float damage = BaseBreachDamage * Location.Town.Players.ActivePlayer.GetDifficulty(Player.DiffOptions.DiffOption.DiffFlags.ZOMBIE_DAMAGE_ENTRANCES);
				entrance.AdjustStrength(damage, Entrance.Statuses.FORTIFIED);
				bool defended = false;
				foreach (KeyValuePair<AgentWorldData, Partition> agentRoom in agentStartRooms) {
					if (entrance.GetInnerRoom() != agentRoom.Value) {
						continue;
					}
					// Each living agent whose start room is this entrance's inner room rolls
					// separately, adding their performance to the entrance strength. Only the
					// first successful agent is recorded, but every success cuts momentum by 5%.
					float defenceStrength = entrance.StrengthPercent + GetFinalPerformance(agentRoom.Key);
					float defenceRoll = Rng.Range(0f, defenceStrength);
					if (!(defenceRoll > Rng.Range(0f, attackStrength))) {
						continue;
					}
					if (!breachResult.DefendedEntrances.ContainsKey(entrance)) {
						breachResult.DefendedEntrances.Add(entrance, agentRoom.Key);
					}
					momentum *= 0.95f;
					defended = true;
				}
				// The entrance counts as breached only if no agent succeeded, and it is recorded
				// with the per-entrance zombie count.
				if (!defended) {
					breachResult.BreachedEntrances.Add(entrance, (int)zombiesPerEntrance);
				}
			}
		}
		return breachResult;
	}
	public void TryZombieInvasion(ZombieDefenseResult result) {
		// Builds the room graph if it is missing; MoveZombiesThroughBuilding depends on RoomGraph
		// being set.
		result.SetupInvasion();
		if (RoomGraph == null) {
			SetRoomGraph();
		}
	}
	public void MoveZombiesThroughBuilding(ZombieDefenseResult result, bool addSnapshot = true) {
		// A copy is iterated because moving zombies changes InsideAntags values. Rooms with fewer
		// than one zombie, or with a living agent, keep their zombies where they are.
		foreach (KeyValuePair<Partition, float> room in result.InsideAntags.ToList()) {
			if (!(room.Value < 1f)) {
				bool hasLivingSurvivor = room.Key.Agents.AgentsHere.Any((AgentWorldData a) => a.Status.IsAlive);
				// Targets are the current rooms of the first two agents listed at the location.
				// This query is re-evaluated for every room.
				IEnumerable<Partition> survivorRooms = from r in Location.Agents.AgentsHere.Take(2)
					select r.Place.CurrentPartition;
				if (!hasLivingSurvivor) {
					HashSet<Partition> nextRooms = new HashSet<Partition>();
					foreach (Partition survivorRoom in survivorRooms) {
						if (!RoomGraph.ContainsKey(room.Key)) {
							throw new Exception("Zombie room is not in graph!");
						}
						if (!RoomGraph.ContainsKey(survivorRoom)) {
							throw new Exception("Destination room is not in graph!");
						}
						// route[0] is taken to be the zombie room, so route[1] is the next step
						// toward the survivor. An unreachable survivor throws.
						List<Partition> route = GetRoute(room.Key, survivorRoom);
						if (route.Count == 0) {
							throw new Exception("Tried to find route to a living survivor not in this room, but couldn't find a route");
						}
						if (route.Count < 2) {
							throw new Exception("Tried to find route a living survivor, but route steps are less than one");
						}
						// The set removes duplicates when both survivors share the same next room.
						nextRooms.Add(route[1]);
					}
					if (nextRooms.Any()) {
						TrySendZombiesToRooms(room.Key, nextRooms, result.InsideAntags);
					}
				}
			}
		}
		// Breaking leaves the rest of this breach's entrances for the next call once the border is
		// empty or the inner room is full.
		foreach (BreachResult breach in result.Breaches) {
			foreach (KeyValuePair<ExternalEntrance, int> breachedEntrance in breach.BreachedEntrances) {
				float zombiesAtBorder = result.AntagsAtBorder[breach.Border];
				int roomAvailable = GetRoomAvailable(breachedEntrance.Key.GetInnerRoom(), result.InsideAntags);
				if (zombiesAtBorder <= 0f) {
					break;
				}
				if (roomAvailable <= 0) {
					break;
				}
				int admitted = 0;
				// Admits 1 zombie when only one slot is free or only one waits; otherwise 2. For
				// example, with 3 free slots and 5 waiting, 2 enter.
				if (roomAvailable == 1) {
					admitted++;
				} else if (zombiesAtBorder == 1f) {
					admitted++;
				} else {
					admitted += 2;
				}
				result.InsideAntags[breachedEntrance.Key.GetInnerRoom()] += admitted;
				result.AntagsAtBorder[breach.Border] -= admitted;
				// The town's border walker count drops by the same amount, which keeps it in step
				// with AntagsAtBorder.
				TownZombies.AdjustWalkerCountAtBorderLocation(Location, breach.Border, -admitted);
				result.TotalZsThroughBreach[breachedEntrance.Key] += admitted;
			}
		}
		if (addSnapshot) {
			result.TakeSnapshot();
		}
	}
	public void TryRoomFights(ZombieDefenseResult result, bool addSnapshot = true) {
		// Fights happen only in rooms that hold zombies and at least one living agent.
		foreach (KeyValuePair<Partition, float> room in result.InsideAntags.Where(x => x.Value > 0f).ToList()) {
			if (room.Key.Agents.AgentsHere.Any((AgentWorldData a) => a.Status.IsAlive)) {
				ZombieRoomFight zombieRoomFight = new ZombieRoomFight(room.Key);
				zombieRoomFight.Generate(result.InsideAntags[room.Key]);
				// Kills are summed across every agent and every artifact used, and the room's
				// count is clamped at zero.
				result.InsideAntags[room.Key] -= zombieRoomFight.Kills.SelectMany((KeyValuePair<AgentWorldData, Dictionary<ArtifactWorldData, int>> k) => k.Value.Values).Sum();
				if (result.InsideAntags[room.Key] < 0f) {
					result.InsideAntags[room.Key] = 0f;
				}
				result.RegisterMoment(zombieRoomFight);
			}
		}
		if (addSnapshot) {
			result.TakeSnapshot();
		}
	}
	private static int GetRoomAvailable(Partition partition, Dictionary<Partition, float> insideZombies) {
		// Capacity is the room area capped at 8 minus the zombies present rounded up. For example,
		// area 12 with 2.5 zombies gives 8 − 3 = 5. The result can be negative.
		return (int)Math.Min(partition.Spatial.Area, 8f) - (int)Math.Ceiling(insideZombies[partition]);
	}
	private static bool TrySendZombiesToRoom(Partition sourceRoom, Partition destination, Dictionary<Partition, float> insideZombies) {
		float zombiesInSource = insideZombies[sourceRoom];
		if (zombiesInSource <= 0.0001f) {
			return false;
		}
		int roomAvailable = GetRoomAvailable(destination, insideZombies);
		if (roomAvailable <= 0.0001f) {
			return false;
		}
		// With exactly one free slot, one zombie moves. Otherwise the source moves all of a
		// remainder of 1 or less, or 2 when it holds more.
		if (roomAvailable <= 1) {
			insideZombies[sourceRoom] -= roomAvailable;
			insideZombies[destination] += roomAvailable;
			return true;
		}
		if (zombiesInSource <= 1f) {
			insideZombies[sourceRoom] -= zombiesInSource;
			insideZombies[destination] += zombiesInSource;
		} else if (zombiesInSource > 1f) {
			float moving = Math.Min(zombiesInSource, 2f);
			insideZombies[sourceRoom] -= moving;
			insideZombies[destination] += moving;
		}
		return true;
	}
	private static void TrySendZombiesToRooms(Partition sourceRoom, HashSet<Partition> destinations, Dictionary<Partition, float> insideZombies) {
		// Shuffling spreads a short-handed source randomly between destinations instead of always
		// filling the same one first.
		foreach (Partition destination in destinations.Shuffle().ToList()) {
			TrySendZombiesToRoom(sourceRoom, destination, insideZombies);
		}
	}
	public void OutputDebugStartRooms() {
		// Logs each agent's assigned start room by name and coordinate.
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendLine("Start rooms assigned");
		foreach (KeyValuePair<AgentWorldData, Partition> agentRoom in GetAgentStartRooms()) {
			stringBuilder.AppendLine(agentRoom.Key.Identity.FullName + " -> " + agentRoom.Value.NameWithCoord);
		}
		Debugging.Log(stringBuilder.ToString());
	}
}
}
