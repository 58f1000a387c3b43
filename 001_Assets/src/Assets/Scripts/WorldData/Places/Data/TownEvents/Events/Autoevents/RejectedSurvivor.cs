/*
 * Models a silent event in which a rejected survivor, drawn from the town's light agents, harms a
 * location in one of three ways. The survivor can break unbroken power nodes in the border radius,
 * strip well-fortified barricades, or shoot at a spotter. CanHurt is the static gate deciding
 * whether the event may happen, and the constructor registers DoHurt as a deferred outcome. DoHurt
 * prepares the cinematic, collects the harms that currently apply through HurtOptions, and runs
 * one at random. Each harm writes the diary text, may remove the survivor from the light agents,
 * and adds cinematic effects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Orders.Missions;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Agents.Injuries;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Dalrolin.Core;
using static Assets.Scripts.WorldData.Player.Diary.Categories.CinematicData.CustomEffectTypes;
using static Assets.Scripts.WorldData.Templates.Artifacts.ArtifactTemplate;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Autoevents
{
    public class RejectedSurvivor : SilentEvent
    {
        public RejectedSurvivor(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents) 
            : base(template, location, focalAgents)
        {
            // DoHurt runs when the outcome fires, so the harm options reflect the location's state
            // at that moment, not at construction.
            ComplexOutcomes.Add(new BaseEventTemplate.ComplexOutcome(DoHurt));
        }

        private string DoHurt()
        {
            // Called first because both this method and the chosen harm add effects to Cinematic.
            PrepareCinematic();
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.GENERIC_EVENT_STING);
            
            // Picks one of the harms that currently apply and runs it; the text it returns becomes
            // the outcome message.
            return NumericUtilities.Random(HurtOptions()).Invoke();
        }

        /// <summary>
        /// Blockers are checked first: no light agents, anyone assigned to sniping, or a trap
        /// anywhere in the border radius. Only then does it require at least one harm, using the
        /// same three tests as HurtOptions.
        /// </summary>
        public static bool CanHurt(Location loc)
        {
            // They can only hurt people if there's people around
            if (!loc.Town.LightAgents.Any()) return false;

            // They won't attack the survivors if they already have snipers out looking for them
            if (loc.Orders.AllOrders.First(o => o.Template.Flag == OrderTemplate.Flags.SNIPE).Assigned.Any()) return false;

            // Can't break power or remove barris if traps are there
            if (loc.Borders.RadiusLocations.Any(bLoc => bLoc.Traps.HasTrapHere)) return false;

            return UnbrokenNodes(loc).Any() || BarricadedEntrances(loc).Any() || Spotters(loc).Any();
        }

        /// <summary>
        /// Keeps border-radius locations that are also action nodes of the town power grid and
        /// whose power is not already broken.
        /// </summary>
        private static HashSet<Location> UnbrokenNodes(Location origin)
        {
            return origin.Borders.RadiusLocations
                .Where(b => origin.Town.TownMap.PowerGrid.ActionNodes.Contains(b) && !b.Power.IsBroken)
                .ToHashSet();
        }

        /// <summary>
        /// Returns an empty set while anyone is assigned to the barricade order. Otherwise it keeps
        /// outer entrances at 75% or more of fortify strength, so 0.75 qualifies and 0.74 does not.
        /// </summary>
        private static HashSet<ExternalEntrance> BarricadedEntrances(Location origin)
        {
            if (origin.Orders.AllOrders.First(o => o.Template.Flag == OrderTemplate.Flags.BARRICADE).Assigned.Any())
                return new HashSet<ExternalEntrance>();

            return origin.EntranceInfo.OuterEntrances
                .Where(e => e.StrengthPercentOfFortify >= 0.75f)
                .ToHashSet();
        }

        /// <summary>
        /// Lists agents assigned to the available spot order, sorted by ascending spot skill, so
        /// the first entry is the least skilled spotter.
        /// </summary>
        private static List<AgentWorldData> Spotters(Location origin)
        {
            return origin.Orders.Available.First(o => o.Template.Flag == OrderTemplate.Flags.SPOT).Assigned
                .OrderBy(a => a.Personal.GetActualSkillScore(OrderTemplate.Flags.SPOT))
                .ToList();
        }

        /// <summary>
        /// Each harm is offered only when its target set is non-empty at the time of the call.
        /// </summary>
        public List<Func<string>> HurtOptions()
        {
            List<Func<string>> hurtList = new List<Func<string>>();

            if (UnbrokenNodes(Location).Any())
                hurtList.Add(BreakPower);

            if (BarricadedEntrances(Location).Any())
                hurtList.Add(StripBarricades);

            if (Spotters(Location).Any())
                hurtList.Add(PotShot);

            return hurtList;
        }

        private string BreakPower()
        {
            // Narrated by a random spotter, falling back to the first living agent here when that
            // pick gives null.
            AgentWorldData agent = Spotters(Location).Random()
                                   ?? Location.Agents.AgentsHere.Living().First();

            LightAgent ra = Town.LightAgents.Random();
            // Uses the survivor's first name, or the second name when the first is null.
            string raName = ra.FirstName ?? ra.SecondName;

            StringBuilder sb = new StringBuilder();

            var nodes = UnbrokenNodes(Location);

            // When Rng.Value is below 0.25 the survivor dies and is removed from the light agents;
            // the nodes are broken in both branches.
            if (Rng.Value < 0.25f) // The rejected survivor kills themself
            {
                // A spotter narrator can name the survivor; anyone else only reports the damage.
                if (Spotters(Location).Contains(agent))
                {
                    sb.AppendLine(agent.Identity.FirstName + " saw a rejected survivor - " 
                                  + raName + " - lurking around a nearby power node. ");
                    sb.AppendLine(ra.HeSheIt(true) + " was trying to tamper with it, but was killed when it short circuited. ");
                }
                else
                {
                    sb.AppendLine("Someone tried to tamper with a nearby power node. "
                                  + "It looks like it short circuited. "
                                  + "With any luck, the saboteur won't be back again. ");
                }
                Town.LightAgents.Remove(ra);

                Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.ELECTRIFIED_FENCE_ZAP);
            }
            else // the rejected survivor gets away
            {
                if (Spotters(Location).Contains(agent))
                {
                    // One node versus several changes only the wording, since all of them are
                    // broken below.
                    if (nodes.Count() == 1)
                        sb.AppendLine(
                            $"{agent.Identity.FirstName} says a power circuit nearby has been broken. {agent.HeSheIt(true)} saw a rejected survivor - {raName} - running away. ");
                    else
                        sb.AppendLine(
                            $"{agent.Identity.FirstName} says all power circuits nearby have been broken. {agent.HeSheIt(true)} says a rejected survivor - {raName} - was responsible. ");
                }
                else
                {
                    if (nodes.Count() == 1)
                        sb.AppendLine(
                            $"{agent.Identity.FirstName} says a power circuit nearby has been broken. {agent.HeSheIt(true)} saw someone running away. ");
                    else
                        sb.AppendLine(
                            $"{agent.Identity.FirstName} says all power circuits nearby have been broken. It wasn't the work of zombies. Somebody must have sabotaged them. ");
                }
            }

            // Breaks every node collected above, not just one.
            foreach (Location node in nodes)
            {
                node.Power.Break(true);
            }

            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.POWER_OFF);

            return sb.ToString();
        }

        private string StripBarricades()
        {
            var ents = BarricadedEntrances(Location);

            // Here the narrator is the least skilled spotter, because Spotters sorts by ascending
            // skill.
            AgentWorldData agent = Spotters(Location).FirstOrDefault()
                                   ?? Location.Agents.AgentsHere.Living().First();

            LightAgent ra = Town.LightAgents.Random();
            string raName = ra.FirstName ?? ra.SecondName;

            StringBuilder sb = new StringBuilder();

            // Resets at most three randomly chosen qualifying entrances to NORMAL; with five
            // qualifying entrances, two stay fortified.
            ents.Shuffle().Take(3)
                .ToList().ForEach(e => e.SetToStrength(Entrance.Statuses.NORMAL));

            // Rolled once and reused, so the removal and the narration agree.
            var removed = Rng.Value < 0.25f;
            if (removed)
            {
                Town.LightAgents.Remove(ra);
            }

            // The agent came from Spotters whenever any spotter exists, so this branch names the
            // survivor in that case.
            if (Spotters(Location).Contains(agent))
            {
                sb.AppendLine(
                    $"{agent.Identity.FirstName} says some barricades have been destroyed. {agent.HeSheIt(true)} saw a rejected survivor - {raName} - running away. ");

                if (removed)
                {
                    sb.AppendLine(
                        $"But {ra.HeSheIt(false)} didn't get far. {ra.HeSheIt(true)} ran into a group of zombies. They tore {ra.HimHerIt()} apart. ");
                }
            }
            else
            {
                sb.AppendLine(
                    $"{agent.Identity.FirstName} says some barricades have been removed. Somebody outside must have destroyed them. ");

                if (removed)
                {
                    sb.AppendLine(
                        $"There was some commotion in the distance. It sounds like whoever destroyed the barricades was attacked. Hopefully they won't be back again. ");
                }
            }

            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.FURNITURE_THROW);
            Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.FOOTSTEPS_RUNNING);

            return sb.ToString();
        }

        private string PotShot()
        {
            var spotters = Spotters(Location);
            if (!spotters.Any())
                throw new Exception("Can't find a spotter to take a potshot");

            AgentWorldData agent = spotters.Random();

            // Shot sounds are added whether or not the shot lands.
            Cinematic.ArtifactWeaponSounds
                .Add(ArtifactSounds.BOLT_RIFLE_SHOOT, Rng.Range(1, 4));

            var sb = new StringBuilder();

            var injury = Location.Town.Scenario.Data.AgentTemplateManager
                                        .GetInjury(InjuryTemplate.Flags.GUNSHOT_WOUND);

            LightAgent ra = Town.LightAgents.Random();
            string raName = ra.FirstName ?? ra.SecondName;

            // A coin toss decides the hit. Both a miss and a hit that CauseInjury refuses fall
            // through to the miss text at the end.
            var success = Coin.Toss();
            if (success)
            {
                var inj = agent.Status.CauseInjury(injury, false);

                if (inj != null) // They could be unkillable, unshootable for plot-related reasons
                {
                    sb.AppendLine($"Someone outside fired on {agent.Identity.FirstName} while {agent.HeSheIt()} was watching for zombies. {agent.HeSheIt(true)} was hit. ");

                    // The survivor can only die after a landed shot, again when Rng.Value is below
                    // 0.25.
                    if (Rng.Value < 0.25f)
                    {
                        Town.LightAgents.Remove(ra);
                        sb.AppendLine(
                            $"It was {raName} - a rejected survivor. But {ra.HeSheIt()} was careless. The shots attracted zombies to {ra.HisHerIts()} location. {ra.HeSheIt(true)} won't be bothering anyone again. ");
                    }

                    // Wraps the single injury in the per-agent map that Breach.GetInjuryCinematics
                    // takes.
                    var cinInjs = new Dictionary<AgentWorldData, List<Injury>>() { { agent, new List<Injury>() { inj } } };
                    Cinematic.Injuries = Breach.GetInjuryCinematics(cinInjs);

                    return sb.ToString();
                }
            }

            sb.AppendLine($"Someone outside fired on {agent.Identity.FirstName} while {agent.HeSheIt()} was watching for zombies. It was {raName} - a rejected survivor. Fortunately, {ra.HeSheIt()} missed. ");
            return sb.ToString();
        }
    }
}
