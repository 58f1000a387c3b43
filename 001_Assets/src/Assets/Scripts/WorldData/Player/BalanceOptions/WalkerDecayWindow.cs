namespace Assets.Scripts.WorldData.Player.BalanceOptions
{
    /// <summary>
    /// Balance option for how long walkers linger around a location before drifting away.
    /// </summary>
    public class WalkerDecayWindow : BalanceOption
    {
        public WalkerDecayWindow() : base("Adjust how long walkers linger", null)
        {
        }
    }
}
