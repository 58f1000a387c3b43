/*
 * Decides when a sector's game ends and tells subscribers how. On each TRY_END_GAME phase from the
 * phase manager, Trigger asks the assigned scenario template's win and lose conditions and picks
 * an ending. It then stamps the sector's end time, generates an epilogue and broadcasts the ending
 * to everything registered in Listeners. AssignScenarioTemplate must be called before that phase
 * arrives, because Trigger reads the template with no guard.
 */
using System;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Broadcast;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates;
using Assets.Scripts.WorldData.Templates.Places.EndingEvents;
using Assets.Scripts.WorldData.Templates.Scenarios;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Places.Data
{
    public class ScenarioData : IWorldListener, IWorldBroadcaster<EndingEventTemplate>
    {
        private readonly Sector _sector;
        public ModuleTemplates Data { get { return Singleton<DataManager>.Instance.DataTemplates; } }
        public BroadcastRegister.ListenerData<EndingEventTemplate> Listeners { get; private set; }
        private ScenarioTemplate _template { get; set; }
        /// <summary>
        /// Nothing here clears this field, so once a condition has been met, each later
        /// TRY_END_GAME phase passes the null check again and regenerates the epilogue and
        /// broadcast.
        /// </summary>
        private EndingEventTemplate _ending;
        public EpilogueData Epilogue;

        public ScenarioData(Sector sector)
        {
            _sector = sector;
            // The filter means Trigger runs only for phases whose flag is TRY_END_GAME.
            Singleton<DataManager>.Instance.PhaseManager.Listeners.Subscribe(this, Trigger, x => x.Flag == Phases.Phase.Phases.TRY_END_GAME);
            Listeners = new BroadcastRegister.ListenerData<EndingEventTemplate>(this);
        }

        public void Trigger(Phases.Phase phase)
        {
            var win = _template.WinCondition != null && _template.WinCondition.CanEndGame(_sector, true);
            var lose =  _template.LoseCondition.CanEndGame(_sector, true);

            // Win outranks lose. If both conditions hold, win is true, so the lose branch below is
            // skipped and the win ending is kept.
            if (_template.WinCondition != null && win)
            {
                _ending = _template.WinCondition;
            }

            if (!win && lose)
            {
                _ending = _template.LoseCondition;
            }

            Dalrolin.Unity.Debugging.Log(_template.SoftCheck(_sector));

            if (_ending == null)
            {
                return;
            }

            _sector.Time.EndTime = TimeManager.GameWorldTime;
            Dalrolin.Unity.Debugging.Log("Ending game at " + _sector.Time.EndTime);

            // The diary's last word on a lost game, written when the game is first lost.
            var lost = Epilogue == null && _ending.EndingType == EndingEventTemplate.EndingTypes.LOSE;

            // The lost flag has to be computed above, before this line replaces Epilogue;
            // otherwise Epilogue would never be null at that check and no diary entry would be
            // written.
            Epilogue = _template.GenerateEpilogue(this._sector, _ending.EndingType);
            Epilogue.DumpEpilogue();            

            if (lost)
            {
                _sector.Players.ActivePlayer.Diary.RegisterEntry(new LoseEntry(Epilogue.Cinematic.FocalLocation, Epilogue.Text.ToString()));
            }
            
            this.Broadcast();
        }

        public void Dispose()
        {
            BroadcastRegister.DeregisterListener(this);
        }

        /// <summary>
        /// Sends whatever _ending currently holds; Trigger calls this only after checking that
        /// _ending is set.
        /// </summary>
        public void Broadcast()
        {
            Dalrolin.Unity.Debugging.Log("<color=red>[GAME OVER] " + _ending.EndingType + "</color>");
            Listeners.Send(_ending);
        }

        public void ClearListeners()
        {
            Listeners.Clear();
        }

        public void UnsubscribeListener(IWorldListener listener)
        {
            Listeners.Unsubscribe(listener);
        }

        public void AssignScenarioTemplate(ScenarioTemplate template)
        {
            _template = template;
        }

        /// <summary>
        /// Returns null when the assigned template is not a T.
        /// </summary>
        public T GetTemplate<T>() where T : ScenarioTemplate
        {
            return _template as T;
        }

        public ScenarioTemplate GetTemplate()
        {
            return _template;
        }

        public void CheckValidity()
        {
            _template.CheckValidity();
        }

        public string GetReport()
        {
            return _template.GetReport();
        }

        public void ForceWin()
        {
            GetTemplate().DebugForce();
        }
    }
}
