using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Templates.Artifacts;

namespace Assets.Scripts.WorldData.Places
{
    /// <summary>
    /// The waste lying around a location: corpses, junk and spoiled food, each an artifact with
    /// its waste property. The more there is, the higher its level; cleaning takes it away, and
    /// waste events make it worse.
    /// </summary>
    public class WasteData
    {
        public enum CorpseLevels { NONE, FEW, MANY, PILED_UP }
        public enum JunkLevels { NONE, SOME, CLUTTERED, BURIED }
        public enum SpoilageLevels { SAFE, RISKY, UNHEALTHY, NOXIOUS }

        private static readonly ComponentTemplate.Flags[] WasteProperties =
        {
            ComponentTemplate.Flags.DEAD_BODY_PART,
            ComponentTemplate.Flags.JUNK,
            ComponentTemplate.Flags.SPOILED_FOOD
        };

        public readonly Location Location;

        public WasteData(Location location)
        {
            Location = location;
        }

        public List<ArtifactWorldData> AllWasteHere
        {
            get { return Location.Artifacts.ArtifactsHere.Where(a => WasteProperties.Any(a.HasProperty)).ToList(); }
        }

        public CorpseLevels CorpseLevel { get { return (CorpseLevels)LevelOf(ComponentTemplate.Flags.DEAD_BODY_PART); } }
        public JunkLevels JunkLevel { get { return (JunkLevels)LevelOf(ComponentTemplate.Flags.JUNK); } }
        public SpoilageLevels SpoilageLevel { get { return (SpoilageLevels)LevelOf(ComponentTemplate.Flags.SPOILED_FOOD); } }

        /// <summary>
        /// None gives 0; 1 to 3 pieces give 1, 4 to 7 give 2, 8 and more give 3 (the worst level).
        /// A stack counts by its size.
        /// </summary>
        private int LevelOf(ComponentTemplate.Flags property)
        {
            var count = Location.Artifacts.ArtifactsWithProperty(property).Sum(a => a.Accumulation > 0 ? a.Accumulation : 1);
            if (count <= 0) return 0;
            if (count <= 3) return 1;
            if (count <= 7) return 2;
            return 3;
        }

        public void AddCorpses(int count, Partition room)
        {
            AddWaste(ComponentTemplate.Flags.DEAD_BODY_PART, count, room);
        }

        public void AddJunk(int count)
        {
            AddWaste(ComponentTemplate.Flags.JUNK, count, Location);
        }

        private void AddWaste(ComponentTemplate.Flags property, int count, PlaceData place)
        {
            if (count <= 0) return;
            var template = Location.Town.Scenario.Data.ArtifactTemplates.GetTemplatesWithProperty(property).Random();
            ArtifactData.CreateAndAddNewArtifact(template, count, place, ConcealmentState.Flags.VISIBLE);
        }

        /// <summary>
        /// Clears every piece of waste here at once.
        /// </summary>
        public void NukeWaste()
        {
            foreach (var waste in AllWasteHere)
            {
                waste.Destroy();
            }
        }

        private List<ArtifactWorldData> FreshFood
        {
            get { return Location.Artifacts.GetArtifactsOfPrimaryCategory(ArtifactCategory.Flags.FOOD).Where(a => !a.HasProperty(ComponentTemplate.Flags.SPOILED_FOOD)).ToList(); }
        }

        private bool HasLivingSurvivors
        {
            get { return Location.Agents.AgentsHere.Living().Any(); }
        }

        /// <summary>
        /// Corpses left lying around rot, and the rot spreads to the food.
        /// </summary>
        public bool CanDoCorpseEvent()
        {
            return CorpseLevel > CorpseLevels.NONE && FreshFood.Any();
        }

        /// <summary>
        /// Survivors living here leave junk behind them.
        /// </summary>
        public bool CanDoJunkEvent()
        {
            return HasLivingSurvivors && JunkLevel < JunkLevels.BURIED;
        }

        /// <summary>
        /// Food kept here goes off.
        /// </summary>
        public bool CanDoSpoilageEvent()
        {
            return FreshFood.Any();
        }

        public string DoCorpseChange()
        {
            var food = SpoilFood();
            return $"The stench of the corpses in the {Location.Name.ToLower()} is getting worse. The {food} went off. ";
        }

        public string DoJunkChange()
        {
            AddJunk(1);
            return $"Rubbish is piling up in the {Location.Name.ToLower()}. ";
        }

        public string DoSpoilageChange()
        {
            var food = SpoilFood();
            return $"Some of the food in the {Location.Name.ToLower()} has gone off: the {food} will have to be thrown away. ";
        }

        /// <summary>
        /// Turns one piece of fresh food into spoiled food where it lies; returns the food's name.
        /// </summary>
        private string SpoilFood()
        {
            var food = FreshFood.Random();
            var room = food.CurrentPartition;
            var name = food.Name.ToLower();
            food.Destroy();
            AddWaste(ComponentTemplate.Flags.SPOILED_FOOD, 1, room);
            return name;
        }
    }
}
