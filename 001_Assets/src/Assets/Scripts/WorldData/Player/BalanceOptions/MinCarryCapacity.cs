namespace Assets.Scripts.WorldData.Player.BalanceOptions
{
    /// <summary>
    /// Balance option for the least weight a survivor can carry, however weak.
    /// </summary>
    public class MinCarryCapacity : BalanceOption
    {
        public MinCarryCapacity() : base("Adjust minimum carry capacity", null)
        {
        }
    }
}
