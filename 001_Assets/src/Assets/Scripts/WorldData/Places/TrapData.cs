using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Broadcast;
using Assets.Scripts.WorldData.Orders;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Dalrolin.Unity.Entities;

namespace Assets.Scripts.WorldData.Places
{
    /// <summary>
    /// Traps of a field or road: the field trap set there, and how ready the survivors ambushing it
    /// from the neighbouring buildings are. Each trap update the trap tries to catch the walkers on
    /// its ground.
    /// </summary>
    public class TrapData : IWorldListener
    {
        /// <summary>
        /// This many ambushing survivors make an ambush fully prepared.
        /// </summary>
        private const float FullAmbushParty = 4f;

        public readonly Location Location;

        public FieldTrap FieldTrap { get; set; }

        public bool HasTrapHere
        {
            get { return FieldTrap != null && FieldTrap.Uses > 0; }
        }

        /// <summary>
        /// From 0 (nobody lies in wait here) to 1 (a full ambush party is ready).
        /// </summary>
        public float AmbushPreparedness
        {
            get
            {
                var ambushers = Location.Borders.BorderLocations.Values
                    .SelectMany(b => b.Orders.AllOrders.OfType<Ambush>())
                    .Where(a => a.FieldToAmbush == Location)
                    .Sum(a => a.Assigned.Living().Count());
                return System.Math.Min(1f, ambushers / FullAmbushParty);
            }
        }

        public TrapData(Location location)
        {
            Location = location;
            DataManager.Instance.PhaseManager.Listeners.Subscribe(this, Trigger, x => x.Flag == Phase.Phases.TRAP_UPDATE);
        }

        /// <summary>
        /// The trap tries each walker here once, while it lasts (one set for even hours only rests
        /// in odd ones); the caught die. A spent trap is gone. The building that set the trap hears
        /// of it.
        /// </summary>
        private void Trigger(Phase phase)
        {
            if (!HasTrapHere)
                return;
            var trap = FieldTrap;
            if (trap.EvenHourOnly && TimeManager.GameWorldTime.Hour % 2 != 0)
                return;
            var zombies = Location.Town.Zombies;
            int walkers = zombies.GetWalkersHere(Location);
            if (walkers <= 0)
                return;

            int caught = 0;
            for (int i = 0; i < walkers && trap.Uses > 0; i++)
            {
                if (trap.TryTrigger())
                    caught++;
            }
            zombies.AdjustWalkerCount(Location, -caught);

            var text = "The " + trap.Name.ToLower() + " in the " + Location.Name.ToLower() + " went off. "
                       + (caught > 0 ? "It caught " + caught + " zombie" + (caught > 1 ? "s" : "") + ". " : "The zombies got through unharmed. ");
            if (trap.Uses <= 0)
            {
                text += "The trap was destroyed. ";
                FieldTrap = null;
            }
            var entry = new TrapFiredEntry(Location, trap.CreatedByLocation, text);
            entry.AttachCinematicData(new CinematicData { CustomEffects = { caught > 0 ? CinematicData.CustomEffectTypes.TRAP_FIRING_HIT : CinematicData.CustomEffectTypes.TRAP_FIRING_MISS } });
            DomainGameEntity.CurrentModel.Diary.RegisterEntry(entry);
        }
    }
}
