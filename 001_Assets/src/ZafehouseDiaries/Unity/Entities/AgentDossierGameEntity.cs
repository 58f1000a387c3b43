using Assets.Scripts.WorldData.Agents;
using Dalrolin.Unity.Entities;

namespace ZafehouseDiaries.Unity.Entities
{
    /// <summary>
    /// Holds the survivor whose dossier is open (null while it is closed) and opts out of pooling.
    /// </summary>
    public class AgentDossierGameEntity : GameEntity<AgentWorldData, AgentDossierWorldControl>, IGameEntityNoPool { }
}
