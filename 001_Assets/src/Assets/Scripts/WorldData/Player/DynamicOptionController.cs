/*
 * Holds the player's dynamic options in a set, seeded with one automatic ammunition option, and
 * returns them by exact type.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Player.DynamicOptions;

namespace Assets.Scripts.WorldData.Player
{
    public class DynamicOptionController
    {
        private readonly PlayerController _player;
        private readonly HashSet<DynamicOption> _options = new HashSet<DynamicOption>();

        public DynamicOptionController(PlayerController player)
        {
            _player = player;
            RegisterOption(new AutoAmmunitionTake());
        }
        
        public void RegisterOption(DynamicOption option)
        {
            _options.Add(option);
        }

        /// <summary>
        /// Fetches a typed dyn option
        /// </summary>
        public T GetOption<T>() where T : DynamicOption
        {
            // First throws InvalidOperationException when no option of exactly type T is
            // registered; subclasses of T do not match.
            return _options.First(o => o.GetType() == typeof (T)) as T;
        }
    }
}
