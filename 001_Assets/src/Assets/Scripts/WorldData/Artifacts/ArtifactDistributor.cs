using System;
using System.Linq;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Dalrolin.Core;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Artifacts
{
    /// <summary>
    /// Spreads the artifacts over a newly generated town: each building gets what the rules of its
    /// location template ask for, by artifact and by category. Artifacts take the concealment their
    /// template rolls for them; custom artifacts go to the survivors' start locations.
    /// </summary>
    public static class ArtifactDistributor
    {
        /// <summary>
        /// Places the artifacts each building's template names by id.
        /// </summary>
        public static void DistributeByRule(Sector town, ModuleTemplates templates)
        {
            foreach (var building in town.TownMap.AllBuildings)
            {
                foreach (var rule in building.Template.ArtifactRules)
                {
                    var template = (ArtifactTemplate)templates.ArtifactTemplates.GetTemplateByID(rule.Key);
                    var count = RollCount(rule.Value);
                    if (count > 0)
                    {
                        ArtifactData.CreateAndAddNewArtifact(template, count, building);
                    }
                }
            }
        }

        /// <summary>
        /// Places artifacts of the categories each building's template names; each one is a random
        /// template of the category that is available to the game.
        /// </summary>
        public static void DistributeByCategoryRule(Sector town)
        {
            var artifacts = town.Scenario.Data.ArtifactTemplates;
            foreach (var building in town.TownMap.AllBuildings)
            {
                foreach (var rule in building.Template.CategoryRules)
                {
                    var candidates = artifacts.GetTemplatesOfCategory(rule.Key).Where(t => t.IsGloballyAvailable).ToList();
                    if (!candidates.Any())
                    {
                        Debugging.Log($"No artifacts of category {rule.Key} to place in {building.NameAndCoord}", Debugging.MessageTypes.Warning);
                        continue;
                    }

                    var count = RollCount(rule.Value);
                    for (var i = 0; i < count; i++)
                    {
                        ArtifactData.AddNewArtifact(new ArtifactWorldData(candidates.Random()), building);
                    }
                }
            }
        }

        /// <summary>
        /// Joins the stacks that ended up side by side in each partition.
        /// </summary>
        public static void Cleanup(Sector town)
        {
            foreach (var partition in town.TownMap.AllLocations.SelectMany(l => l.Hierarchy.Children).Cast<Partition>())
            {
                foreach (ConcealmentState.Flags concealment in Enum.GetValues(typeof(ConcealmentState.Flags)))
                {
                    ArtifactData.TryMergeAll(partition, concealment);
                }
            }
        }

        /// <summary>
        /// Each available custom artifact with a start count is placed that many times, visible,
        /// at random among the locations where the survivors start.
        /// </summary>
        public static void DistributeCustomArtifactsToStartLocations(Sector town)
        {
            var startLocations = town.Players.ActivePlayer.Survivors.Select(s => s.Place.CurrentLocation).Distinct().ToList();
            if (!startLocations.Any()) return;

            foreach (var template in town.Scenario.Data.ArtifactTemplates.GetCustomArtifacts()
                         .Where(t => t.IsGloballyAvailable && t.ForceStartLocationDistribution > 0))
            {
                for (var i = 0; i < template.ForceStartLocationDistribution; i++)
                {
                    ArtifactData.CreateAndAddNewArtifact(template, 1, startLocations.Random(), ConcealmentState.Flags.VISIBLE);
                }
            }
        }

        /// <summary>
        /// Between min and max; a rule without a minimum applies only with its weight as a percent
        /// chance.
        /// </summary>
        private static int RollCount(DistributionRule rule)
        {
            if (!rule.IsMandatory && Rng.Range(0, 100) >= rule.Weight)
            {
                return 0;
            }
            var min = (int)rule.Min;
            var max = Math.Max(min, (int)rule.Max);
            return Rng.Range(min, max + 1);
        }
    }
}
