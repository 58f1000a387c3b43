/*
 * Builds grouped injury phrases and picks singular or plural injury names by count.
 */
using System.Linq;
using Assets.Scripts.Utilities;
using Assets.Scripts.WorldData.Agents.Injuries;
using Assets.Scripts.WorldData.Templates.Agents.Injuries;

namespace Assets.Scripts.Extensions {

  /// <summary>
  /// Extension class for providing methods to Injury objects.
  /// </summary>
  public static class InjuryExtensions {
    /// <summary>
    /// Counts equal injuries together; a group larger than one uses its template's plural name,
    /// otherwise the injury's own name, joined with commas and "and".
    /// </summary>
    public static string GroupedString<T>(this System.Collections.Generic.IEnumerable<T> injuries) where T : Injury => injuries.CountByElement().Select((x) => x.Value > 1 ? x.Key.Template.PluralName : x.Key.Name).JoinAsString(",", "and");
    public static string SingleOrPlural(this InjuryTemplate injuryTemplate, int count) => count == 1 ? injuryTemplate.Name : injuryTemplate.PluralName;
    public static string SingleOrPlural(this Injury injury, int count) => SingleOrPlural(injury.Template, count);
  }
}
