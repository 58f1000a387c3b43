/*
 * The theory runs each kind twice, first with its situation made to hold and then with it broken,
 * each time in a fresh test town. Every town gets the same baseline first: neutral relationships,
 * no prejudice, one occupation for all, a bandage in each room, a breached and fully known east
 * building, and the clock moved a day on. The switch then changes only what its kind needs.
 * CanEventRun must agree with whether the situation holds, and any focal agents must be survivors.
 * The other two tests run the game's Dilemma job forced to a named dilemma and read its log.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Modifiers;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Xunit;
using static Dalrolin.Data.BoxSpatial;
using static Assets.Scripts.WorldData.Player.SocialData;
using Labels = Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.BaseEventTemplate.Labels;

// The condition kinds the content loads beside the survivor counts: for each, a town where its
// situation holds lets the events naming it run, and one where it does not holds them back.
public class EventConditionTests
{
    /// <summary>
    /// Each row names a situation kind and the event labels whose conditions depend on it; a label
    /// such as GOOD_SAMARITAN or TIME_OUT is tested under more than one kind.
    /// </summary>
    [Theory]
    [InlineData("walkers", new[] { Labels.FIRE_STARTER })]
    [InlineData("status", new[] { Labels.ADDICTION })]
    [InlineData("activity", new[] { Labels.GOOD_SAMARITAN })]
    [InlineData("relationship", new[] { Labels.REDEMPTION, Labels.TIME_OUT })]
    [InlineData("artifact", new[] { Labels.GOOD_SAMARITAN })]
    [InlineData("component", new[] { Labels.PLAY_EVENTS })]
    [InlineData("duration", new[] { Labels.EXPERIMENT })]
    [InlineData("elsewhere", new[] { Labels.TIME_OUT, Labels.ROCK_AND_ROLL })]
    [InlineData("occupation", new[] { Labels.SPECIAL_MODIFIER_EVENTS })]
    [InlineData("other modifier", new[] { Labels.SPECIAL_MODIFIER_EVENTS })]
    [InlineData("school", new[] { Labels.SCHOOL_EVENTS })]
    public void EventsRunOnlyWhereTheSituationTheirConditionsNameHolds(string kind, Labels[] events)
    {
        foreach (var holds in new[] { true, false })
        {
            // Only the school kind asks for a School as the east building; that case then moves
            // the survivors into town.Church.
            using (var town = new TestTown(east: kind == "school" ? "School" : null))
            {
                var survivors = town.Player.Survivors.ToList();
                var social = town.Player.Social;
                var artifacts = TestTown.Data.DataTemplates.ArtifactTemplates;
                // Everyone gets on, with no prejudice, and nobody is a soldier; a bandage lies found in each of the house's three rooms (one stack each); the east building is a known safe house.
                foreach (var a in survivors)
                {
                    a.Personal.Prejudice = null;
                    // Occupation 1 for everyone is the baseline that the occupation case departs
                    // from by giving survivors[1] occupation 4.
                    a.Personal.Occupation = TestTown.Data.DataTemplates.AgentTemplateManager.GetOccupation(1);
                    // Relationships are set one direction at a time, so the loop covers every
                    // ordered pair.
                    foreach (var b in survivors.Where(b => b != a)) social.SetRelationship(a, b, RelationshipStates.NEUTRAL);
                }
                // One bandaging artifact with a stack of one is made in each child partition of
                // the house; the artifact case hides the first one to break its situation.
                var bandages = town.House.Hierarchy.Children.Cast<Partition>().SelectMany(room => ArtifactData.CreateAndAddNewArtifact(artifacts.GetTemplatesWithProperty(ComponentTemplate.Flags.BANDAGING).First(), 1, room, ConcealmentState.Flags.VISIBLE)).ToList();
                var start = TimeManager.GameWorldTime;
                // Every town is moved a day on, and the duration case moves it eight days on
                // instead when its situation must hold.
                TimeManager.GameWorldTime = start.AddDays(1);
                town.Church.VisitState = Location.VisitStates.BREACHED;
                // Knowledge is set at the moved time rather than at the start.
                town.Church.Knowledge.SetKnowledge(1f, TimeManager.GameWorldTime);
                switch (kind)
                {
                    case "walkers":
                        // Every border count around the house is cleared first, so only the east
                        // count decides: 10 when the situation must hold, 3 when it must not.
                        foreach (Directions side in Enum.GetValues(typeof(Directions)))
                            town.Sector.Zombies.SetWalkerCountAtBorderLocation(town.House, side, 0);
                        town.Sector.Zombies.SetWalkerCountAtBorderLocation(town.House, Directions.EAST, holds ? 10 : 3);
                        break;
                    case "status":
                        // The status and other-modifier kinds give survivors[1] the same addiction
                        // modifier and differ only in the events they test.
                        if (holds) survivors[1].Status.Modifiers.AssignModifier(Modifier.Flags.ADDICTION);
                        break;
                    case "activity":
                        // Someone awake: all resting holds the stranger back.
                        if (!holds) town.House.Orders.AllOrders.First(o => o.Template.Flag == OrderTemplate.Flags.REST).AssignAgents(survivors);
                        break;
                    case "relationship":
                        // When broken, this case leaves the baseline's neutral relationships as
                        // they are.
                        if (!holds) break;
                        // The situation needs both a forced prejudice of survivors[0] against
                        // survivors[1] and enmity in both directions.
                        survivors[0].Personal.ForcedPrejudice = survivors[1];
                        social.SetRelationship(survivors[0], survivors[1], RelationshipStates.ENEMIES);
                        social.SetRelationship(survivors[1], survivors[0], RelationshipStates.ENEMIES);
                        break;
                    case "artifact":
                        if (!holds) bandages[0].ChangeConcealment(ConcealmentState.Flags.HIDDEN);
                        break;
                    case "component":
                        // The survivor-attraction item is added to the house itself rather than to
                        // a room, and it is hidden when the situation must not hold.
                        var radio = ArtifactData.CreateAndAddNewArtifact(artifacts.GetTemplatesWithProperty(ComponentTemplate.Flags.SURVIVOR_ATTRACTION).First(), 1, town.House, ConcealmentState.Flags.VISIBLE);
                        if (!holds) radio[0].ChangeConcealment(ConcealmentState.Flags.HIDDEN);
                        break;
                    case "duration":
                        if (holds) TimeManager.GameWorldTime = start.AddDays(8);
                        break;
                    case "elsewhere":
                        // The time out's quarrel; its camps and the bus have nowhere to go unless the east building is breached.
                        social.SetRelationship(survivors[0], survivors[1], RelationshipStates.ENEMIES);
                        social.SetRelationship(survivors[1], survivors[0], RelationshipStates.ENEMIES);
                        // The quarrel is set in both runs, so only the east building's visit state
                        // differs; setting it back to unvisited breaks the situation.
                        if (!holds) town.Church.VisitState = Location.VisitStates.UNVISITED;
                        break;
                    case "occupation":
                        if (holds) survivors[1].Personal.Occupation = TestTown.Data.DataTemplates.AgentTemplateManager.GetOccupation(4);
                        break;
                    case "other modifier":
                        if (holds) survivors[1].Status.Modifiers.AssignModifier(Modifier.Flags.ADDICTION);
                        break;
                    case "school":
                        // With the situation holding, every survivor is moved into the east
                        // building.
                        if (holds) foreach (var a in survivors) a.Place.MoveTo(town.Church);
                        break;
                }
                foreach (var label in events)
                {
                    var template = TestTown.Data.DataTemplates.EventTemplateManager.GetEventTemplate(label);
                    // CanEventRun must return holds; on failure the message names the label and
                    // whether it was held back or ran. The 0f argument is passed as it stands.
                    Assert.True(holds == template.CanEventRun(town.Sector, out var focal, 0f), label + (holds ? " held back" : " ran"));
                    if (holds)
                        Assert.Superset(survivors.ToHashSet(), focal);
                }
            }
        }
    }

    [Fact]
    public void FromTheStartADilemmaThatNamedNoConditionIsShownAndItsChoiceWrittenToTheDiary()
    {
        using var start = new StartProcess();
        // The --dilemma option names the dilemma the job shows.
        var output = start.Run("--frames 4000 --new-game --job Dilemma --dilemma FIRE_STARTER");

        var dilemma = Regex.Match(output, @"Dilemma FIRE_STARTER shown in CinematicGameState .* over MapWorldGameState .*, options \[Start a fire\] \[Don't risk it\]; chose \[Start a fire\]: resolving False.*; diary: (.*)");
        Assert.True(dilemma.Success, output);
        // The diary text must mention incinerating nearby zombies and the trap, and must be
        // confirmed as being in the diary.
        Assert.Matches(@"incinerate nearby zombies.*trap.*\(in the diary True\)$", dilemma.Groups[1].Value);
        Assert.DoesNotContain("Exception", output.Substring(output.IndexOf("Map reached")));
    }

    [Fact]
    public void FromTheStartATimeOutsCampsScatterToAnotherBreachedBuildingAndPlayGoesOn()
    {
        using var start = new StartProcess();
        var output = start.Run("--frames 8000 --new-game --job Dilemma --dilemma TIME_OUT");

        // The others breach a building first; the camps' leaders are two survivors, and those here
        // but one flee to a breached building; both turns after it end.
        Assert.Matches(@"Breaching the \w+: ", output);
        // The two camp leaders are captured from the diary text so the next assertion can require
        // them to be different survivors.
        var dilemma = Regex.Match(output, @"Dilemma TIME_OUT shown .*; chose \[Everyone splits up\]: .*; diary: (\w+) said the fighting .* but (\w+) thought .* safer to split\. [\w ,]+ fled to the \w+ at ");
        Assert.True(dilemma.Success, output);
        Assert.NotEqual(dilemma.Groups[1].Value, dilemma.Groups[2].Value);
        // Exactly two turns must end with the model and the watch on the same hour while the map
        // state is active.
        Assert.Equal(2, Regex.Matches(output, @"Turn ended: model (\d\d):00, watch \1:00, MapWorldGameState").Count);
        Assert.DoesNotContain("Exception", output.Substring(output.IndexOf("Map reached")));
    }
}
