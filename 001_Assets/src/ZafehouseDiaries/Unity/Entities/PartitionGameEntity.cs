/*
 * Wraps a Partition world-data object with the queries the Unity layer needs: its parent location
 * entity, its neighbour in a direction, whether it is breachable, and how many agents the zombie
 * defense plan starts in it. Most queries reach the parent through WorldData.Hierarchy.Parent cast
 * to Location. The breachability answer is cached until the domain unloads.
 */
using Assets.Scripts.Extensions;
using Assets.Scripts.WorldData;
using static Dalrolin.Data.BoxSpatial;
using Dalrolin.Linq;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;
using System.Linq;
using System.Text;

namespace ZafehouseDiaries.Unity.Entities
{
    using Assets.Scripts.WorldData.Orders;
    using Assets.Scripts.WorldData.Places;

    public class PartitionGameEntity
        : GameEntity<Partition, PartitionWorldControl>
    {
        public LocationGameEntity ParentLocation
        {
            get
            {
                if (DomainGameEntity.IsDomainLoaded == false)
                    return null;

                if (WorldData == null)
                    return null;

                return MapGameEntity.WorldDataToEntity(WorldData.Hierarchy.Parent as Location);
            }
        }

        /// <summary>
        /// Returns the first connected partition whose spatial adjacency to this one equals the
        /// direction; if none matches, partition is null and the result is false.
        /// </summary>
        public bool GetPartitionInDirection(Adjacencies direction, out Partition partition)
        {
            foreach (Partition item in WorldData.Hierarchy.Connections)
                if (WorldData.Spatial.GetAdjacency(item.Spatial) == direction)
                {
                    partition = item;
                    return true;
                }

            partition = null;
            return false;
        }

        /// <summary>
        /// Lazily filled cache for IsBreachable; null means not yet computed.
        /// </summary>
        private bool? isBreachable;

        public bool IsBreachable
        {
            get
            {
                // Returning here leaves the cache empty, so the value is computed once WorldData
                // exists.
                if (WorldData == null)
                    return false;

                // A partition can be breached if --
                //	it can be generally breached AND
                //	it has a window
                if (isBreachable.HasValue == false)
                {
                    var hasMultidayWindow = ((WorldData.Hierarchy.Parent as Location).EntranceInfo.Entrances.Any(x => x is Window
                        && (x.RoomA == WorldData || x.RoomB == WorldData), true));
                    // Both conditions must hold: a breachable partition with no window entrance
                    // touching it yields false.
                    isBreachable = WorldData.CanBeBreached && hasMultidayWindow;
                }

                return isBreachable.Value;
            }
        }

        public int AgentsDefendingInPartition
        {
            get
            {
                if (WorldData == null)
                    return 0;

                var location = WorldData.Hierarchy.Parent as Location;
                var plan = location.Combat.ZombieDefensePlan;

                int retVal = 0;

                // Only agents present at the parent location are checked against the plan's start
                // rooms.
                foreach (var item in location.Agents.AgentsHere)
                    if (plan.GetAgentStartRoom(item) == WorldData)
                        retVal++;

                return retVal;
            }
        }

        protected override void OnDomainUnload()
        {
            base.OnDomainUnload();
            // Clearing the cache makes the next IsBreachable read recompute against the newly
            // loaded domain.
            this.isBreachable = null;
        }

        public void OutputDebugString()
        {
            var data = WorldData;
            var sb = new StringBuilder();
            // Collects the summary in one builder so it is logged as a single entry.
            sb.AppendLine("PARTITION: " + data.Template.Name);
            sb.AppendLine("SPATIAL: " + data.Spatial);
            sb.AppendLine("AREA: " + data.Spatial.Area);
            sb.AppendLine("ARTIFACTS: " + data.Artifacts.ArtifactsHere.GroupsAndCountsAsString(true, false, true));
            sb.AppendLine("ZOMBIES: " + DomainGameEntity.CurrentModel.ActiveSector.Zombies.GetSleepers(data));

            Debugging.Log(sb.ToString());
        }
    }
}
