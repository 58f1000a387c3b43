/*
 * Extends the base modifier store with a link to the player controller, so the player's own
 * modifiers and those of each registered survivor can be gathered into one set.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Modifiers;

namespace Assets.Scripts.WorldData.Player
{
    public class PlayerModifierData : ModifierData
    {
        private readonly PlayerController _controller;

        public PlayerModifierData(PlayerController controller)
        {
            _controller = controller;
        }

        /// <summary>
        /// Starts from the player's own modifiers and adds each survivor's; a modifier found in
        /// several places appears once, since the result is a HashSet.
        /// </summary>
        public HashSet<Modifiers.Modifier> GetAllPlayerAndSurvivorMods()
        {
            var mods = GetMods();
            foreach (var mod in _controller.Survivors.SelectMany(s => s.Status.Modifiers.GetMods()))
            {
                mods.Add(mod);
            }
            return mods;
        }
    }
}
