/*
 * Game entity pairing agent world data with a photo world control, exposing the inspector's
 * survivor photo flag read-only.
 */
using Dalrolin.Unity.Entities;
using UnityEngine;
using Assets.Scripts.WorldData.Agents;

namespace ZafehouseDiaries.Unity.Entities
{
    public class PhotoGameEntity : GameEntity<AgentWorldData, PhotoWorldControl>, IGameEntityNoPool
    {
        [SerializeField]
        bool isSurvivorPhoto;

        public bool IsSurvivorPhoto
        {
            get
            {
                return isSurvivorPhoto;
            }
        }
    }
}
