/*
 * Wraps an entrance from the world data as a game entity and sorts it into one of four portal
 * kinds. The PortalType getter works the kind out from the runtime type of EntranceWorldData on
 * first read and keeps it in portalType. Recycling clears both fields, so a reused entity works
 * its kind out again from its next entrance.
 */
using Assets.Scripts.WorldData.Places;
using UnityEngine;

namespace ZafehouseDiaries.Unity.Entities
{
    public class PortalGameEntity : Dalrolin.Unity.Entities.GameEntity<Location, PortalWorldControl> {
        public Entrance EntranceWorldData { get; set; }
        protected override void OnGameEntityRecycle() {
            EntranceWorldData = null;
            portalType = null;
        }

        public enum PortalTypes
        {
            Undefined,
            Window,
            DoorInterior,
            DoorExterior
        }

        /// <summary>
        /// Null means the kind is not yet worked out; once set, it stays until OnGameEntityRecycle,
        /// even if EntranceWorldData is replaced in between.
        /// </summary>
        private PortalTypes? portalType;
        public PortalTypes PortalType {
            get {
                if (portalType == null) {
                    if (EntranceWorldData == null)
                        portalType = PortalTypes.Undefined;
                    else {
                        // Window maps to Window, ExternalEntrance to DoorExterior,
                        // InternalEntrance to DoorInterior, and any other entrance type to
                        // Undefined.
                        System.TypeStatements.Switch(EntranceWorldData)
                            .Case<Window>(() => { portalType = PortalTypes.Window; })
                            .Case<ExternalEntrance>(() => { portalType = PortalTypes.DoorExterior; })
                            .Case<InternalEntrance>(() => { portalType = PortalTypes.DoorInterior; })
                            .Default(() => { portalType = PortalTypes.Undefined; });
                    }
                }
                // Every branch above assigns portalType, so Value always has a result here.
                return portalType.Value;
            }
        }
        public void OutputDebugString() {
            // Needs EntranceWorldData to be set.
            Dalrolin.Unity.Debugging.Log(EntranceWorldData.ToString());
        }
    }

}
