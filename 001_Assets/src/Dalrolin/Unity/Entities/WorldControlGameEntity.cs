/*
 * Declares a UI-backed entity for WorldControl that also carries the IGameEntityNoPool marker.
 */
using Dalrolin.Collections.Generic;

namespace Dalrolin.Unity.Entities
{
    public class WorldControlGameEntity : GameEntityWithUI<Unity.UserInterface.WorldControl>, IGameEntityNoPool
    {
    }
}
