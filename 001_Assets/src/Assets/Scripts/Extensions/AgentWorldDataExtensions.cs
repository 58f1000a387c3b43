/*
 * Extension methods over agents that serve two jobs: building English text fragments (pronouns,
 * verb forms, joined names) and picking or filtering agents from a group. Every pronoun method
 * asks DataManager.Instance.TextManager.Pronouns for a form and then optionally capitalises it.
 * Group methods choose singular or plural from the number of agents. The selection methods sort by
 * a skill, stat, satiation or health score. The relationship methods route through the
 * Controller.Social of one agent in the group, so each agent passed in is expected to have a
 * Controller set.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Managers;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents;
using Assets.Scripts.WorldData.Modifiers;
using Assets.Scripts.WorldData.Orders;
using static Assets.Scripts.WorldData.Player.SocialData;
using Assets.Scripts.WorldData.Templates.Agents.Demographics;
using Occupation = Assets.Scripts.WorldData.Templates.Agents.Occupation;
using Dalrolin.Unity;
using Vawg = Assets.Scripts.WorldData.Templates.Agents.Vawg;

namespace Assets.Scripts.Extensions {
    public static class AgentWorldDataExtensions {
        public enum TextHighlights { NONE, BOLD }

        /// <summary>
        /// Maps each highlight style to a prefix/suffix pair. GetPrefixAndSuffix reads it, and
        /// GetNames uses that pair to wrap names. Both declared enum values have entries, so a
        /// lookup with either of them finds a pair.
        /// </summary>
        private static readonly Dictionary<TextHighlights, System.Collections.Generic.Tuple<string, string>> Highlights = new Dictionary<TextHighlights, System.Collections.Generic.Tuple<string, string>>() {
            {TextHighlights.NONE, new System.Collections.Generic.Tuple<string, string>("", "")},
            {TextHighlights.BOLD, new System.Collections.Generic.Tuple<string, string>("", "")}
        };

        /// <summary>
        /// Subject pronoun chosen from the agent's gender flag. When appendSpace is set, the space
        /// is added before capitalising, so the space is part of the string that Capitalise
        /// receives.
        /// </summary>
        public static string HeSheIt(this AgentWorldData agent, bool capitalise = false, bool appendSpace = false) {
            var pronoun =
                DataManager.Instance.TextManager.Pronouns.GetPronoun(
                    agent.Personal.Gender.Flag, Pronouns.PronounTypes.SUBJECT,
                    Pronouns.PronounPerspectives.THIRD_PERSON);
            if (appendSpace)
                pronoun += " ";
            if (!capitalise)
                return pronoun;
            return pronoun.Capitalise();
        }

        /// <summary>
        /// LightAgent overload reads Gender straight off the agent instead of going through
        /// Personal.Gender.Flag, and has no appendSpace option.
        /// </summary>
        public static string HeSheIt(this LightAgent agent, bool capitalise = false)
        {
            var pronoun =
                DataManager.Instance.TextManager.Pronouns.GetPronoun(
                    agent.Gender, Pronouns.PronounTypes.SUBJECT,
                    Pronouns.PronounPerspectives.THIRD_PERSON);
            if (!capitalise)
                return pronoun;
            return pronoun.Capitalise();
        }

        /// <summary>
        /// Possessive pronoun that stands alone, as opposed to the possessive adjective that
        /// HisHerIts requests.
        /// </summary>
        public static string HisHersIts(this AgentWorldData agent, bool capitalise = false) {
            var pronoun =
                DataManager.Instance.TextManager.Pronouns.GetPronoun(
                    agent.Personal.Gender.Flag, Pronouns.PronounTypes.POSSESSIVE,
                    Pronouns.PronounPerspectives.THIRD_PERSON);
            if (!capitalise)
                return pronoun;
            return pronoun.Capitalise();
        }

        /// <summary>
        /// Possessive adjective form, the one placed before a noun.
        /// </summary>
        public static string HisHerIts(this AgentWorldData agent, bool capitalise = false) {
            var pronoun =
                DataManager.Instance.TextManager.Pronouns.GetPronoun(
                    agent.Personal.Gender.Flag, Pronouns.PronounTypes.POSSESSIVE_ADJECTIVE,
                    Pronouns.PronounPerspectives.THIRD_PERSON);
            if (!capitalise)
                return pronoun;
            return pronoun.Capitalise();
        }

        public static string HisHerIts(this LightAgent agent, bool capitalise = false)
        {
            var pronoun =
                DataManager.Instance.TextManager.Pronouns.GetPronoun(
                    agent.Gender, Pronouns.PronounTypes.POSSESSIVE_ADJECTIVE,
                    Pronouns.PronounPerspectives.THIRD_PERSON);
            if (!capitalise)
                return pronoun;
            return pronoun.Capitalise();
        }

        /// <summary>
        /// Object pronoun, with the same optional trailing space as HeSheIt.
        /// </summary>
        public static string HimHerIt(this AgentWorldData agent, bool capitalise = false, bool appendSpace = false) {
            var pronoun =
                DataManager.Instance.TextManager.Pronouns.GetPronoun(
                    agent.Personal.Gender.Flag, Pronouns.PronounTypes.OBJECT,
                    Pronouns.PronounPerspectives.THIRD_PERSON);
            if (appendSpace)
                pronoun += " ";
            if (!capitalise)
                return pronoun;
            return pronoun.Capitalise();
        }

        public static string HimHerIt(this LightAgent agent, bool capitalise = false)
        {
            var pronoun =
                DataManager.Instance.TextManager.Pronouns.GetPronoun(
                    agent.Gender, Pronouns.PronounTypes.OBJECT,
                    Pronouns.PronounPerspectives.THIRD_PERSON);
            if (!capitalise)
                return pronoun;
            return pronoun.Capitalise();
        }

        /// <summary>
        /// Reflexive pronoun; there is no LightAgent overload of this one.
        /// </summary>
        public static string HimselfHerselfItself(this AgentWorldData agent, bool capitalise = false) {
            var pronoun =
                DataManager.Instance.TextManager.Pronouns.GetPronoun(
                    agent.Personal.Gender.Flag, Pronouns.PronounTypes.REFLEXIVE,
                    Pronouns.PronounPerspectives.THIRD_PERSON);
            if (!capitalise)
                return pronoun;
            return pronoun.Capitalise();
        }

        /// <summary>
        /// With exactly one agent, this uses that agent's gender and the SINGULAR group; any other
        /// count, zero included, uses UNSPECIFIED and PLURAL. Count() is called twice and First()
        /// once, so a lazily built query is enumerated again for each call.
        /// </summary>
        public static string HeSheItThey<T>(this IEnumerable<T> agents, bool capitalise = false) where T : AgentWorldData {
            var pronoun =
                DataManager.Instance.TextManager.Pronouns.GetPronoun(
                    agents.Count() == 1 ? agents.First().Personal.Gender.Flag : GenderDemographic.Flags.UNSPECIFIED,
                    Pronouns.PronounTypes.SUBJECT,
                    Pronouns.PronounPerspectives.THIRD_PERSON,
                    agents.Count() == 1 ? Pronouns.PronounGroups.SINGULAR : Pronouns.PronounGroups.PLURAL);
            if (!capitalise)
                return pronoun;
            return pronoun.Capitalise();
        }

        /// <summary>
        /// Same count rule as HeSheItThey, applied to the standalone possessive form.
        /// </summary>
        public static string HisHersItsTheirs<T>(this IEnumerable<T> agents, bool capitalise = false) where T : AgentWorldData {
            var pronoun =
                DataManager.Instance.TextManager.Pronouns.GetPronoun(
                    agents.Count() == 1 ? agents.First().Personal.Gender.Flag : GenderDemographic.Flags.UNSPECIFIED,
                    Pronouns.PronounTypes.POSSESSIVE,
                    Pronouns.PronounPerspectives.THIRD_PERSON,
                    agents.Count() == 1 ? Pronouns.PronounGroups.SINGULAR : Pronouns.PronounGroups.PLURAL);
            if (!capitalise)
                return pronoun;
            return pronoun.Capitalise();
        }

        /// <summary>
        /// Same count rule, applied to the possessive adjective.
        /// </summary>
        public static string HisHerItsTheir<T>(this IEnumerable<T> agents, bool capitalise = false) where T : AgentWorldData {
            var pronoun =
                DataManager.Instance.TextManager.Pronouns.GetPronoun(
                    agents.Count() == 1 ? agents.First().Personal.Gender.Flag : GenderDemographic.Flags.UNSPECIFIED,
                    Pronouns.PronounTypes.POSSESSIVE_ADJECTIVE,
                    Pronouns.PronounPerspectives.THIRD_PERSON,
                    agents.Count() == 1 ? Pronouns.PronounGroups.SINGULAR : Pronouns.PronounGroups.PLURAL);
            if (!capitalise)
                return pronoun;
            return pronoun.Capitalise();
        }

        /// <summary>
        /// Same count rule, applied to the object form.
        /// </summary>
        public static string HimHerItThem<T>(this IEnumerable<T> agents, bool capitalise = false) where T : AgentWorldData {
            var pronoun =
                DataManager.Instance.TextManager.Pronouns.GetPronoun(
                    agents.Count() == 1 ? agents.First().Personal.Gender.Flag : GenderDemographic.Flags.UNSPECIFIED,
                    Pronouns.PronounTypes.OBJECT,
                    Pronouns.PronounPerspectives.THIRD_PERSON,
                    agents.Count() == 1 ? Pronouns.PronounGroups.SINGULAR : Pronouns.PronounGroups.PLURAL);
            if (!capitalise)
                return pronoun;
            return pronoun.Capitalise();
        }

        /// <summary>
        /// Same count rule, applied to the reflexive form.
        /// </summary>
        public static string HimselfHerselfItselfThemselves<T>(this IEnumerable<T> agents, bool capitalise = false) where T : AgentWorldData {
            var pronoun =
                DataManager.Instance.TextManager.Pronouns.GetPronoun(
                    agents.Count() == 1 ? agents.First().Personal.Gender.Flag : GenderDemographic.Flags.UNSPECIFIED,
                    Pronouns.PronounTypes.REFLEXIVE,
                    Pronouns.PronounPerspectives.THIRD_PERSON,
                    agents.Count() == 1 ? Pronouns.PronounGroups.SINGULAR : Pronouns.PronounGroups.PLURAL);
            if (!capitalise)
                return pronoun;
            return pronoun.Capitalise();
        }

        /// <summary>
        /// Only a count of exactly one gives "is"; an empty sequence gives "are".
        /// </summary>
        public static string IsAre<T>(this IEnumerable<T> agents, bool capitalise = false) where T : AgentWorldData {
            var pronoun = agents.Count() == 1 ? "is" : "are";
            if (!capitalise)
                return pronoun;
            return pronoun.Capitalise();
        }

        /// <summary>
        /// Only a count of exactly one gives "was"; zero or many give "were".
        /// </summary>
        public static string WasWere<T>(this IEnumerable<T> agents, bool capitalise = false) where T : AgentWorldData {
            var pronoun = agents.Count() == 1 ? "was" : "were";
            if (!capitalise)
                return pronoun;
            return pronoun.Capitalise();
        }

        /// <summary>
        /// Only a count of exactly one gives "has"; zero or many give "have".
        /// </summary>
        public static string HasHave<T>(this IEnumerable<T> agents, bool capitalise = false) where T : AgentWorldData {
            var pronoun = agents.Count() == 1 ? "has" : "have";
            if (!capitalise)
                return pronoun;
            return pronoun.Capitalise();
        }

        /// <summary>
        /// When wrap is true, each name is wrapped with the default pair from GetPrefixAndSuffix,
        /// which is the BOLD entry. When wrap is false, the names pass through unchanged.
        /// </summary>
        private static IEnumerable<string> GetNames(IEnumerable<string> names, bool wrap = true) {
            return wrap ? names.Select(n => n.ToWrappedString(GetPrefixAndSuffix(), true)) : names;
        }

        /// <summary>
        /// The highlight flag is passed on as GetNames' wrap. With andConjunction false,
        /// JoinAsString receives only the "," separator; otherwise it also receives "and".
        /// </summary>
        public static string FirstNames<T>(this IEnumerable<T> agents, bool highlight = true, bool andConjunction = true) where T : AgentWorldData {
            if (!andConjunction)
                return GetNames(agents.Select(a => a.Identity.FirstName), highlight).JoinAsString(",");
            var names = GetNames(agents.Select(a => a.Identity.FirstName), highlight).JoinAsString(",", "and");
            return names;
        }

        /// <summary>
        /// Joins second names with the same "," and "and" arguments that FirstNames uses by
        /// default.
        /// </summary>
        public static string SecondNames<T>(this IEnumerable<T> agents, bool highlight = true) where T : AgentWorldData {
            var names = GetNames(agents.Select(a => a.Identity.SecondName), highlight).JoinAsString(",", "and");
            return names;
        }

        /// <summary>
        /// Joins FullName values, highlighted by default. GetAverageRelationshipsAsState relies on
        /// this to list agents in its error message.
        /// </summary>
        public static string FullNames<T>(this IEnumerable<T> agents, bool highlight = true) where T : AgentWorldData {
            var names = GetNames(agents.Select(a => a.Identity.FullName), highlight).JoinAsString(",", "and");
            return names;
        }

        /// <summary>
        /// Once the count reaches everyoneStart, the collective word replaces the names. With the
        /// default of 3, two agents produce their joined first names and three produce "Everyone".
        /// </summary>
        public static string NamePairEveryone<T>(this IEnumerable<T> agents, int everyoneStart = 3,
            string everyonePronoun = "Everyone", bool highlight = true) where T : AgentWorldData {
            if (agents.Count() >= everyoneStart)
                return everyonePronoun;
            return agents.FirstNames(highlight);
        }

        /// <summary>
        /// Lazy filter, so the IsDead check runs each time the result is enumerated.
        /// </summary>
        public static IEnumerable<AgentWorldData> Dead(this IEnumerable<AgentWorldData> agents) {
            return agents.Where(a => a.Status.IsDead);
        }

        /// <summary>
        /// Lazy filter on IsAlive, re-evaluated on every enumeration.
        /// </summary>
        public static IEnumerable<AgentWorldData> Living(this IEnumerable<AgentWorldData> agents) {
            return agents.Where(a => a.Status.IsAlive);
        }

        /// <summary>
        /// An empty sequence gives null. OrderByDescending is a stable sort, so among agents with
        /// equal skill scores the one returned is whichever comes first in the sequence Shuffle
        /// returns.
        /// </summary>
        public static AgentWorldData BestAt(this IEnumerable<AgentWorldData> agents, OrderTemplate.Flags skill) {
            if (!agents.Any())
                return null;
            return agents.Shuffle().OrderByDescending(x => x.Personal.GetActualSkillScore(skill)).First();
        }

        /// <summary>
        /// Mirror of BestAt: the lowest actual skill score wins, and ties are settled by the order
        /// Shuffle produces.
        /// </summary>
        public static AgentWorldData WorstAt(this IEnumerable<AgentWorldData> agents, OrderTemplate.Flags skill) {
            if (!agents.Any())
                return null;
            return agents.Shuffle().OrderBy(x => x.Personal.GetActualSkillScore(skill)).First();
        }

        /// <summary>
        /// Highest modified Vawg value for the given flag, with ties settled by the Shuffle order.
        /// An empty sequence gives null.
        /// </summary>
        public static AgentWorldData TopStat(this IEnumerable<AgentWorldData> agents, Vawg.Flags stat) {
            if (!agents.Any())
                return null;
            return agents.Shuffle().OrderByDescending(x => x.Personal.GetModifiedVawg(stat)).First();
        }

        /// <summary>
        /// Lowest modified Vawg value for the given flag, with ties settled by the Shuffle order.
        /// </summary>
        public static AgentWorldData WorstStat(this IEnumerable<AgentWorldData> agents, Vawg.Flags stat) {
            if (!agents.Any())
                return null;
            return agents.Shuffle().OrderBy(x => x.Personal.GetModifiedVawg(stat)).First();
        }

        /// <summary>
        /// Sorts ascending on Satiation, so the agent with the smallest value counts as hungriest.
        /// </summary>
        public static AgentWorldData Hungriest(this IEnumerable<AgentWorldData> agents) {
            if (!agents.Any())
                return null;
            return agents.Shuffle().OrderBy(x => x.Status.Satiation).First();
        }

        /// <summary>
        /// Returns null either when there are no agents or when OfHealth drops them all for being
        /// outside [minHealth, maxHealth]; FirstOrDefault covers the second case.
        /// </summary>
        public static AgentWorldData Healthiest(this IEnumerable<AgentWorldData> agents, float minHealth = 0f,
            float maxHealth = 1f) {
            if (!agents.Any())
                return null;
            return agents.Shuffle().OfHealth(false, minHealth, maxHealth).FirstOrDefault();
        }

        /// <summary>
        /// Like Healthiest but ordered weakest first, so it picks the lowest health percentage
        /// within the range.
        /// </summary>
        public static AgentWorldData MostInjured(this IEnumerable<AgentWorldData> agents, float minHealth = 0f,
            float maxHealth = 1f) {
            if (!agents.Any())
                return null;
            return agents.Shuffle().OfHealth(true, minHealth, maxHealth).FirstOrDefault();
        }

        /// <summary>
        /// When the range spans at least 0 to 1, no filter is applied and a lazy ordered sequence
        /// comes back. Otherwise agents outside the range are dropped and the result is
        /// materialised into a list.
        /// </summary>
        public static IEnumerable<AgentWorldData> OfHealth(this IEnumerable<AgentWorldData> agents,
            bool orderByWeakest = true, float minHealth = 0f,
            float maxHealth = 1f) {
            if (minHealth <= 0f && maxHealth >= 1f)
                return orderByWeakest
                    ? agents.OrderBy(a => a.Status.GetHealthAsPercent())
                    : agents.OrderByDescending(a => a.Status.GetHealthAsPercent());
            // Each agent is paired with its health percentage, which is computed once per agent
            // here. For strongest-first ordering the key becomes maxHealth minus health, so an
            // ascending sort yields descending health. With max 0.8, healths 0.3 and 0.7 get keys
            // 0.5 and 0.1, so the agent at 0.7 comes first.
            return agents.Select(a => new {a, health = a.Status.GetHealthAsPercent()})
            .Where(a => a.health >= minHealth && a.health <= maxHealth)
            .Select(a => new {a, orderedHealth = orderByWeakest ? a.health : maxHealth - a.health})
            .OrderBy(a => a.orderedHealth).Select(a => a.a.a).ToList();
        }

        /// <summary>
        /// Because the result is a HashSet, an agent that appears more than once in the input is
        /// kept only once.
        /// </summary>
        public static HashSet<AgentWorldData> OfOccupation(this IEnumerable<AgentWorldData> agents,
            Occupation.Flags occ) {
            return agents.Where(a => a.Personal.Occupation.Flag == occ).ToHashSet();
        }

        /// <summary>
        /// The states are compared by their enum order, and a min above the max throws. The Social
        /// data of the first agent is used to test every pair.
        /// </summary>
        public static List<AgentWorldDataPair> OfRelationships<T>(this IEnumerable<T> agents, RelationshipStates minState,
            RelationshipStates maxState) where T : AgentWorldData {
            if (minState > maxState)
                throw new System.Exception("Can't get pairs of state - min must be lower than max");
            var agentList = agents.ToList();
            if (agentList.Count() < 2)
                return new List<AgentWorldDataPair>();
            var relDat = agentList.First().Controller.Social;
            return agentList.FilteredPairs((a1, a2) => relDat.IsRelationshipStateBetween(a1, a2, minState, maxState));
        }

        /// <summary>
        /// Builds every ordered pair of distinct agents, so both (a, b) and (b, a) are tested
        /// against cond. A null cond keeps them all. Distinct relies on AgentWorldDataPair's own
        /// equality to decide whether mirrored pairs merge.
        /// </summary>
        public static List<AgentWorldDataPair> FilteredPairs<T>(this IEnumerable<T> agents,
            System.Func<AgentWorldData, AgentWorldData, bool> cond) where T : AgentWorldData {
            var potentials = agents.ToList();
            if (potentials.Count() < 2)
                return new List<AgentWorldDataPair>();
            return (from a1 in potentials
                from a2 in potentials
                where a1 != a2 && (cond == null || cond(a1, a2))
                select new AgentWorldDataPair(a1, a2)).Distinct()
                .ToList();
        }

        /// <summary>
        /// Shift the relationship of all the agents in the group collectively.
        /// </summary>
        public static void AdjustRelationshipAmongGroup<T>(this IEnumerable<T> agents, int adjustment) where T : AgentWorldData {
            // With fewer than two agents there is no relationship to shift, so nothing happens.
            if (agents.Count() < 2) return;
            agents.First().Controller.Social.AdjustRelationshipAmongGroup(agents, adjustment);
        }

        /// <summary>
        /// Shift the relationship of the listed agents towards a focal agent. That focal agent can be in the list - it will be skipped.
        /// </summary>
        /// <param name="focalAgent">The agent which the set move towards.</param>
        public static void AdjustRelationshipsAroundAgent<T>(this IEnumerable<T> agents, T focalAgent, int adjustment) where T : AgentWorldData {
            // An empty group does nothing. Otherwise the first agent's Controller.Social does the
            // work.
            if (!agents.Any()) return;
            agents.First().Controller.Social.AdjustRelationshipsAroundAgent(agents, focalAgent, adjustment);
        }

        /// <summary>
        /// Shifts the relationship of one group with all of the other agents in a separate group.
        /// </summary>
        public static void AdjustRelationshipBetweenGroups<T>(this IEnumerable<T> thisGroup, IEnumerable<T> otherGroup, int adjustment) where T : AgentWorldData {
            // Both groups must be non-empty before the first agent's Social data is asked to
            // adjust.
            if (!thisGroup.Any()) return;
            if (!otherGroup.Any()) return;
            thisGroup.First().Controller.Social.AdjustRelationshipBetweenGroups(thisGroup, otherGroup, adjustment);
        }

        /// <summary>
        /// Throws on an empty group and on any agent without a Controller. These checks have to run
        /// before First().Controller is dereferenced.
        /// </summary>
        public static RelationshipStates GetAverageRelationshipsAsState<T>(this IEnumerable<T> agents) where T : AgentWorldData {
            if (!agents.Any())
                throw new System.Exception("Can't get average rel state - no agents supplied");
            // The message names only the agents whose Controller is null, via FullNames.
            if (agents.Any(a => a.Controller == null))
                throw new System.Exception("Trying parse relationships of agent group, but an agent isn't on the controller: " + agents.Where(a => a.Controller == null).FullNames());
            return agents.First().Controller.Social.GetAverageRelationshipsAsState(agents);
        }

        /// <summary>
        /// ToList takes a snapshot, so later modifier changes do not alter a result that has
        /// already been returned.
        /// </summary>
        public static IEnumerable<AgentWorldData> WithMod<T>(this IEnumerable<T> agents, Modifier.Flags mod) where T : AgentWorldData
            => agents.Where(a => a.Status.Modifiers.HasMod(mod)).ToList();

        /// <summary>
        /// A null argument selects the BOLD entry; any other value is looked up directly in
        /// Highlights.
        /// </summary>
        public static System.Collections.Generic.Tuple<string, string> GetPrefixAndSuffix(TextHighlights? highlight = null) {
            return (highlight == null) ? Highlights[TextHighlights.BOLD] : Highlights[(TextHighlights) highlight];
        }

        /// <summary>
        /// A sequence of exactly one agent is returned as it is, without the focal-agent or state
        /// test. Otherwise the focal agent is excluded and each state is read as
        /// GetRelationshipState(a, focalAgent).
        /// </summary>
        public static IEnumerable<AgentWorldData> OfRelationshipWith(this IEnumerable<AgentWorldData> agents, AgentWorldData focalAgent, RelationshipStates rel) {
            if (agents.Count() == 1)
                return agents;
            var relData = focalAgent.Controller.Social;
            return agents.Where(a => a != focalAgent && relData.GetRelationshipState(a, focalAgent) == rel);
        }

        /// <summary>
        /// Same as the single-state overload, but keeps an agent when its state with the focal
        /// agent is any of those in rels.
        /// </summary>
        public static IEnumerable<AgentWorldData> OfRelationshipWith(this IEnumerable<AgentWorldData> agents,
            AgentWorldData focalAgent, IEnumerable<RelationshipStates> rels)
        {
            if (agents.Count() == 1)
                return agents;
            var relData = focalAgent.Controller.Social;
            return agents.Where(a => a != focalAgent && rels.Contains(relData.GetRelationshipState(a, focalAgent)));
        }

        /// <summary>
        /// The states are compared by enum order, so this keeps agents whose state with the focal
        /// agent sits at or above rel. A single agent again passes through untested.
        /// </summary>
        public static IEnumerable<AgentWorldData> RelationshipEqualOrGreater(
            this IEnumerable<AgentWorldData> agents, AgentWorldData focalAgent, RelationshipStates rel) {
            if (agents.Count() == 1)
                return agents;
            var relData = focalAgent.Controller.Social;
            return agents.Where(a => a != focalAgent && relData.GetRelationshipState(a, focalAgent) >= rel);
        }

        /// <summary>
        /// Intersects the agents with each candidate set in turn. With no candidates the input
        /// comes back as a list, duplicates included; with at least one candidate, Intersect yields
        /// each agent only once.
        /// </summary>
        public static List<AgentWorldData> Intersections(this IEnumerable<AgentWorldData> agents, params IEnumerable<AgentWorldData>[] candidates)
        {
            return candidates.Aggregate(agents, (current, f) => current.Intersect(f)).ToList();
        }

        /// <summary>
        /// Counterpart of RelationshipEqualOrGreater, keeping states at or below rel by enum order
        /// and skipping the focal agent.
        /// </summary>
        public static IEnumerable<AgentWorldData> RelationshipEqualOrLess(
            this IEnumerable<AgentWorldData> agents, AgentWorldData focalAgent, RelationshipStates rel) {
            if (agents.Count() == 1)
                return agents;
            var relData = focalAgent.Controller.Social;
            return agents.Where(a => a != focalAgent && relData.GetRelationshipState(a, focalAgent) <= rel);
        }

    }
}
