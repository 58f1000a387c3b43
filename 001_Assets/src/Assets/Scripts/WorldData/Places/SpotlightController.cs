/*
 * Drives a location's spotlight as an ItemController keyed to SURVIVOR_ATTRACTION. Operators are
 * living agents here who are not on a mission at this location, recomputed on each access.
 * DiaryEntryOnSettingChange turns a queued on/off switch into a diary entry that names a random
 * operator. GetActiveState adds operator and night-time requirements on top of the base state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Timelogs;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Agents;
using System.Text;
using Assets.Scripts.WorldData.Broadcast;
using Assets.Scripts.WorldData.Player.Diary;
using static Assets.Scripts.WorldData.Player.Diary.Categories.CinematicData;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.Extensions;
using Dalrolin.Core;
using Dalrolin.Unity.Entities;

namespace Assets.Scripts.WorldData.Places
{
    public class SpotlightController : ItemController
    {
        /// <summary>
        /// Built fresh on every read, so two reads can pick different random operators.
        /// </summary>
        private HashSet<AgentWorldData> AgentsAvailableForSpotlight 
        { 
            get
            {
                var onMission = Location.MissionController.AgentsOnMissionHere;
                return Location.Agents.AgentsHere.Living().Where(a => !onMission.Contains(a)).ToHashSet();
            }
        }

        public SpotlightController(Location location) : base(location, ComponentTemplate.Flags.SURVIVOR_ATTRACTION) 
        {
        }

        public override void DiaryEntryOnSettingChange()
        {
            // No entry is written when nothing is queued or no one is present to credit with the
            // switch.
            if (QueuedStateChange == null) return;
            if (!AgentsAvailableForSpotlight.Any()) return;
            var description = new StringBuilder();
            var data = new CinematicData();

            // Any queued mode other than MANUAL_ON is described as switching off.
            if (QueuedStateChange == ArtifactWorldData.OperationalModes.MANUAL_ON)
            {
                data.CustomEffects.Add(CustomEffectTypes.SPOTLIGHT_ON);
                description.Append($"{AgentsAvailableForSpotlight.Random().Identity.FirstName} switched on the spotlight. ");
                // When RollD6 returns 1, a coin toss adds one of two hints about what the light
                // may attract.
                if (Dice.RollD6() == 1)
                {
                    description.Append(Coin.Toss() ?
                        $"It might attract a survivor. " : $"Zombies might be attracted to the light. ");
                }
            }
            else
            {
                data.CustomEffects.Add(CustomEffectTypes.SPOTLIGHT_OFF);
                description.Append($"{AgentsAvailableForSpotlight.Random().Identity.FirstName} switched off the spotlight. ");
            }

            // Value cannot throw here, because a null queued change returned at the top.
            var entry = new SpotlightSettingEntry(QueuedStateChange.Value,
                Location, description.ToString());
            DomainGameEntity.CurrentModel.Diary.RegisterEntry(entry);
        }

        public override ActiveStates GetActiveState(out string explanation)
        {
            // Throws when no spotlight artifact is tied to this location.
            if (RelatedArtifact == null)
            {
                throw new Exception("Spotlight not at this location");
            }

            var state = base.GetActiveState(out string baseExplanation);

            // The checks run in order: base state, then operators, then time window. The first one
            // that fails supplies the explanation, so a base OFF keeps the base explanation.
            if (state == ActiveStates.OFF)
            {
                explanation = baseExplanation;
                return state;
            }

            if (!AgentsAvailableForSpotlight.Any())
            {
                explanation = "Can't use spotlight - no survivors here";
                return ActiveStates.OFF;
            }

            // The test uses the NIGHT time window.
            if (!Location.Town.Time.IsInTimeWindow(TimeWindow.Flags.NIGHT))
            {
                explanation = "Spotlight is only active during the evening";
                return ActiveStates.OFF;
            }

            explanation = "Spotlight is on";
            return ActiveStates.ON;
        }
    }
}
