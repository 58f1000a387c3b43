namespace Assets.Scripts.WorldData.Player.BalanceOptions
{
    /// <summary>
    /// Balance option for how strong barricades are and how fast they wear down.
    /// </summary>
    public class BarricadeVariables : BalanceOption
    {
        public BarricadeVariables() : base("Adjust barricade strength and decay", null)
        {
        }
    }
}
