/*
 * Tests how survivors' rest, satiation and hygiene change as the phases run, and how the
 * SURVIVOR_STATUS_IMPACT option switches that off, on a hand-built TestTown. A single test runs
 * three stages in order on the same town, so each stage keeps the diary and survivor state left by
 * the one before. The option stage relies on this: its Single checks count the first stage's eat
 * and shower entries. The last stage sets up a horde, wounds, no food and no grit, and expects one
 * anxiety entry for the house.
 */
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Modifiers;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Player.DiffOptions;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Agents.Injuries;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Xunit;
using static Dalrolin.Data.BoxSpatial;

// The survivors' needs over the hours of play, and the anxiety of the building they are in.
public class SurvivorStatusTests
{
    /// <summary>
    /// Read from the DataManager singleton on each use, so it belongs to whichever TestTown is
    /// currently built.
    /// </summary>
    private static PhaseManager Phases { get { return DataManager.Instance.PhaseManager; } }

    [Fact]
    public void SurvivorsTireRestEatAndWashAtTheStatusImpactNotWithItOffAndGrowAnxiousInAFrighteningBuilding()
    {
        using (var town = new TestTown())
        {
            // Picked by position in the group, so the group needs at least four survivors or
            // ElementAt throws.
            var (tired, hungry, dirty, other) = (town.Player.Survivors.ElementAt(0), town.Player.Survivors.ElementAt(1), town.Player.Survivors.ElementAt(2), town.Player.Survivors.ElementAt(3));
            var tinned = TestTown.Data.DataTemplates.ArtifactTemplates.GetAllTemplates().Cast<ArtifactTemplate>().First(t => t.Name == "Tinned food");
            var food = ArtifactData.CreateAndAddNewArtifact(tinned, 1, town.House, ConcealmentState.Flags.VISIBLE).Single();
            // The count before eating, so that one tin eaten shows as exactly one fewer.
            var tins = food.Accumulation;
            var barricade = town.House.Orders.AllOrders.OfType<Barricade>().Single();
            barricade.AssignAgent(tired);
            // These starting values are low enough that the first run of the phases makes each of
            // the three act.
            tired.Status.Rest = 0.26f;
            hungry.Status.Satiation = 0.45f;
            dirty.Status.Hygiene = 0.45f;

            // At the default impact every need falls; the tired one is exhausted and leaves the
            // barricade for the rest, the hungry one eats the tinned food, the dirty one washes in
            // the house's bathroom.
            Phases.ProcessToPhase(Phase.Phases.INJURY_UPDATE);
            Assert.True(other.Status.Rest < 1f && other.Status.Satiation < 1f && other.Status.Hygiene < 1f);
            Assert.True(tired.Status.Modifiers.HasMod(Modifier.Flags.EXHAUSTED));
            Assert.True(tired.Status.IsResting);
            Assert.DoesNotContain(tired, barricade.Assigned);
            Assert.Equal(tins - 1, food.Accumulation);
            // 0.45, less a fall of 0.04, plus 0.3 from the tin, is 0.71, compared to three decimal
            // places.
            Assert.Equal(0.45f - 0.04f + 0.3f, hungry.Status.Satiation, 3);
            Assert.Equal(new[] { hungry }, Assert.Single(town.Player.Diary.Entries.OfType<EatEntry>()).AgentsInvolved);
            Assert.Equal(1f, dirty.Status.Hygiene);
            Assert.Equal(new[] { dirty }, Assert.Single(town.Player.Diary.Entries.OfType<ShowerEntry>()).AgentsInvolved);
            // Running on to DO_ORDERS gives the rest its diary entry.
            Phases.ProcessToPhase(Phase.Phases.DO_ORDERS);
            Assert.Contains(tired.Identity.FirstName, Assert.Single(town.Player.Diary.Entries.OfType<RestEntry>()).Text);
            Assert.True(tired.Status.Rest > 0.22f);

            // With the option off nothing falls, and nobody rests, eats or washes.
            town.Player.Difficulty.Settings[DiffOption.DiffFlags.SURVIVOR_STATUS_IMPACT].State = DiffOption.States.OFF;
            // A new tin, so that if eating were still on there would be food to eat.
            ArtifactData.CreateAndAddNewArtifact(tinned, 1, town.House, ConcealmentState.Flags.VISIBLE);
            other.Status.Rest = 0.2f;
            other.Status.Satiation = 0.2f;
            other.Status.Hygiene = 0.2f;
            Phases.ProcessToPhase(Phase.Phases.INJURY_UPDATE);
            // Exact equality holds only because nothing at all is applied to the three values.
            Assert.Equal(new[] { 0.2f, 0.2f, 0.2f }, new[] { other.Status.Rest, other.Status.Satiation, other.Status.Hygiene });
            Assert.False(other.Status.IsResting || other.Status.Modifiers.HasMod(Modifier.Flags.EXHAUSTED));
            // Still a single entry, counting the first stage's, so nobody ate or washed with the
            // option off.
            Assert.Single(town.Player.Diary.Entries.OfType<EatEntry>());
            Assert.Single(town.Player.Diary.Entries.OfType<ShowerEntry>());

            // A horde at the house, wounds, no food and no medicine: the survivors, short of grit,
            // grow anxious, each as their grit fails them (the priest, who would halve it, has gone out).
            town.Player.Survivors.Single(s => s.Personal.Occupation.Flag == Occupation.Flags.PRIEST).Place.MoveTo(town.Corner);
            foreach (var tin in town.House.Artifacts.GetArtifactsOfPrimaryCategory(ArtifactCategory.Flags.FOOD))
                tin.Destroy();
            town.Player.Difficulty.Settings[DiffOption.DiffFlags.ZOMBIE_ATTACK_FREQUENCY].State = DiffOption.States.OFF;
            // Eighty walkers at the house's east border.
            town.Sector.Zombies.SetWalkerCountAtBorderLocation(town.House, Directions.EAST, 80);
            var cut = town.Sector.Scenario.Data.AgentTemplateManager.GetInjury(InjuryTemplate.Flags.LACERATIONS);
            // Taken before the phases run, so the checks below use the survivors who were inside
            // at setup.
            var inside = town.House.Agents.AgentsHere.Living().ToList();
            foreach (var survivor in inside)
            {
                // int.MinValue is the lowest base grit an int can hold.
                survivor.Personal.SetBaseVawg(Vawg.Flags.GRIT, int.MinValue);
                survivor.Status.CauseInjury(cut, true);
            }
            Phases.ProcessToPhase(Phase.Phases.INJURY_UPDATE);
            // Exactly one anxiety entry over the whole test, and it belongs to the house.
            var anxious = Assert.Single(town.Player.Diary.Entries.OfType<AnxietyEntry>());
            Assert.Equal(town.House, anxious.Location);
            Assert.NotEmpty(anxious.Agents);
            Assert.All(anxious.Agents, s => Assert.True(inside.Contains(s) && s.Status.Modifiers.HasMod(Modifier.Flags.ANXIETY)));
        }
    }
}
