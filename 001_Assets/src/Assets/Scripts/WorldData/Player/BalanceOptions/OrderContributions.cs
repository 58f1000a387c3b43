namespace Assets.Scripts.WorldData.Player.BalanceOptions
{
    /// <summary>
    /// Balance option for the share each extra survivor adds to an order's result.
    /// </summary>
    public class OrderContributions : BalanceOption
    {
        public OrderContributions() : base("Adjust how much each assigned survivor adds to an order", null)
        {
        }
    }
}
