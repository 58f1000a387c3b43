namespace Assets.Scripts.WorldData.Player.BalanceOptions
{
    /// <summary>
    /// Balance option for the protection that worn gear gives against injuries.
    /// </summary>
    public class ProtectionGearBonus : BalanceOption
    {
        public ProtectionGearBonus() : base("Adjust protection gear bonus", null)
        {
        }
    }
}
