/*
 * Abstract order base that reports it cannot run and does nothing when executed, unless a subclass
 * overrides either method.
 */
using Assets.Scripts.WorldData.Places;

namespace Assets.Scripts.WorldData.Orders {
    public abstract class Reaction : Order {
        protected Reaction(OrderTemplate template, Location location) : base(template, location) {
        }

        public override bool CanRun() {
            return false;
        }

        public override void Execute() {
        }
    }
}
