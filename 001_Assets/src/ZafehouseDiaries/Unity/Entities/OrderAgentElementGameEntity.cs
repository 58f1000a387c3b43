/*
 * Entity type pairing agent world data with the OrderAgentElementWorldControl row.
 */
using Assets.Scripts.WorldData.Agents;
using Dalrolin.Unity.Entities;

namespace ZafehouseDiaries.Unity.Entities
{
    public class OrderAgentElementGameEntity : GameEntity<AgentWorldData, OrderAgentElementWorldControl>, IGameEntityNoPool { }
}
