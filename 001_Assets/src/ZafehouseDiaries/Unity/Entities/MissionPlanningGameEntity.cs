using Dalrolin.Unity.Entities;

namespace ZafehouseDiaries.Unity.Entities
{
    /// <summary>
    /// The mission planner's entity; the planner works on the selected mission, so it holds no
    /// world data of its own, and it opts out of pooling.
    /// </summary>
    public class MissionPlanningGameEntity : GameEntityWithUI<MissionPlanningWorldControl>, IGameEntityNoPool { }
}
