namespace Assets.Scripts.WorldData.Player.BalanceOptions
{
    /// <summary>
    /// How walkers behave on the town map: how many there can be, how many come in at the edges
    /// each time, how readily they move and how loud a noise must be to draw them.
    /// </summary>
    public class ZombiePreferences : BalanceOption
    {
        /// <summary>
        /// Most walkers the town's fields and roads hold at once.
        /// </summary>
        public int WalkerMax = 60;

        /// <summary>
        /// Walkers coming in at the edge cells each time new ones arrive.
        /// </summary>
        public MinMaxInt EdgeAdditions = new MinMaxInt(1, 4);

        /// <summary>
        /// New walkers prefer the emptier edge cells.
        /// </summary>
        public bool BiasLowDensity = true;

        /// <summary>
        /// Chance for a batch of walkers to move in a movement step, before difficulty.
        /// </summary>
        public float BaseMoveChance = 0.5f;

        /// <summary>
        /// A noise is followed when a roll up to its loudness meets a roll up to this threshold
        /// (noise runs from 0 to 1), so 1 makes walkers follow a full noise half of the time.
        /// </summary>
        public float NoiseThreshold = 1f;

        public ZombiePreferences() : base("Adjust how zombies gather and move on the town map", null)
        {
        }
    }
}
