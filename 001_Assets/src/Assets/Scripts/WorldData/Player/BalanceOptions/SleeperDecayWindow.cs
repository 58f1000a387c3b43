namespace Assets.Scripts.WorldData.Player.BalanceOptions
{
    /// <summary>
    /// Balance option for how long sleeping zombies stay dormant before they wake and wander.
    /// </summary>
    public class SleeperDecayWindow : BalanceOption
    {
        public SleeperDecayWindow() : base("Adjust how long sleepers stay dormant", null)
        {
        }
    }
}
