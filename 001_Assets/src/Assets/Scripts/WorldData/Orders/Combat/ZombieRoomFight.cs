/*
 * Sets up a room fight against the scenario's zombie antagonist template.
 */
using Assets.Scripts.WorldData.Orders.Combat.Antagonists;
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Orders.Combat
{
    /// <summary>
    /// A room fight against zombies.
    /// </summary>
    public class ZombieRoomFight : RoomFight
    {
        /// <summary>
        /// The room's parent must be a Location; otherwise the cast throws.
        /// </summary>
        public ZombieRoomFight(Partition room)
            : base(room, ((Location)room.Hierarchy.Parent).Town.Scenario.Data.MiscTemplates.GetAntagonist(Antagonist.Flags.ZOMBIE))
        {
        }
    }
}
