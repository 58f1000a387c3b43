/*
 * Balance option that decides stumbling from encumbrance, either by a random roll against a move
 * chance for each level or on a fixed cadence of every Minimum-th previous stumble.
 */
using Assets.Scripts.WorldData.Orders.Missions;
using System.Collections.Generic;
using static Assets.Scripts.WorldData.Orders.Missions.Mission;

namespace Assets.Scripts.WorldData.Player.BalanceOptions
{
    public class MoveStumbleLimit : BalanceOption
    {
        public Dictionary<EncumbranceLevels, int> Minimum = new Dictionary<EncumbranceLevels, int>();
        public Dictionary<EncumbranceLevels, float> MoveChance = new Dictionary<EncumbranceLevels, float>();

        public MoveStumbleLimit() : base("Adjust stumble minimum and move chance when encumbrance", null)
        {
            Minimum.Add(EncumbranceLevels.NONE, 1);
            Minimum.Add(EncumbranceLevels.MINOR, 2);
            Minimum.Add(EncumbranceLevels.MAJOR, 3);
            Minimum.Add(EncumbranceLevels.IMMOVABLE, 4);

            MoveChance.Add(EncumbranceLevels.NONE, 1f);
            MoveChance.Add(EncumbranceLevels.MINOR, .667f);
            MoveChance.Add(EncumbranceLevels.MAJOR, .333f);
            MoveChance.Add(EncumbranceLevels.IMMOVABLE, .167f);
        }
        public bool CanStumble(int previousStumbles, EncumbranceLevels encLevel)
        {
            // Returns true whenever Rng.Value is below the level's chance; the NONE level's 1f
            // passes for any roll under 1.
            if (MoveChance[encLevel] > Dalrolin.Core.Rng.Value)
            {
                return true;
            }
            // For example, MAJOR has 3, so counts 3 and 6 give true and 4 gives false; zero is
            // excluded because 0 % n is 0. Minimum entries must be non-zero.
            return previousStumbles > 0 && ((previousStumbles % Minimum[encLevel]) == 0);
        }
    }
}
