using Assets.Scripts.WorldData.Templates.Scenarios;

namespace ZafehouseDiaries.Unity.Directors
{
    /// <summary>
    /// Names the directors give the kinds of scenario.
    /// </summary>
    public static class ScenarioDirector
    {
        public static class ScenarioLabel
        {
            /// <summary>
            /// A scenario made with the custom content tools carries none of the built-in labels.
            /// </summary>
            public const ScenarioTemplate.Labels Custom = ScenarioTemplate.Labels.NONE;
        }
    }
}
