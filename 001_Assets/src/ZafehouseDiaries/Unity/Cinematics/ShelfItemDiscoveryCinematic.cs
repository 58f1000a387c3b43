/*
 * Points the shelf item's user interface at the item when the cinematic runs, then waits one frame
 * at a time until that interface stops animating before it ends.
 */
using System.Collections;

using ZafehouseDiaries.Unity.Entities;

using static ZafehouseDiaries.Unity.Directors.CinematicDirector;

namespace ZafehouseDiaries.Unity.Cinematics
{
    public class ShelfItemDiscoveryCinematic : CinematicBase
    {
        bool doDebug = false;

        protected override void OnInitialisation()
        {
            base.OnInitialisation();
        }

        public override void ConfigureForDebug()
        {
            doDebug = true;
        }

        public override IEnumerator RunCinematic()
        {
            ShelfItemCinematic source = CinematicSource as ShelfItemCinematic;
            
            ShelfItemGameEntity shelfItem = source.ShelfItem;
            
            shelfItem.UserInterface.LookAtShelfItem();
            
            // Yielding null waits one frame per check, so the coroutine ends only after the look
            // animation stops.
            while (shelfItem.UserInterface.IsAnimating)
            {
                yield return null;
            }

            doDebug = false;

            yield return null;
        }

        /// <summary>
        /// Only resets the debug flag and returns false, and it does not stop an animation that has
        /// already started.
        /// </summary>
        public override bool CancelCinematic()
        {
            doDebug = false;
            
            return false;
        }
    
    }
}
