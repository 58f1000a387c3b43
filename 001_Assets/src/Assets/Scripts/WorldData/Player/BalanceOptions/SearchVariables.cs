namespace Assets.Scripts.WorldData.Player.BalanceOptions
{
    /// <summary>
    /// Balance option for how much searching a location turns up.
    /// </summary>
    public class SearchVariables : BalanceOption
    {
        public SearchVariables() : base("Adjust search yields", null)
        {
        }
    }
}
