/*
 * Lets the living survivors at the location play with a toy found there, which clears their
 * anxiety and, in a group, raises their relationships. The constructor chooses the toy and the
 * players and throws when either is missing, so the outcome never runs without both. The
 * constructor also registers Play as an outcome, and Play builds the event text from what it
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Modifiers;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates;

namespace Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Autoevents
{
    /// <summary>
    /// The survivors here pass the time with a game or toy found at the location: their anxiety
    /// eases, and a group grows closer. The toy is whatever carries the component that the
    /// template's GAME_OR_TOY condition asks for.
    /// </summary>
    public class PlayEvent : SilentEvent
    {
        public ArtifactWorldData Toy { get; private set; }
        public List<AgentWorldData> Players { get; private set; }

        public PlayEvent(BaseEventTemplate template, Location location, IEnumerable<AgentWorldData> focalAgents)
            : base(template, location, focalAgents)
        {
            // The component the toy must carry comes from this condition, so a template without a
            // GAME_OR_TOY condition cannot produce this event.
            var toyCondition = Template.Conditions.OfType<ArtifactsWithComponentRestriction>().FirstOrDefault(c => c.Flag == ConditionTemplate.Flags.GAME_OR_TOY);
            if (toyCondition == null)
                throw new Exception("Can't do play event - the template has no GAME_OR_TOY condition");

            // The toy is picked from every artifact at the location and the places under it,
            // hidden ones included, by the component on its template.
            Toy = Location.Artifacts.ArtifactsHere.Where(a => a.Template.HasProperty(toyCondition.ComponentRequired.Flag)).Random();
            Players = Location.Agents.AgentsHere.Living().ToList();
            if (Toy == null || !Players.Any())
                throw new Exception("Can't do play event - no toy or nobody to play at " + Location.NameAndCoord);

            ComplexOutcomes.Add(Play);
        }

        private string Play()
        {
            // The Where filter runs UnassignModifier on each player for its side effect and keeps
            // those for whom it returns true. ToList makes this happen once, here, rather than
            // again at each later use of calmed.
            var calmed = Players.Where(p => p.Status.Modifiers.UnassignModifier(Modifier.Flags.ANXIETY)).ToList();

            var text = Players.FirstNames(true) + " passed the time with the " + Toy.Name.ToLower() + ". ";
            // A lone player gets no relationship change or text about getting along.
            if (Players.Count > 1)
            {
                Players.AdjustRelationshipAmongGroup(1);
                text += Players.HeSheItThey(true) + " " + Players.IsAre(false) + " getting along better. ";
            }
            if (calmed.Any())
                text += calmed.FirstNames(true) + " " + calmed.IsAre(false) + " feeling less anxious. ";
            return text;
        }
    }
}
