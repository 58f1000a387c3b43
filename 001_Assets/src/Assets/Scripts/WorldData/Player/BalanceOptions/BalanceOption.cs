/*
 * Base for named balance settings; the description falls back to the name when none is given.
 */
namespace Assets.Scripts.WorldData.Player.BalanceOptions
{
    public abstract class BalanceOption
    {
        public string Name { get; private set; }
        public string Desc { get; private set; }

        protected BalanceOption(string name, string description = null)
        {
            Name = name;
            Desc = description ?? name;
        }
    }
}
