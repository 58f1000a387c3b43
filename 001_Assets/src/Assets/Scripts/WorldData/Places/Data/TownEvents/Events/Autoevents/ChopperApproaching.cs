/*
 * A silent event for the deadline scenario that reports how close the rescue helicopter is. The
 * distance is worked out once in the constructor from the hours left before the scenario's rescue
 * time. That stored value then picks both the cinematic effect added to the diary entry and the
 * message text. Distances that mean no chopper make the entry and the message throw, so the event
 * only works within the hour windows that GetChopperDistance maps to FAR, NEAR or OVERHEAD.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Assets.Scripts.WorldData.Templates.Scenarios;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Autoevents
{
    public class ChopperApproaching : SilentEvent
    {
        public enum ChopperDistances
        {
            NO_CHOPPER = 0,
            FAR = 1,
            NEAR = 2,
            OVERHEAD = 3
        }

        /// <summary>
        /// Fixed at construction, so later changes in game time do not alter what this event shows
        /// or says.
        /// </summary>
        private ChopperDistances _distance;

        /// <summary>
        /// Throws outside the deadline scenario. timeLeft is the whole hours left, truncated toward
        /// zero by the int cast.
        /// </summary>
        public static ChopperDistances GetChopperDistance(Location loc)
        {
            if (loc.Town.Scenario.GetTemplate().Label != ScenarioTemplate.Labels.DEADLINE)
                throw new Exception("Chopper should only be available in deadline scenario");
            var timeLeft = (int)(loc.Town.Scenario.GetTemplate<DeadlineTemplate>().RescueTime
                - TimeManager.GameWorldTime).TotalHours;
            Debugging.Log("HOURS TO GO: " + timeLeft);
            if (timeLeft > 72)
                return ChopperDistances.NO_CHOPPER;
            // The float comparisons only match exact integers. For example, 48.7 hours left
            // truncates to 48 and gives FAR, but 47.9 truncates to 47 and falls through to
            // NO_CHOPPER.
            if (Math.Abs(timeLeft - 48f) < 0.0001f)
                return ChopperDistances.FAR;
            if (Math.Abs(timeLeft - 24f) < 0.0001f)
                return ChopperDistances.NEAR;
            // Covers 0 and 1 hour left. Because truncation is toward zero, up to just under an
            // hour past the rescue time also becomes 0 and gives OVERHEAD.
            if (0f <= timeLeft && timeLeft <= 1f)
                return ChopperDistances.OVERHEAD;
            return ChopperDistances.NO_CHOPPER;
        }

        public ChopperApproaching(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents)
            : base(template, location, focalAgents)
        {
            _distance = GetChopperDistance(Location);
            // Registers the message as an outcome; the text is built later from the stored
            // distance.
            ComplexOutcomes.Add(GetMessage);
        }

        /// <summary>
        /// Calls the base setup first, then attaches fresh cinematic data before adding the
        /// helicopter effect to DiaryEntry.Cinematic.
        /// </summary>
        public override void InitialiseEntry()
        {
            base.InitialiseEntry();
            DiaryEntry.AttachCinematicData(new CinematicData());
            switch (_distance)
            {
                case ChopperDistances.NO_CHOPPER:
                    throw new Exception("No chopper around - event should not fire");
                case ChopperDistances.FAR:
                    DiaryEntry.Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.HELICOPTER_FAR);
                    break;
                case ChopperDistances.NEAR:
                    DiaryEntry.Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.HELICOPTER_CLOSE);
                    break;
                case ChopperDistances.OVERHEAD:
                    DiaryEntry.Cinematic.CustomEffects.Add(CinematicData.CustomEffectTypes.HELICOPTER_OVERHEAD);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// FAR and NEAR name the first focal agent, so they throw on an empty focal list; OVERHEAD
        /// needs no agent.
        /// </summary>
        private string GetMessage()
        {
            switch (_distance)
            {
                case ChopperDistances.NO_CHOPPER:
                    throw new Exception("No chopper around - event should not fire");
                case ChopperDistances.FAR:
                    return FocalAgents.First().Identity.FirstName + " heard a chopper in the distance. ";
                case ChopperDistances.NEAR:
                    return FocalAgents.First().Identity.FirstName + " thinks the chopper is getting closer. ";
                case ChopperDistances.OVERHEAD:
                    return "The chopper has arrived. ";
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
