/*
 * Fills generator artifacts at a location with newly made craftable artifacts. The constructor
 * subscribes Trigger to PREPARE_ORDER phase changes. The first instance built also fills a static
 * table of craftable templates, grouped by primary category, with each template's CRAFTABLE value.
 * Trigger acts only for a powered, breached, accessible location at hours divisible by six. For
 * each generator and each of its container categories, in shuffled order, it adds one random
 * craftable artifact, or several for ammunition. Dispose removes the listener through
 * BroadcastRegister.
 */
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Broadcast;
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrolin.Data;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Timelogs;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Dalrolin.Unity;
using Dalrolin.Core;
using Assets.Scripts.Managers;

namespace Assets.Scripts.WorldData.Places
{
    public class ResGeneratorData : IWorldListener, IDisposable
    {
        public readonly Location Location;

        /// <summary>
        /// Filled on first read and never rebuilt, so it holds the generators that were present at
        /// that moment.
        /// </summary>
        HashSet<ArtifactWorldData> _generatorsHere;
        public HashSet<ArtifactWorldData> GeneratorsHere
        {
            get
            {
                return _generatorsHere ?? (_generatorsHere = this.Location.Artifacts.ArtifactsHere.Where(g => g.Template.PrimaryCategory == ArtifactCategory.Flags.GENERATOR).ToHashSet());
            }
        }

        /// <summary>
        /// Static and shared by every instance. It is built from the scenario templates of
        /// whichever location is constructed first.
        /// </summary>
        static Dictionary<ArtifactCategory.Flags, Dictionary<ArtifactTemplate, int>> _craftables;

        public ResGeneratorData(Location location)
        {
            Location = location;

            Singleton<DataManager>.Instance.PhaseManager.Listeners.Subscribe(this, Trigger, x => x.Flag == Phase.Phases.PREPARE_ORDER);

            // Later instances reuse the table that already exists.
            if (_craftables != null) return;

            _craftables = new Dictionary<ArtifactCategory.Flags, Dictionary<ArtifactTemplate, int>>();

            foreach (var craft in Location.Town.Scenario.Data.ArtifactTemplates.GetTemplatesWithProperty(ComponentTemplate.Flags.CRAFTABLE))
            {
                if(!_craftables.ContainsKey(craft.PrimaryCategory))
                {
                    _craftables.Add(craft.PrimaryCategory, new Dictionary<ArtifactTemplate, int>());
                }

                // Dictionary.Add throws if the same template appears twice within a category.
                _craftables[craft.PrimaryCategory].Add(craft, craft.GetPropertyValue(ComponentTemplate.Flags.CRAFTABLE));
            }
        }

        public void Trigger(Phase phaseChange)
        {
            if (!Location.Power.IsPowered) return;
            if (Location.VisitState != Location.VisitStates.BREACHED) return;
            if (Location.Accessibility != Location.Accessibilities.ACCESSIBLE) return;

            // Generation happens only at hours 0, 6, 12 and 18.
            if (TimeManager.GameWorldTime.Hour % 6 != 0) return;

            foreach (var generator in GeneratorsHere)
            {
                foreach (var toGen in generator.Template.Containers.Keys.Shuffle())
                {
                    // A category with no craftable templates has no entry, so this lookup throws
                    // KeyNotFoundException before reaching the check below.
                    var categ = _craftables[toGen];

                    if(!categ.Any())
                    {
                        throw new Exception($"Generator found - {generator.Name} - but no artifacts available to generate in category {toGen}");
                    }

                    int count = 1;
                    var gen = categ.Random();
                    if(gen.Key.Category.Flag == ArtifactCategory.Flags.AMMUNITION)
                    {
                        // Only ammunition gets a count from Rng.Range(1, 10). Every other category
                        // produces exactly one artifact.
                        count = Rng.Range(1, 10);
                    }

                    for (int i = 0; i < count; i++)
                    {
                        var newArt = new ArtifactWorldData(gen.Key, generateComponents: true);
                        generator.TryAddToContainer(newArt);
                    }
                }
            }
        }

        /// <summary>
        /// Deregistration goes through BroadcastRegister, while the subscription was made on the
        /// phase manager's listeners.
        /// </summary>
        public void Dispose()
        {
            BroadcastRegister.DeregisterListener(this);
        }
    }
}
