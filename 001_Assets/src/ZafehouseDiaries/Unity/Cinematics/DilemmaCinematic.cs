/*
 * Shows the choice interface for the cinematic's event, polls every 0.1 s until the dilemma
 * manager stops resolving it, then hides it.
 */
using System.Collections;
using static ZafehouseDiaries.Unity.Directors.CinematicDirector;
using ZafehouseDiaries.Unity.Entities;
using Assets.Scripts.WorldData.Places.Data.TownEvents.Events.Interactive;
using UnityEngine;

namespace ZafehouseDiaries.Unity.Cinematics {
    public class DilemmaCinematic : CinematicBase {
        private bool doDebug;

        protected override void OnInitialisation ( ) {
            base.OnInitialisation ( );
        }

        public override void ConfigureForDebug ( ) {
            doDebug = true;
        }

        public override IEnumerator RunCinematic ( ) {
            // Requires an EventCinematic source. An event that is not a ChoiceEvent is passed on
            // as null.
            DilemmaManager.ShowDilemmaInterface ( ( this.CinematicSource as ZafehouseDiaries.Unity.Directors.CinematicDirector.EventCinematic ).Event as ChoiceEvent );
            // One wait object is reused for every poll.
            var wfs = new WaitForSeconds ( 0.1f );
            while (DilemmaManager.IsDilemmaResolving) {
                yield return wfs;
            }
            DilemmaManager.HideDilemmaInterface ( );
            doDebug = false;
            yield return null;
        }

        /// <summary>
        /// Only clears the debug flag and returns false; the dilemma interface is left showing.
        /// </summary>
        public override bool CancelCinematic ( ) {
            doDebug = false;
            return false;
        }
    }
}
