namespace Assets.Scripts.WorldData.Player.BalanceOptions
{
    /// <summary>
    /// The hourly course of a survivor's needs: how fast rest, satiation and hygiene fall at the
    /// default status impact, when a survivor eats or washes, and how often one holding the
    /// painkiller-stealing modifier takes a painkiller.
    /// </summary>
    public class SurvivorStatusRates : BalanceOption
    {
        /// <summary>
        /// Fall of each need an hour; needs run from 0 to 1, so rest from full to exhausted
        /// (below 0.25) takes about 19 hours.
        /// </summary>
        public float RestPerHour = 0.04f;
        public float SatiationPerHour = 0.04f;
        public float HygienePerHour = 0.03f;

        /// <summary>
        /// Below this satiation a survivor eats a food item at the building.
        /// </summary>
        public float HungerThreshold = 0.5f;

        /// <summary>
        /// Below this hygiene a survivor washes, where the building has a bathroom.
        /// </summary>
        public float DirtThreshold = 0.5f;

        /// <summary>
        /// Chance an hour that an addicted survivor takes a painkiller from the building.
        /// </summary>
        public float PainkillerChancePerHour = 0.1f;

        public SurvivorStatusRates() : base("Adjust how fast survivors tire, hunger and get dirty", null)
        {
        }
    }
}
