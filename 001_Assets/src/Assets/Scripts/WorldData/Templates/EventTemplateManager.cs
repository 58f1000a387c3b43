/*
 * Keeps scenario event templates in its own id and label dictionaries rather than the base
 * registry: RegisterTemplate does not call the base, and GetTemplateByID is overridden to read the
 * local id dictionary. Condition templates are stored by flag and, per concrete runtime type, by
 * id. Ids, labels and flags must be unique, since duplicates throw from Dictionary.Add, and every
 * lookup throws KeyNotFoundException for an unknown key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates;
using Assets.Scripts.WorldData.Templates.Places.ScenarioEventTemplates.ConditionTemplates;

namespace Assets.Scripts.WorldData.Templates {
    public class EventTemplateManager : TemplateManager {

        private readonly Dictionary<int, BaseEventTemplate> _scenarioEventsLookupById = new Dictionary<int, BaseEventTemplate>();
        private readonly Dictionary<BaseEventTemplate.Labels, BaseEventTemplate> _scenarioEventsLookupByLabel = new Dictionary<BaseEventTemplate.Labels, BaseEventTemplate>();
        private readonly Dictionary<Type, Dictionary<int, ConditionTemplate>> _conditionsById = new Dictionary<Type, Dictionary<int, ConditionTemplate>>();
        private readonly Dictionary<ConditionTemplate.Flags, ConditionTemplate> _conditionsByFlag = new Dictionary<ConditionTemplate.Flags, ConditionTemplate>();

        public EventTemplateManager( string mainDataTable ) : base( mainDataTable ) { }

        public override void RegisterTemplate( DataTemplate template ) {
            var baseEvTemplate = template as BaseEventTemplate;
            // Anything other than a BaseEventTemplate is rejected with an exception instead of
            // being stored.
            if ( baseEvTemplate != null ) {
                _scenarioEventsLookupById.Add( baseEvTemplate.Id, baseEvTemplate );
                _scenarioEventsLookupByLabel.Add( baseEvTemplate.Label, baseEvTemplate );
            }
            else {
                throw new Exception( "Register ScenarioEvents here only" );
            }
        }
        public IEnumerable<BaseEventTemplate> GetAllEventTemplates() {
            return _scenarioEventsLookupById.Values;
        }

        public HashSet<T> GetEventTemplates<T>() where T : BaseEventTemplate {
            // Matches the exact runtime type, so subclasses of T are left out: asking for a base
            // type whose instances are all subclasses gives an empty set.
            return GeneralUtilities.ToHashSet( _scenarioEventsLookupById.Values.Where( t => t.GetType() == typeof ( T ) ).Cast<T>() );
        }

        public T GetEventTemplate<T>( BaseEventTemplate.Labels flag ) where T : BaseEventTemplate {
            // Returns null when the label exists but the template is not a T; the generic
            // GetCondition casts instead and throws InvalidCastException.
            return _scenarioEventsLookupByLabel[flag] as T;
        }

        public BaseEventTemplate GetEventTemplate( BaseEventTemplate.Labels flag ) {
            return _scenarioEventsLookupByLabel[flag];
        }

        public BaseEventTemplate GetEventTemplate( int id ) {
            // Goes through the override below, so it reads the local id dictionary.
            return (BaseEventTemplate) GetTemplateByID(id);
        }

        public override DataTemplate GetTemplateByID(int id) {
            return _scenarioEventsLookupById[id];
        }

        public void RegisterCondition( ConditionTemplate cond ) {
            // The runtime type is the key, so GetCondition(Type, id) needs the concrete class; the
            // same id may recur across classes, but a flag must be unique across all conditions.
            var t = cond.GetType();
            if ( !_conditionsById.ContainsKey( t ) ) {
                _conditionsById.Add( t, new Dictionary<int, ConditionTemplate>() );
            }

            _conditionsById[t].Add( cond.Id, cond );
            _conditionsByFlag.Add( cond.Flag, cond );
        }

        public ConditionTemplate GetCondition( ConditionTemplate.Flags flag ) {
            return _conditionsByFlag[flag];
        }

        public T GetCondition<T>( ConditionTemplate.Flags flag ) where T : ConditionTemplate {
            return (T) GetCondition( flag );
        }

        public ConditionTemplate GetCondition( Type condType, int id ) {
            return _conditionsById[condType][id];
        }

        public Dictionary<BaseEventTemplate.Labels, string> GetBaseEventPhotoFilenames() {
            // Only events with a non-empty photo filename are included, keyed by their label.
            return GeneralUtilities.ToDictionary( _scenarioEventsLookupById.Values.Where( ev => !string.IsNullOrEmpty( ev.PhotoFilename ) ).Select( ev => new { ev.Label, ev.PhotoFilename } ), x => x.Label, x => x.PhotoFilename );
        }
    }
}
