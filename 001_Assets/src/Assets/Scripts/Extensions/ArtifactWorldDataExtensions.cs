/*
 * Turns collections of artifacts into count dictionaries and into readable phrases that list each
 * kind with its count. Artifacts with the accumulation property count as that property's value
 * rather than as one item each. GroupsAndCountsByTemplate and GroupsAndCounts build the count
 * dictionaries. The string methods pick a singular or plural name for each entry, can wrap it in
 * highlight text and put the count before it in digits or words. They then join the items with
 * commas and an optional final "and".
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Artifacts;
using Assets.Scripts.WorldData.Templates.Artifacts;

namespace Assets.Scripts.Extensions {

  /// <summary>
  /// Extension class for providing methods to ArtifactWorldData objects.
  /// </summary>
  public static class ArtifactWorldDataExtensions {
    /// <summary>
    /// Keys on template, so differently named artifacts of one template share an entry; a count of
    /// exactly 1 picks the template's Name, any other count its PluralName.
    /// </summary>
    public static string GroupsAndCountsAsStringByTemplate<T>(
      this IEnumerable<T> artifacts,
      bool digitsOnly = true,
      bool andConjunctions = true,
      bool highlight = false)
      where T : ArtifactWorldData
    {
      var groups = artifacts.GroupsAndCountsByTemplate();
      var totalCount = artifacts.Count(true);
      var stringItems = new List<string>();
      // The highlight prefix and suffix come from passing a null TextHighlights, and are applied
      // only when highlight is true.
      var prefixSuffix = AgentWorldDataExtensions.GetPrefixAndSuffix(
        default(AgentWorldDataExtensions.TextHighlights?));
      foreach (var kvp in groups) {
        var agentTypeString = kvp.Key.SingleOrPlural(kvp.Value).ToLower(
          kvp.Key.AlwaysCaps);
        if (highlight) {
          agentTypeString = agentTypeString.ToWrappedString(prefixSuffix);
        }
        // With digitsOnly the count stays numeric, so 3 becomes "3 " before the name; otherwise
        // DigitToWord spells it out.
        if (digitsOnly) {
          stringItems.Add(kvp.Value + " " + agentTypeString);
        }
        else {
          stringItems.Add(StringUtilities.DigitToWord(kvp.Value) + " "
            + agentTypeString);
        }
      }
      // Without conjunctions the items are joined by commas alone; otherwise "and" is also passed
      // to JoinAsString.
      if (!andConjunctions) {
        return stringItems.JoinAsString(",");
      }

      return stringItems.JoinAsString(",", "and");
    }

    /// <summary>
    /// Keys on artifact name, so each entry's text comes from the first artifact in its group,
    /// lower-cased unless its template is AlwaysCaps.
    /// </summary>
    public static string GroupsAndCountsAsString<T>(
      this IEnumerable<T> artifacts,
      bool digitsOnly = true,
      bool casualCount = false,
      bool andConjunctions = true,
      bool highlight = false)
      where T : ArtifactWorldData
    {
      var groups = artifacts.GroupsAndCounts();
      var stringItems = new List<string>();
      var prefixSuffix = AgentWorldDataExtensions.GetPrefixAndSuffix(
        default(AgentWorldDataExtensions.TextHighlights?));
      foreach (var kvp in groups) {
        var agentTypeString = kvp.Key.SingleOrPlural(kvp.Value, true);
        if (highlight) {
          agentTypeString = agentTypeString.ToWrappedString(prefixSuffix);
        }
        // digitsOnly takes precedence, so casualCount matters only when digitsOnly is false; both
        // word forms are told whether the name starts with a vowel.
        if (digitsOnly) {
          stringItems.Add(kvp.Value + " " + agentTypeString);
        }
        else if (casualCount) {
          stringItems.Add(
            StringUtilities.DigitToWordApproximate(kvp.Value,
              agentTypeString.StartsWithVowel()) + " " + agentTypeString);
        }
        else {
          stringItems.Add(StringUtilities.DigitToWord(kvp.Value,
            startsWithVowel: agentTypeString.StartsWithVowel()) + " "
            + agentTypeString);
        }
      }
      if (!andConjunctions) {
        return stringItems.JoinAsString(",");
      }

      return stringItems.JoinAsString(",", "and");
    }

    /// <summary>
    /// Uses the plural name when a group holds more than one artifact and the singular name
    /// otherwise; the counts themselves are left out of the text.
    /// </summary>
    public static string GroupsAndPlurals<T>(this IEnumerable<T> artifacts)
      where T : ArtifactWorldData => artifacts.GroupsAndCounts().Select(
      (x) => x.Value > 1 ? x.Key.PluralName : x.Key.Name).JoinAsString(",",
      "and");

    /// <summary>
    /// Each plain artifact adds 1 to its template's count, while each accumulator adds its
    /// accumulation value. Two plain artifacts of template A and an accumulator of template B
    /// holding 50 give {A: 2, B: 50}; another B accumulator holding 5 raises B to 55.
    /// </summary>
    public static Dictionary<ArtifactTemplate, int> GroupsAndCountsByTemplate<T>(
      this IEnumerable<T> artifacts)
      where T : ArtifactWorldData
    {
      var artifactsToGroup = new List<ArtifactWorldData>();
      // Don't group all accumulators together.
      var accumulators = new List<ArtifactWorldData>();
      foreach (var artifact in artifacts) {
        if (artifact.HasProperty(ComponentTemplate.Flags.ACCUMULATION)) {
          accumulators.Add(artifact);
        }
        else {
          artifactsToGroup.Add(artifact);
        }
      }
      var groups = artifactsToGroup.Select(a => a.Template).CountByElement();
      foreach (var artifact in accumulators) {
        // An accumulator whose template has no plain artifacts starts that entry at 0 before its
        // value is added.
        if (!groups.ContainsKey(artifact.Template)) {
          groups.Add(artifact.Template, 0);
        }
        groups[artifact.Template] += artifact.GetPropertyValue(
          ComponentTemplate.Flags.ACCUMULATION);
      }
      return groups;
    }

    /// <summary>
    /// Plain artifacts are grouped by Name, and each group is keyed by its first member.
    /// Accumulators then merge into the first entry whose key shares their template, so a plain
    /// group of that template absorbs them. If there is no such entry, the accumulator itself
    /// becomes a key starting at 0, and later accumulators of that template add to it.
    /// </summary>
    public static Dictionary<ArtifactWorldData, int> GroupsAndCounts<T>(
      this IEnumerable<T> artifacts)
      where T : ArtifactWorldData
    {
      var artifactsToGroup = new List<ArtifactWorldData>();
      // Don't group all accumulators together.
      var accumulators = new List<ArtifactWorldData>();
      foreach (var artifact in artifacts) {
        if (artifact.HasProperty(ComponentTemplate.Flags.ACCUMULATION)) {
          accumulators.Add(artifact);
        }
        else {
          artifactsToGroup.Add(artifact);
        }
      }
      var groups = artifactsToGroup.GroupBy(a => a.Name).Select(
        grp => grp).ToDictionary(x => x.FirstOrDefault(), x => x.Count());
      foreach (var artifact in accumulators) {
        var kvp = groups.FirstOrDefault(x => x.Key.Template == artifact.Template);
        ArtifactWorldData artifactInDict;
        // FirstOrDefault returns a default pair with a null key when nothing matches. Comparing
        // against that default detects the miss, because Dictionary keys are never null.
        if (kvp.Equals(default(KeyValuePair<ArtifactWorldData, int>))) {
          artifactInDict = artifact;
          groups.Add(artifact, 0);
        }
        else {
          artifactInDict = kvp.Key;
        }
        groups[artifactInDict] += artifact.GetPropertyValue(
          ComponentTemplate.Flags.ACCUMULATION);
      }
      return groups;
    }

    /// <summary>
    /// Plain artifacts count 1 each and accumulators count their accumulation value, so two plain
    /// artifacts plus an accumulator holding 30 give 32.
    /// </summary>
    public static int Count<T>(this IEnumerable<T> artifacts, bool aggregateAccumulators)
      where T : ArtifactWorldData
    {
      var count = 0;
      foreach (var artifact in artifacts) {
        if (artifact.HasProperty(ComponentTemplate.Flags.ACCUMULATION)) {
          count += artifact.GetPropertyValue(ComponentTemplate.Flags.ACCUMULATION);
        }
        else {
          ++count;
        }
      }
      return count;
    }

    /// <summary>
    /// A modified artifact gets its modified prefix and a space before the unmodified name.
    /// </summary>
    public static string SingleOrPlural(this ArtifactWorldData artifact,
      int count,
      bool tryForLowerCase)
    {
      var prefix = artifact.IsModified
        ? artifact.ModifiedPrefix + " "
        : "";
      // Only a count of exactly 1 is singular; 0 and larger counts use the plural name.
      var name = count == 1
        ? artifact.UnmodifiedName
        : artifact.UnmodifiedPluralName;
      // Lower-casing also covers the prefix, and it is skipped when the template is AlwaysCaps.
      return tryForLowerCase && !artifact.Template.AlwaysCaps
        ? (prefix + name).ToLower()
        : prefix + name;
    }

    /// <summary>
    /// Count 1 gives Name; any other count, including 0, gives PluralName.
    /// </summary>
    public static string SingleOrPlural(this ArtifactTemplate artifactTemplate,
      int count)
      => count == 1 ? artifactTemplate.Name : artifactTemplate.PluralName;
  }
}
