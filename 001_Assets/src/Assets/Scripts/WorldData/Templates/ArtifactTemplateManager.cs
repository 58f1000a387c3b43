/*
 * Builds and serves the catalogue of artifact templates. Base registration is extended with a
 * per-category index, and custom artifacts are grouped by source filename. It also keeps id and
 * flag lookups for component properties, categories, quality levels and concealment states, plus a
 * flag lookup for artifact sets. Order matters: a category must be registered before any template
 * whose primary category it is. RefreshArtifactPropertyLookup fills the property index only from
 * base templates, and AssignFallbacksToIncompleteData needs the VISIBLE concealment state
 * registered. Quality levels are also copied into the shared DataManager table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Dalrolin.Unity;

namespace Assets.Scripts.WorldData.Templates {
    public class ArtifactTemplateManager : TemplateManager {

        /// <summary>
        /// Starts with an empty set for every value of the Flags enum, so indexing by any defined
        /// flag never throws; sets are filled only by RefreshArtifactPropertyLookup.
        /// </summary>
        private readonly Dictionary<ComponentTemplate.Flags, HashSet<ArtifactTemplate>> _templateLookupByProperty = GeneralUtilities.ToDictionary(
            (ComponentTemplate.Flags[]) Enum.GetValues(typeof (ComponentTemplate.Flags)),
            x => x,
            x => new HashSet<ArtifactTemplate>()
            );

        private readonly Dictionary<ComponentTemplate.Flags, ComponentTemplate> _componentPropertyLookupByFlag = new Dictionary<ComponentTemplate.Flags, ComponentTemplate>();
        private readonly Dictionary<int, ComponentTemplate> _componentPropertyLookupById = new Dictionary<int, ComponentTemplate>();

        private readonly Dictionary<int, ArtifactCategory> _artifactCategoryLookupById = new Dictionary<int, ArtifactCategory>();
        private readonly Dictionary<ArtifactCategory.Flags, ArtifactCategory> _artifactCategoryLookupByFlag = new Dictionary<ArtifactCategory.Flags, ArtifactCategory>();

        private readonly Dictionary<int, ArtifactQualityLevel> _artifactQualityLookupById = new Dictionary<int, ArtifactQualityLevel>();
        private readonly Dictionary<ArtifactQualityLevel.Flags, ArtifactQualityLevel> _artifactQualityLookupByFlag = new Dictionary<ArtifactQualityLevel.Flags, ArtifactQualityLevel>();

        private readonly Dictionary<int, ConcealmentState> _artifactConcealmentLookupById = new Dictionary<int, ConcealmentState>();
        private readonly Dictionary<ConcealmentState.Flags, ConcealmentState> _artifactConcealmentLookupByFlag = new Dictionary<ConcealmentState.Flags, ConcealmentState>();

        /// <summary>
        /// One set per category, created in RegisterArtifactCategory and holding both base and
        /// custom templates; adding a template whose primary category was never registered throws
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<ArtifactCategory.Flags, HashSet<ArtifactTemplate>> _artifactByCategory = new Dictionary<ArtifactCategory.Flags, HashSet<ArtifactTemplate>>();

        /// <summary>
        /// Source filename, then template id: ids need to be unique only within one source file.
        /// </summary>
        private readonly Dictionary<string, Dictionary<int, ArtifactTemplate>> _customArtifacts =
            new Dictionary<string, Dictionary<int, ArtifactTemplate>>();

        private readonly Dictionary<ArtifactSet.Flags, ArtifactSet> _artifactSets = new Dictionary<ArtifactSet.Flags, ArtifactSet>();

        public ArtifactTemplateManager( string mainDataTable ) : base( mainDataTable ) { }

        /// <summary>
        /// Each custom artifact is taken out of its category set before the groups are dropped;
        /// base templates and the property index are left as they are.
        /// </summary>
        public void ClearCustomContent() {
            foreach ( var customArtifactsSourceFile in _customArtifacts ) {
                foreach ( var customArtifact in customArtifactsSourceFile.Value ) {
                    _artifactByCategory[customArtifact.Value.PrimaryCategory].Remove( customArtifact.Value );
                }
            }
            _customArtifacts.Clear();
        }

        /// <summary>
        /// Returns false for a null source, an artifact with no source filename, a negative id or
        /// an unknown source. A removed artifact is also taken out of its category set.
        /// </summary>
        public bool TryDeleteCustomArtifact( string source, ArtifactTemplate customArtifact ) {
            if ( source == null || customArtifact.CustomSourceFilename == null || customArtifact.Id < 0 )
                return false;

            if ( !_customArtifacts.ContainsKey( source ) )
                return false;

            ArtifactTemplate stored;
            if ( !_customArtifacts[source].TryGetValue( customArtifact.Id, out stored ) )
                return false;

            // The stored instance, not the argument, is removed from the category set, so a
            // different object with the same id still deletes the registered one; the source
            // argument, not CustomSourceFilename, picks the group.
            _customArtifacts[source].Remove( customArtifact.Id );
            _artifactByCategory[stored.PrimaryCategory].Remove( stored );
            return true;
        }

        public override void RegisterTemplate( DataTemplate template ) {
            base.RegisterTemplate( template );

            // Base registration has already run by this point; the template is then filed under
            // its primary category.
            var art = template as ArtifactTemplate;
            LogArtifactIntoCategory( art, art.PrimaryCategory );
        }

        public void RegisterCustomTemplate( string sourceFilename, ArtifactTemplate template ) {
            if ( !_customArtifacts.ContainsKey( sourceFilename ) ) {
                _customArtifacts.Add( sourceFilename, new Dictionary<int, ArtifactTemplate>() );
            }

            // Dictionary.Add throws ArgumentException for an id already in this file, while the
            // same id from two different files is accepted. The filename stamped next is what
            // TryDeleteCustomArtifact checks for null.
            _customArtifacts[sourceFilename].Add( template.Id, template );
            template.CustomSourceFilename = sourceFilename;

            LogArtifactIntoCategory( template, template.PrimaryCategory );
        }

        public List<ArtifactTemplate> GetCustomArtifacts() {
            // Flattens every source group into a new list.
            return _customArtifacts.SelectMany( x => x.Value.Values ).ToList();
        }

        public ArtifactTemplate GetCustomArtifact( string source, int id ) {
            // Throws KeyNotFoundException for an unknown source or id, unlike the false return of
            // TryDeleteCustomArtifact.
            return _customArtifacts[source][id];
        }

        public void RegisterComponentProperty( ComponentTemplate component ) {
            // A repeated flag gets this explicit exception; a repeated id with a new flag instead
            // fails at the second Add, after the flag entry is stored.
            if ( _componentPropertyLookupByFlag.ContainsKey( component.Flag ) ) {
                throw new Exception( "Component already exists: " + component.Flag + " | " + component.Id );
            }

            _componentPropertyLookupByFlag.Add( component.Flag, component );
            _componentPropertyLookupById.Add( component.Id, component );
        }

        public void RegisterArtifactCategory( ArtifactCategory category ) {
            _artifactCategoryLookupById.Add( category.Id, category );
            _artifactCategoryLookupByFlag.Add( category.Flag, category );
            // This empty set is what RegisterTemplate, RegisterCustomTemplate and
            // LogArtifactIntoCategory later add to.
            _artifactByCategory.Add( category.Flag, new HashSet<ArtifactTemplate>() );
        }

        public void RegisterArtifactQuality( ArtifactQualityLevel qual ) {
            _artifactQualityLookupById.Add( qual.Id, qual );
            _artifactQualityLookupByFlag.Add( qual.Flag, qual );

            // Mirrors the level into the DataManager singleton; an entry already there for the
            // flag is kept, not replaced.
            if ( !Singleton<Managers.DataManager>.Instance.ArtifactQualityLevels.ContainsKey( qual.Flag ) ) {
                Singleton<Managers.DataManager>.Instance.ArtifactQualityLevels.Add( qual.Flag, qual );
            }
        }

        public void RegisterConcealment( ConcealmentState state ) {
            _artifactConcealmentLookupById.Add( state.Id, state );
            _artifactConcealmentLookupByFlag.Add( state.Flag, state );
        }

        // THESE ARE USED BY THE INPUT DATABASE PARSER. BE CAREFUL WHEN CHANGING THE NAMES.
        public ArtifactCategory GetArtifactCategory( ArtifactCategory.Flags flag ) {
            return _artifactCategoryLookupByFlag[flag];
        }

        public ArtifactCategory GetArtifactCategory( int id ) {
            return _artifactCategoryLookupById[id];
        }

        public HashSet<ArtifactCategory> GetArtifactCategories() {
            return GeneralUtilities.ToHashSet( _artifactCategoryLookupByFlag.Values );
        }

        // THESE ARE USED BY THE INPUT DATABASE PARSER. BE CAREFUL WHEN CHANGING THE NAMES.
        public ArtifactQualityLevel GetArtifactQualityLevel( ArtifactQualityLevel.Flags flag ) {
            return _artifactQualityLookupByFlag[flag];
        }

        public ArtifactQualityLevel GetArtifactQualityLevel( int id ) {
            return _artifactQualityLookupById[id];
        }

        public HashSet<ArtifactTemplate> GetTemplatesWithProperty( ComponentTemplate.Flags prop ) {
            // Returns a copy, so changing the result leaves the index untouched.
            return GeneralUtilities.ToHashSet( _templateLookupByProperty[prop] );
        }

        public ConcealmentState GetConcealmentState( ConcealmentState.Flags flag ) {
            return _artifactConcealmentLookupByFlag[flag];
        }

        public ConcealmentState GetConcealmentState( int id ) {
            return _artifactConcealmentLookupById[id];
        }

        public List<ConcealmentState> GetConcealmentStates() {
            return _artifactConcealmentLookupById.Values.ToList();
        }

        public ComponentTemplate GetComponentPropertyByFlag( ComponentTemplate.Flags flag ) {
            return _componentPropertyLookupByFlag[flag];
        }

        public ComponentTemplate GetComponentPropertyById( int id ) {
            return _componentPropertyLookupById[id];
        }

        public HashSet<ArtifactTemplate> GetTemplatesOfCategory( ArtifactCategory.Flags flag ) {
            // Also a copy; an unregistered category flag throws KeyNotFoundException.
            return GeneralUtilities.ToHashSet( _artifactByCategory[flag] );
        }

        public void LogArtifactIntoCategory( ArtifactTemplate artifact, ArtifactCategory.Flags flag ) {
            _artifactByCategory[flag].Add( artifact );
        }

        public void RefreshArtifactPropertyLookup() {
            // Only adds: HashSet makes repeat calls harmless, but entries are never cleared, and
            // custom artifacts are not included.
            foreach ( var template in GetAllTemplates().Cast<ArtifactTemplate>() ) {
                foreach ( var templateFlag in template.GetProperties() ) {
                    _templateLookupByProperty[templateFlag].Add( template );
                }
            }
        }

        public void RegisterArtifactSet( ArtifactSet set ) {
            _artifactSets.Add( set.Flag, set );
        }

        public ArtifactSet GetArtifactSet( ArtifactSet.Flags flag ) {
            return _artifactSets[flag];
        }

        public List<ArtifactSet> GetArtifactSets() {
            return _artifactSets.Values.ToList();
        }

        public void AssignFallbacksToIncompleteData() {
            var visibleConc = GetConcealmentState( ConcealmentState.Flags.VISIBLE );

            // Selects base templates with no concealment state, skipping VIRTUAL and GENERATOR
            // ones and FURNITURE. ToList fixes the result before the loop adds states; a lazy
            // query would be re-evaluated at the Any below, find no matches and skip the warning.
            var erroneousArts = GetAllTemplates().Cast<ArtifactTemplate>().Where( a => !a.GetAllConcealmentStates().Any() && 
                                                                                       !a.HasProperty( ComponentTemplate.Flags.VIRTUAL ) && 
                                                                                       !a.HasProperty( ComponentTemplate.Flags.GENERATOR ) && 
                                                                                       a.PrimaryCategory != ArtifactCategory.Flags.FURNITURE).ToList();
            foreach ( var artifactTemplate in erroneousArts ) {
                // Weight 100 under the single VISIBLE state; GetConcealmentState above throws if
                // VISIBLE was never registered.
                artifactTemplate.RegisterConcealmentWeight( visibleConc, 100 );
            }

            if ( erroneousArts.Any() ) {
                Debugging.Log( "Following items don't have concealment states, making 'visible': " + erroneousArts.Select( x => x.Name ).JoinAsString( "," ), Debugging.MessageTypes.Warning );
            }
        }
    }
}
