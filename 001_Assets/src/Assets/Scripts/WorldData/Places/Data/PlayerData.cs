/*
 * Keeps the set of player controllers for a sector and which one is active; at most one controller
 * may become active.
 */
using System.Collections.Generic;
using Assets.Scripts.WorldData.Player;

namespace Assets.Scripts.WorldData.Places.Data
{
    public class PlayerData
    {
        public PlayerController ActivePlayer;
        public HashSet<PlayerController> AllPlayers = new HashSet<PlayerController>();

        private readonly Sector _sector;

        public PlayerData(Sector sector)
        {
            _sector = sector;
        }

        public void RegisterPlayerController(PlayerController controller, bool isActive)
        {
            // Added before the active check, so a controller that then fails the check stays in
            // AllPlayers; the HashSet ignores repeat additions.
            AllPlayers.Add(controller);

            if (!isActive) return;
            if (_sector.Players.ActivePlayer != null) throw new System.Exception("Can't add active player controller to domain; active player controller already exists");
            _sector.Players.ActivePlayer = controller;
        }
    }
}
