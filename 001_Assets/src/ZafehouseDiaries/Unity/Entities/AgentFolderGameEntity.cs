/*
 * Reports whether a mission bound for the map's selected location is waiting at a location where
 * one of the player's survivors stands; it gives false when no domain is loaded or nothing is
 * selected.
 */
namespace ZafehouseDiaries.Unity.Entities
{
    using Dalrolin.Unity.Entities;

    public class AgentFolderGameEntity : GameEntityWithUI<AgentFolderWorldControl>, IGameEntityNoPool
    {
        public bool IsMissionAtSelectedLocation
        {
            get
            {
                if (DomainGameEntity.IsDomainLoaded == false)
                {
                    return false;
                }

                if (MapWorldControl.SelectedLocation == null)
                {
                    return false;
                }

                var targetLocation = MapWorldControl.SelectedLocation.Entity.WorldData;

                // Each survivor's current location is scanned in turn, so a location shared by
                // several survivors is checked more than once; the first match returns true.
                foreach (var agent in DomainGameEntity.CurrentModel.Player.Survivors)
                {
                    foreach (var mission in agent.Place.CurrentLocation.MissionController.MissionsHere)
                    {
                        if (mission.Destination == targetLocation)
                        {
                            return true;
                        }
                    }
                }


                return false;
            }
        }
    }
}
