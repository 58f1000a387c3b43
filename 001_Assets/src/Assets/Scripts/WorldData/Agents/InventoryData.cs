/*
 * Tracks which artifacts an agent carries in named slots and keeps each artifact's world placement
 * in step with the slots. Assigning moves the item into the agent's current partition, while
 * removing moves it to a given partition, by default the one where the agent stands. Static
 * helpers decide which artifacts suit the primary and secondary slots by their final bonuses.
 * RestoreSlot refills a slot without moving anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Places;
using Assets.Scripts.WorldData.Templates.Artifacts;

namespace Assets.Scripts.WorldData.Agents
{
    public class InventoryData
    {
        public enum Slots
        {
            PRIMARY,
            SECONDARY,
            CARGO
        }

        public ArtifactWorldData Primary
        {
            // Null when the slot is empty; the set could hold more, but Assign clears the slot
            // before adding.
            get { return _slots[Slots.PRIMARY].FirstOrDefault(); }
        }

        public ArtifactWorldData Secondary
        {
            get { return _slots[Slots.SECONDARY].FirstOrDefault(); }
        }

        /// <summary>
        /// A new set is built on each read, holding the union of every slot.
        /// </summary>
        public HashSet<ArtifactWorldData> All { get { return _slots.SelectMany(x=>x.Value).ToHashSet(); } }

        private readonly AgentWorldData _agent;
        /// <summary>
        /// One empty set per enum value is created up front, so indexing by any Slots value never
        /// misses.
        /// </summary>
        private readonly Dictionary<Slots, HashSet<ArtifactWorldData>> _slots = ((Slots[])Enum.GetValues(typeof(Slots))).ToDictionary(x => x, x => new HashSet<ArtifactWorldData>());

        public InventoryData(AgentWorldData agent)
        {
            _agent = agent;
        }

        public void Assign(Slots slot, ArtifactWorldData artifact)
        {
            // Taking the artifact out of whatever slot held it first means moving, say, a weapon
            // from secondary to primary cannot leave it in both.
            Drop(artifact);

            switch (slot)
            {
                case Slots.PRIMARY:
                    // The slot's current occupant is dropped at the agent's partition before the
                    // new artifact goes in.
                    DumpSlot(slot);
                    _slots[Slots.PRIMARY].Add(artifact);
                    break;
                case Slots.SECONDARY:
                    DumpSlot(slot);
                    _slots[Slots.SECONDARY].Add(artifact);
                    break;
                default: throw new ArgumentOutOfRangeException("slot", slot, "Don't know what to do with this slot");
            }
            // The artifact is placed, visible, in the agent's current partition, whether or not it
            // was held before.
            ArtifactData.MoveArtifact(artifact, artifact.CurrentPartition, _agent.Place.CurrentPartition, true, ConcealmentState.Flags.VISIBLE);
        }

        public void Drop(ArtifactWorldData artifact)
        {
            Remove(artifact, _agent.Place.CurrentPartition);
        }

        public void DumpSlot(Slots slot)
        {
            // The set is copied, because Drop removes from the very set being iterated.
            foreach (var a in _slots[slot].ToList())
            {
                Drop(a);
            }
        }

        public void DumpAll()
        {
            foreach (var slot in _slots.Keys.ToList())
            {
                DumpSlot(slot);
            }
        }

        public void Remove(ArtifactWorldData artifact, Partition destination)
        {
            foreach (var slot in _slots.Keys.ToList())
            {
                // Set.Remove is true only when the artifact was there, so an artifact in no slot
                // is never moved.
                if (_slots[slot].Remove(artifact))
                {
                    ArtifactData.MoveArtifact(artifact, artifact.CurrentPartition, destination, true, ConcealmentState.Flags.VISIBLE);
                }
            }
        }

        /// <summary>
        /// Puts an item from a save back in its slot as it was; it stays where it lies.
        /// </summary>
        public void RestoreSlot(Slots slot, ArtifactWorldData artifact)
        {
            _slots[slot].Add(artifact);
        }

        /// <summary>
        /// Primary takes items with COMBAT or SNIPING; secondary takes PROTECTION. CARGO has no
        /// entry, so FilterItemsForSlot with CARGO throws KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<InventoryData.Slots, HashSet<ArtifactWorldData.FinalBonuses>> SlotsToBonus = new Dictionary<InventoryData.Slots, HashSet<ArtifactWorldData.FinalBonuses>>
        {
            {InventoryData.Slots.PRIMARY, new HashSet<ArtifactWorldData.FinalBonuses>{ArtifactWorldData.FinalBonuses.COMBAT, ArtifactWorldData.FinalBonuses.SNIPING}},
            {InventoryData.Slots.SECONDARY, new HashSet<ArtifactWorldData.FinalBonuses>{ArtifactWorldData.FinalBonuses.PROTECTION}}
        };

        public static HashSet<ArtifactWorldData> FilterItemsForSlot(InventoryData.Slots slot, IEnumerable<ArtifactWorldData> candidates)
        {
            var bonuses = SlotsToBonus[slot];
            // A candidate passes if it has any one of the slot's bonuses.
            return candidates.Where(c => bonuses.Any(c.HasFinalBonus)).ToHashSet();
        }

        public static bool IsItemValidForSlot(ArtifactWorldData artifact, InventoryData.Slots slot)
        {
            if (artifact == null) throw new ArgumentNullException("Artifact is null.");
            // CARGO is rejected here, before the table lookup below, which has no CARGO entry.
            if (slot == InventoryData.Slots.CARGO) throw new ArgumentException("Slot must be primary or secondary.");
            foreach(var b in SlotsToBonus[slot])
            {
                if (artifact.HasFinalBonus(b)) return true;
            }
            return false;
        }
    }
}
