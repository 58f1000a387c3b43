using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Templates.Agents;
using Assets.Scripts.WorldData.Templates.Agents.Demographics;
using Assets.Scripts.WorldData.Templates.Agents.Injuries;

namespace Assets.Scripts.WorldData.Templates {
    /// <summary>
    /// Holds everything people are made from: agent kinds, demographics, occupations, prejudices,
    /// attributes, injuries, severities and body parts, plus the custom agents, occupations and
    /// groups loaded from custom packs. Lookups by flag or id throw KeyNotFoundException for an
    /// unknown key.
    /// </summary>
    public class AgentTemplateManager : TemplateManager {

        private readonly List<Demographic> _demographics = new List<Demographic>();
        private readonly Dictionary<int, Occupation> _occupationLookupById = new Dictionary<int, Occupation>();
        private readonly List<Prejudice> _prejudices = new List<Prejudice>();
        private readonly Dictionary<Vawg.Flags, Vawg> _vawgLookupByFlag = new Dictionary<Vawg.Flags, Vawg>();
        private readonly Dictionary<int, InjuryTemplate> _injuryLookupById = new Dictionary<int, InjuryTemplate>();
        private readonly Dictionary<InjuryTemplate.Flags, InjuryTemplate> _injuryLookupByFlag = new Dictionary<InjuryTemplate.Flags, InjuryTemplate>();
        private readonly Dictionary<Severity.Flags, Severity> _severityLookupByFlag = new Dictionary<Severity.Flags, Severity>();
        private readonly Dictionary<BodyPartCategory.Flags, BodyPartCategory> _bodyPartCategoryLookupByFlag = new Dictionary<BodyPartCategory.Flags, BodyPartCategory>();
        private readonly List<BodyPartTemplate> _bodyParts = new List<BodyPartTemplate>();

        /// <summary>
        /// Custom content keyed by source file, then by id; ids only have to be unique within one
        /// file.
        /// </summary>
        private readonly Dictionary<string, Dictionary<long, AgentWorldData>> _customAgents = new Dictionary<string, Dictionary<long, AgentWorldData>>();
        private readonly Dictionary<string, Dictionary<int, Occupation>> _customOccupations = new Dictionary<string, Dictionary<int, Occupation>>();
        private readonly List<CustomGroup> _groups = new List<CustomGroup>();

        public AgentTemplate SurvivorTemplate { get; private set; }

        public AgentTemplateManager( string mainDataTable ) : base( mainDataTable ) { }

        /// <summary>
        /// Agent kinds go through here; the one marked as the survivor kind becomes
        /// SurvivorTemplate.
        /// </summary>
        public override void RegisterTemplate( DataTemplate template ) {
            base.RegisterTemplate( template );

            var agentTemplate = template as AgentTemplate;
            if ( agentTemplate != null && agentTemplate.IsSurvivor ) {
                SurvivorTemplate = agentTemplate;
            }
        }

        /// <summary>
        /// Drops the custom agents, occupations and groups; the core data stays.
        /// </summary>
        public void ClearCustomContent() {
            _customAgents.Clear();
            _customOccupations.Clear();
            _groups.Clear();
        }

        #region demographics

        public void RegisterDemographic( Demographic demographic ) {
            _demographics.Add( demographic );
        }

        public List<T> GetDemographic<T>() where T : Demographic {
            return _demographics.OfType<T>().ToList();
        }

        #endregion demographics

        #region occupations

        public void RegisterOccupation( Occupation occupation ) {
            _occupationLookupById.Add( occupation.Id, occupation );
        }

        /// <summary>
        /// Adding the same id twice for one file throws before the source file is stamped.
        /// </summary>
        public void RegisterCustomOccupation( string sourceFilename, Occupation occupation ) {
            if ( !_customOccupations.ContainsKey( sourceFilename ) ) {
                _customOccupations.Add( sourceFilename, new Dictionary<int, Occupation>() );
            }
            _customOccupations[sourceFilename].Add( occupation.Id, occupation );
            occupation.CustomSourceFile = sourceFilename;
        }

        public Occupation GetOccupation( int id ) {
            return _occupationLookupById[id];
        }

        /// <summary>
        /// The core occupations, and with includeAvailableCustom the custom ones that are switched
        /// on for every game.
        /// </summary>
        public List<Occupation> GetCoreOccupations( bool includeAvailableCustom ) {
            var occupations = _occupationLookupById.Values.ToList();
            if ( includeAvailableCustom ) {
                occupations.AddRange( GetCustomOccupations().Where( o => o.IsGloballyAvailable ) );
            }
            return occupations;
        }

        public HashSet<Occupation> GetCustomOccupations() {
            return new HashSet<Occupation>( _customOccupations.SelectMany( x => x.Value.Values ) );
        }

        public List<Occupation> GetAllOccupations() {
            return _occupationLookupById.Values.Concat( GetCustomOccupations() ).ToList();
        }

        #endregion occupations

        #region prejudices and attributes

        public void RegisterPrejudice( Prejudice prejudice ) {
            _prejudices.Add( prejudice );
        }

        public List<Prejudice> GetPrejudices() {
            return _prejudices.ToList();
        }

        public void RegisterVawg( Vawg vawg ) {
            _vawgLookupByFlag.Add( vawg.Flag, vawg );
        }

        public Vawg GetVawg( Vawg.Flags flag ) {
            return _vawgLookupByFlag[flag];
        }

        #endregion prejudices and attributes

        #region injuries

        public void RegisterSeverity( Severity severity ) {
            _severityLookupByFlag.Add( severity.Flag, severity );
        }

        public Severity GetSeverity( Severity.Flags flag ) {
            return _severityLookupByFlag[flag];
        }

        /// <summary>
        /// Several injuries may share the NONE flag; a flag lookup finds the first registered.
        /// </summary>
        public void RegisterInjury( InjuryTemplate injury ) {
            _injuryLookupById.Add( injury.Id, injury );
            if ( !_injuryLookupByFlag.ContainsKey( injury.Flag ) ) {
                _injuryLookupByFlag.Add( injury.Flag, injury );
            }
        }

        public InjuryTemplate GetInjury( int id ) {
            return _injuryLookupById[id];
        }

        public InjuryTemplate GetInjury( InjuryTemplate.Flags flag ) {
            return _injuryLookupByFlag[flag];
        }

        public List<InjuryTemplate> GetInjuries() {
            return _injuryLookupById.Values.ToList();
        }

        public void RegisterBodyPartCategory( BodyPartCategory category ) {
            _bodyPartCategoryLookupByFlag.Add( category.Flag, category );
        }

        public BodyPartCategory GetBodyPartCategory( BodyPartCategory.Flags flag ) {
            return _bodyPartCategoryLookupByFlag[flag];
        }

        public void RegisterBodyPart( BodyPartTemplate bodyPart ) {
            _bodyParts.Add( bodyPart );
        }

        public List<BodyPartTemplate> GetBodyPartTemplates() {
            return _bodyParts.ToList();
        }

        #endregion injuries

        #region custom agents and groups

        public void RegisterCustomAgent( string sourceFilename, AgentWorldData agent ) {
            if ( !_customAgents.ContainsKey( sourceFilename ) ) {
                _customAgents.Add( sourceFilename, new Dictionary<long, AgentWorldData>() );
            }
            _customAgents[sourceFilename].Add( agent.DbRef, agent );
            agent.CustomDataPackFile = sourceFilename;
        }

        /// <summary>
        /// False for an agent without a source file or unknown to that file.
        /// </summary>
        public bool TryDeleteCustomAgent( AgentWorldData agent ) {
            if ( agent.CustomDataPackFile == null || !_customAgents.ContainsKey( agent.CustomDataPackFile ) ) {
                return false;
            }
            return _customAgents[agent.CustomDataPackFile].Remove( agent.DbRef );
        }

        public List<AgentWorldData> GetCustomAgents() {
            return _customAgents.SelectMany( x => x.Value.Values ).ToList();
        }

        /// <summary>
        /// Custom agents that may be drawn into any game, leaving out those whose full name is
        /// excluded.
        /// </summary>
        public List<AgentWorldData> GetCustomAgentsInPool( HashSet<string> excludedFullNames ) {
            return GetCustomAgents().Where( a => a.PoolAvailability == AgentWorldData.PoolAvailabilities.ALWAYS
                                                 && !excludedFullNames.Contains( a.Identity.FullName ) ).ToList();
        }

        public void RegisterGroup( CustomGroup group ) {
            _groups.Add( group );
        }

        public List<CustomGroup> GetGroups() {
            return _groups.ToList();
        }

        #endregion custom agents and groups
    }
}
