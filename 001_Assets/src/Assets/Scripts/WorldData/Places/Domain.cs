using System.Linq;
using Assets.Scripts.WorldData.GlobalFlags;
using Dalrolin;
using Dalrolin.Collections.Generic;
using Dalrolin.Linq;
using UnityEngine;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player;
using Assets.Scripts.WorldData.Player.Diary;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Places;

namespace Assets.Scripts.WorldData.Places {
    /// <summary>
    ///     Represents data that globally represents a single game entity.
    ///     Contains the core game data and references to global data objects such as
    ///     the sectors, the active player and the global flags.
    /// </summary>
    public class Domain : PlaceData {
        /// <summary>
        /// Returns the first sector whose players include an active player; every child is cast to
        /// Sector.
        /// </summary>
        public Sector ActiveSector {
            get { return Hierarchy.Children.FirstOrDefault(s => (s as Sector).Players.ActivePlayer != null, true) as Sector; }
        }

        /// <summary>
        /// These accessors chain through ActiveSector and Player, so they fail when no sector has
        /// an active player.
        /// </summary>
        public ModuleTemplates DataTemplates {
            get { return ActiveSector.Scenario.Data; }
        }

        public PlayerController Player {
            get { return ActiveSector.Players.ActivePlayer; }
        }

        public DiaryData Diary {
            get { return Player.Diary; }
        }

        public GlobalData GlobalFlags { get; private set; }

        public ReadOnlyHashSet<AgentWorldData> Survivors {
            get { return Player.Survivors; }
        }

        /// <summary>
        ///     Whether this domain was instantiated from a save game.
        /// </summary>
        public bool IsDomainFromSave { get; set; }

        /// <summary>
        /// Global flags are created once here and cannot be replaced from outside.
        /// </summary>
        public Domain(DomainTemplate template, PlaceData parent = null) : base(template, parent) {
            GlobalFlags = new GlobalData(this);
        }
    }
}
