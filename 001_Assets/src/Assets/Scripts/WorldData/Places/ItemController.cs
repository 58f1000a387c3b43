using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Broadcast;
using Assets.Scripts.WorldData.Phases;
using Assets.Scripts.WorldData.Templates.Artifacts;

namespace Assets.Scripts.WorldData.Places
{
    /// <summary>
    /// Drives an item of a location that survivors switch on and off by hand (its MANUAL_SETTING
    /// property). A switch asked for by the player is queued and made at the start of the next
    /// orders phase, when the diary hears of it.
    /// </summary>
    public abstract class ItemController : IWorldListener
    {
        public enum ActiveStates
        {
            OFF,
            ON
        }

        public readonly Location Location;
        private readonly ComponentTemplate.Flags _property;

        public ArtifactWorldData.OperationalModes? QueuedStateChange { get; private set; }

        /// <summary>
        /// The first item of this kind lying at the location, or null.
        /// </summary>
        public ArtifactWorldData RelatedArtifact
        {
            get { return Location.Artifacts.ArtifactsHere.FirstOrDefault(a => a.HasProperty(_property)); }
        }

        /// <summary>
        /// The setting the item will have: the queued one, else its own.
        /// </summary>
        public ArtifactWorldData.OperationalModes ManualSetting
        {
            get
            {
                if (QueuedStateChange != null) return QueuedStateChange.Value;
                var artifact = RelatedArtifact;
                return artifact == null ? ArtifactWorldData.OperationalModes.NONE : artifact.CurrentModeSetting;
            }
        }

        protected ItemController(Location location, ComponentTemplate.Flags property)
        {
            Location = location;
            _property = property;
            DataManager.Instance.PhaseManager.Listeners.Subscribe(this, ApplyQueuedStateChange, x => x.Flag == Phase.Phases.PREPARE_ORDER);
        }

        /// <summary>
        /// Queues the opposite of the current setting; toggling back before it is made cancels it.
        /// </summary>
        public void Toggle()
        {
            var artifact = RelatedArtifact;
            if (artifact == null) return;

            var next = ManualSetting == ArtifactWorldData.OperationalModes.MANUAL_ON
                ? ArtifactWorldData.OperationalModes.MANUAL_OFF
                : ArtifactWorldData.OperationalModes.MANUAL_ON;
            QueuedStateChange = next == artifact.CurrentModeSetting ? (ArtifactWorldData.OperationalModes?)null : next;
        }

        /// <summary>
        /// Writes the diary entry for a queued switch; called just before it is made.
        /// </summary>
        public abstract void DiaryEntryOnSettingChange();

        /// <summary>
        /// Off without the item, without power or when switched off by hand.
        /// </summary>
        public virtual ActiveStates GetActiveState(out string explanation)
        {
            if (RelatedArtifact == null)
            {
                explanation = "Item not at this location";
                return ActiveStates.OFF;
            }
            if (!Location.Power.IsPowered)
            {
                explanation = "No power at this location";
                return ActiveStates.OFF;
            }
            if (RelatedArtifact.CurrentModeSetting == ArtifactWorldData.OperationalModes.MANUAL_OFF)
            {
                explanation = "Switched off";
                return ActiveStates.OFF;
            }
            explanation = "Switched on";
            return ActiveStates.ON;
        }

        private void ApplyQueuedStateChange(Phase phase)
        {
            var artifact = RelatedArtifact;
            if (QueuedStateChange == null || artifact == null)
            {
                QueuedStateChange = null;
                return;
            }

            DiaryEntryOnSettingChange();
            artifact.SetPropertyValue(ComponentTemplate.Flags.MANUAL_SETTING, QueuedStateChange == ArtifactWorldData.OperationalModes.MANUAL_ON ? 1 : 0);
            QueuedStateChange = null;
        }
    }
}
