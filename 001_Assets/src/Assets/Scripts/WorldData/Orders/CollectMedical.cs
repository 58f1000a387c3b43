/*
 * Implements an order that collects medical supplies at a location. IsAvailable requires a
 * medical-equipment structure holding at least one medical artifact. Execute unloads every
 * generator whose template has a medical container and keeps the unloaded artifacts in _collected.
 * Report turns that list into a diary entry for the assigned agents, and ResetOrEnd then empties
 * it, so Execute must run before Report for anything to be listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Artifacts;
using UnityEngine;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Orders
{



    public class CollectMedical : Order
    {
        /// <summary>
        /// Filled by Execute and cleared by ResetOrEnd, so it only holds what was unloaded during
        /// the current run.
        /// </summary>
        private readonly List<ArtifactWorldData> _collected = new List<ArtifactWorldData>();

        public CollectMedical(OrderTemplate template, Location loc): base(template, loc)
        {
            
        }

        public ArtifactWorldData MedicalEquipment
        {
            get
            {
                // The summary's flag decides the result: with no medical equipment this is null;
                // otherwise it is the location's special structure.
                return !Location.Summary.HasMedicalEquipment
                    ? null
                    : Location.Summary.SpecialStructure;
            }
        }

        public override bool IsAvailable()
        {
            if (!base.IsAvailable())
                return false;
            if (MedicalEquipment == null)
            {
                WhyUnavailable = "No medical equipment here";
                return false;
            }
            // A structure that is present but holds zero medical artifacts still makes the order
            // unavailable.
            if (MedicalEquipment.ContainedArtifacts(ArtifactCategory.Flags.MEDICAL).Count <= 0)
            {
                WhyUnavailable = "Not enough resources available to collect";
                return false;
            }
            return true;
        }

        public override void Execute()
        {
            // The matching generators are materialized with ToList before any of them is unloaded.
            foreach (var gen in Location.Generators.GeneratorsHere.Where(
                g => g.Template.Containers.ContainsKey(ArtifactCategory.Flags.MEDICAL)).ToList())
                _collected.AddRange(gen.UnloadContainer());
        }

        public override void Report()
        {
            // With nobody assigned, no diary entry is sent, but the order is still reset.
            if (!Assigned.Any())
            {
                ResetOrEnd();
                return;
            }
            var sb = new StringBuilder();
            sb.AppendLine(Assigned.FirstNames() + " collected " + _collected.GroupsAndCountsAsString() + ". ");
            var entry = new CollectEntry(Location, sb.ToString());
            SendEntryToDiary(entry);
            ResetOrEnd();
        }

        public override void ResetOrEnd()
        {
            base.ResetOrEnd();
            RemoveAll();
            _collected.Clear();
        }

        public override string GetOptionSummary()
        {
            // Previews the medical artifacts now held by the same generators Execute would unload,
            // grouped and counted, without removing anything.
            string resourcesAvailable = Location.Generators.GeneratorsHere.Where(
                    g => g.Template.Containers.ContainsKey(ArtifactCategory.Flags.MEDICAL)).SelectMany(gen => gen.ContainedArtifacts(ArtifactCategory.Flags.MEDICAL), (gen, resource) => resource)
                .GroupsAndCountsAsString();
                
            return Assigned.FirstNames() + " will try to collect up to " + resourcesAvailable + ". ";
        }
    }
}
