/*
 * Models a rumour about one agent told to at least two other agents. Subclasses register impact
 * options and target options, and each option starts on its first setting. The target options sort
 * the listeners into favourable, unfavourable and neutral groups. The impact options add up to a
 * score. Execute applies the rumour to the agent and moves each group's relationships with the
 * agent by the rounded-up score. It then writes a diary entry describing how each group reacted.
 * The demographic helpers turn demographic flags into the words used as setting keys.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Player.Diary.Categories;
using Assets.Scripts.WorldData.Templates.Agents.Demographics;
using Dalrolin.Unity;
using Dalrolin.Unity.Entities;

namespace Assets.Scripts.WorldData.Templates.Agents.Rumours
{
    public abstract class Rumour
    {
        #region attributes

        public enum Flags { ACTIVISM, CELEBRITY, CHARITY, CONNECTION, CRIME }

        /// <summary>
        /// A set, so registering the same option object twice keeps a single entry.
        /// </summary>
        private readonly HashSet<RumourOption> _rumourOptions = new HashSet<RumourOption>();
        public abstract string Name { get; }
        public abstract string GetDynamicString();
        /// <summary>
        /// Recomputed on every read from the impact options. It is zero when no impact option is
        /// registered.
        /// </summary>
        public float CurrentImpactScore { get { return ImpactOptions.Sum(o => { return o.GetImpactAsScore(); }); } }
        /// <summary>
        /// Each read builds a new list filtered by runtime type, so adding to it does not register
        /// anything.
        /// </summary>
        public List<ImpactOption> ImpactOptions { get { return GetRumourOptions<ImpactOption>().ToList(); } }
        public List<TargetOption> TargetOptions { get { return GetRumourOptions<TargetOption>().ToList(); } }
        public AgentWorldData AgentWithRumour { get; private set; }
        public List<AgentWorldData> OtherAgents { get; private set; }

        #region convenience
        public ModuleTemplates DataTemplates { get { return DomainGameEntity.CurrentModel.DataTemplates; } }
        #endregion convenience
        #endregion attributes

        /// <summary>
        /// All rumours must be between three characters - two non-involved players and one rumoured-about involved player.
        /// </summary>
        protected Rumour(AgentWorldData agentWithRumour, List<AgentWorldData> otherAgents)
        {
            AgentWithRumour = agentWithRumour;
            // Drops the rumoured agent and any repeats before counting. For example, listeners [A,
            // B, B, C] about A become [B, C] and pass, while [A, B, B] leaves only [B] and throws.
            OtherAgents = otherAgents.Where(a => a != AgentWithRumour).Distinct().ToList();
            if (OtherAgents.Count < 2) { throw new System.Exception("Rumours can only be started with more than 2 people"); }
        }

        #region Option management methods
        public void RegisterRumourOption(RumourOption option)
        {
            _rumourOptions.Add(option);
        }
        /// <summary>
        /// Registers the options a kind of rumour is told with, each set to its first setting
        /// until the player picks another.
        /// </summary>
        protected void RegisterRumourOptions(params RumourOption[] options)
        {
            foreach (var option in options)
            {
                // First() throws if an option reports no settings, so every registered option
                // needs at least one.
                option.SelectByKey(option.GetSettings().First());
                RegisterRumourOption(option);
            }
        }
        public List<TRumourOption> GetRumourOptions<TRumourOption>() where TRumourOption : RumourOption
        {
            return _rumourOptions.Where(o => o is TRumourOption).Cast<TRumourOption>().ToList();
        }
        public void SetOptionByEmbeddedSymbols(string optionSymbol, string subOption)
        {
            // Only the first option with a matching symbol is changed. The key is stored without
            // checking it against the settings, so for a target option an unknown key fails only
            // later, when its selected reference is read.
            var option = _rumourOptions.FirstOrDefault(o => o.OptionSymbol == optionSymbol);
            if (option == null) { throw new System.Exception("Can't set rumour option by embedded symbol - can't find option symbol: " + optionSymbol); }
            option.SelectByKey(subOption);
        }
        #endregion Option management methods
        /// <summary>
        /// A candidate is favourable when any target option counts them as a supporter, unless any
        /// option also counts them as a detractor. For example, a supporter under one option and a
        /// detractor under another is excluded here and in the unfavourable list, so they end up
        /// neutral.
        /// </summary>
        public List<AgentWorldData> GetFavourableToRumoured(List<AgentWorldData> candidates)
        {
            var supporters = new List<AgentWorldData>();
            var allDetractors = new List<AgentWorldData>();
            foreach (var targetOption in TargetOptions)
            {
                supporters.AddRange(targetOption.TargetSupporters(candidates));
                allDetractors.AddRange(targetOption.TargetDetractors(candidates));
            }
            return supporters.Distinct().Where(s => !allDetractors.Contains(s)).ToList();
        }
        public List<AgentWorldData> GetNeutralToRumoured(List<AgentWorldData> candidates)
        {
            // Neutral means in neither list. This covers candidates no option mentions as well as
            // those that are both supporter and detractor. Repeated candidates are kept as often
            // as they appear.
            var isFavourable = GetFavourableToRumoured(candidates);
            var isUnfavourable = GetUnfavourableToRumoured(candidates);
            return candidates.Where(c => !isFavourable.Contains(c) && !isUnfavourable.Contains(c)).ToList();
        }
        /// <summary>
        /// Mirror of GetFavourableToRumoured, with supporters cancelling detractors.
        /// </summary>
        public List<AgentWorldData> GetUnfavourableToRumoured(List<AgentWorldData> candidates)
        {
            var allSupporters = new List<AgentWorldData>();
            var detractors = new List<AgentWorldData>();
            foreach (var targetOption in TargetOptions)
            {
                detractors.AddRange(targetOption.TargetDetractors(candidates));
                allSupporters.AddRange(targetOption.TargetSupporters(candidates));
            }
            return detractors.Distinct().Where(s => !allSupporters.Contains(s)).ToList();
        }

        public virtual void Execute(string finalRumourString, bool reversePositivity = false)
        {
            AgentWithRumour.Personal.ApplyNewRumour(this);

            // reversePositivity swaps the two groups, while the neutral group is the same either
            // way.
            var favourables = (reversePositivity) ? GetUnfavourableToRumoured(OtherAgents) : GetFavourableToRumoured(OtherAgents);
            var unfavourables = (reversePositivity) ? GetFavourableToRumoured(OtherAgents) : GetUnfavourableToRumoured(OtherAgents);
            var neutrals = GetNeutralToRumoured(OtherAgents);

            var social = AgentWithRumour.Controller.Social;
            // The score is rounded up before it is applied. For example, 2.3 gives +3 to
            // favourables and -3 to unfavourables, and -1.5 rounds to -1.
            social.AdjustRelationshipsAroundAgent(favourables, AgentWithRumour, (int)System.Math.Ceiling(CurrentImpactScore));
            social.AdjustRelationshipsAroundAgent(unfavourables, AgentWithRumour, -(int)System.Math.Ceiling(CurrentImpactScore));

            var sb = new System.Text.StringBuilder();
            sb.AppendLine(finalRumourString);
            // Each reaction sentence is added only when its group is non-empty, so the entry can
            // be just the given rumour text.
            if (favourables.Any()) { sb.AppendLineFormat("{0} {1} feeling closer to {2}. ", favourables.FirstNames(true), favourables.IsAre(false), AgentWithRumour.Identity.FirstName); }
            if (unfavourables.Any()) { sb.AppendLineFormat("{0} {1} unimpressed. ", unfavourables.FirstNames(true), unfavourables.IsAre(false)); }
            if (neutrals.Any()) { sb.AppendLineFormat("{0} couldn't care less about it. ", neutrals.FirstNames(true)); }

            // The entry is tied to the location the rumoured agent is in when the rumour executes.
            RumourStartEntry newEntry = new RumourStartEntry(AgentWithRumour, AgentWithRumour.Place.CurrentLocation, sb.ToString());
            DomainGameEntity.CurrentModel.Diary.RegisterEntry(newEntry);
        }
        /// <summary>
        /// Logs the groups without any reversal, so they can differ from what Execute applied when
        /// it was called with reversePositivity.
        /// </summary>
        public void DebugOutput()
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("RUMOUR REPORT: " + GetType().Name);
            sb.AppendLine("DYNAMIC STRING: " + GetDynamicString());
            sb.AppendLine("IMPACT LEVEL: " + CurrentImpactScore);
            sb.AppendLine("FAVOURABLE TO TARGET: " + GetFavourableToRumoured(OtherAgents).FirstNames(true));
            sb.AppendLine("UNFAVOURABLE TO TARGET: " + GetUnfavourableToRumoured(OtherAgents).FirstNames(true));
            sb.AppendLine("NEUTRAL TO TARGET: " + GetNeutralToRumoured(OtherAgents).FirstNames(true));
            Debugging.Log(sb.ToString(), Debugging.MessageTypes.Default);
        }

        /// <summary>
        /// The listeners' occupations as target settings, named in the plural.
        /// </summary>
        protected Dictionary<string, Occupation> GetOccupationSettings()
        {
            // Keyed by plural name. ToDictionary throws if two distinct occupations share a plural
            // name.
            return OtherAgents.Select(a => a.Personal.Occupation).Distinct().ToDictionary(o => o.PluralName);
        }

        #region Demographic to string
        /// <summary>
        /// The demographics of one kind as target settings, named as the rumour's text names them.
        /// </summary>
        protected Dictionary<string, Demographic> GetDemographicSettings<TDemographic>() where TDemographic : Demographic
        {
            // Keys come from ParseDemogToString, which subclasses may override. Two demographics
            // that map to the same word make ToDictionary throw. Every non-female gender maps to
            // "men".
            return DataTemplates.AgentTemplateManager.GetDemographic<TDemographic>().ToDictionary(d => ParseDemogToString(d), d => (Demographic)d);
        }
        public virtual string ParseDemogToString(Demographic demog)
        {
            // Dispatches on runtime type, and the first match wins. Any other demographic type,
            // such as AncestryDemographic, throws.
            if (demog is AgeDemographic) { return ParseAgeDemogToString(demog as AgeDemographic); }
            if (demog is WealthDemographic) { return ParseWealthDemogToString(demog as WealthDemographic); }
            if (demog is GenderDemographic) { return ParseGenderDemogToString(demog as GenderDemographic); }
            if (demog is SexualityDemographic) { return ParseSexualityDemographic(demog as SexualityDemographic); }
            if (demog is EducationDemographic) { return ParseEducationDemographic(demog as EducationDemographic); }
            throw new System.Exception("Couldn't parse demographic " + demog.GetType().Name);
        }
        public virtual string ParseGenderDemogToString(GenderDemographic demog)
        {
            // Any flag other than FEMALE reads as "men".
            if (demog.Flag != GenderDemographic.Flags.FEMALE) return "men";
            return "women";
        }
        public virtual string ParseWealthDemogToString(WealthDemographic demog)
        {
            switch (demog.Flag)
            {
                case WealthDemographic.Flags.POOR: return "poor";
                case WealthDemographic.Flags.MIDDLE_CLASS: return "middle-class";
                case WealthDemographic.Flags.UPPER_CLASS: return "wealthy";
                // Flags without a word here throw instead of producing text.
                default: throw new System.ArgumentOutOfRangeException();
            }
        }
        public virtual string ParseAgeDemogToString(AgeDemographic demog)
        {
            switch (demog.Flag)
            {
                case AgeDemographic.Flags.YOUNG: return "young";
                case AgeDemographic.Flags.MIDDLE_AGED: return "middle-aged";
                case AgeDemographic.Flags.ELDERLY: return "elderly";
                default: throw new System.ArgumentOutOfRangeException();
            }
        }
        public virtual string ParseSexualityDemographic(SexualityDemographic demog)
        {
            switch (demog.Flag)
            {
                case SexualityDemographic.Flags.STRAIGHT: return "straight";
                case SexualityDemographic.Flags.GAY: return "gay";
                default: throw new System.ArgumentOutOfRangeException();
            }
        }
        public virtual string ParseEducationDemographic(EducationDemographic demog)
        {
            switch (demog.Flag)
            {
                case EducationDemographic.Flags.UNEDUCATED: return "uneducated";
                case EducationDemographic.Flags.UNIVERSITY: return "highly educated";
                default: throw new System.ArgumentOutOfRangeException();
            }
        }
        #endregion Demographic to string
    }
}
