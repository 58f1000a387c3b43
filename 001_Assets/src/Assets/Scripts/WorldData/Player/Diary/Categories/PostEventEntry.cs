/*
 * Diary entry tied to a town event; its debug output names the event's template label next to the
 * entry's text, cinematic and milestones.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Places.Data.TownEvents;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events;
using Assets.Scripts.Utilities;
using System.Linq;

namespace Assets.Scripts.WorldData.Player.Diary.Categories
{
    public class PostEventEntry : Entry
    {
        public BaseEvent AssociatedEvent { get; private set; }



        public PostEventEntry(BaseEvent associatedEvent, Location location, string text = null, DateTime? timestamp = default(DateTime?), HashSet<AgentWorldData> agentsInvolved = null) : base(location, text, timestamp, agentsInvolved)
        {
            AssociatedEvent = associatedEvent;
        }

        /// <summary>
        /// Builds five lines. The first is a header with the type name, template label, timestamp
        /// and trimmed text, followed by a "--" separator. Next comes the cinematic output or "No
        /// cinematic data", another separator, and then the milestone labels joined with "," or "No
        /// milestones". AssociatedEvent, its Template and Text must all be non-null, since each is
        /// dereferenced.
        /// </summary>
        public override string GetDebugOutput()
        {
            var test = new StringBuilder();
            test.AppendLine("Diary entry (" + GetType().Name + " - " + AssociatedEvent.Template.Label + " - at " + Timestamp + "): " + Text.Trim());
            test.AppendLine("--");
            test.AppendLine(!HasCinematic() ? "No cinematic data" : Cinematic.GetDebugOutput().Trim());
            test.AppendLine("--");
            test.AppendLine(!Milestones.Any() ? "No milestones" : "Milestones: " + Milestones.Select(m => m.Label.ToString()).JoinAsString(","));

            return test.ToString();

        }


    }
}
