using System;
using System.Data;
using Assets.Scripts.WorldData.Templates.Artifacts;
using Dalrolin.Data;

namespace Assets.Scripts.WorldData.Templates.Agents.Injuries
{
    /// <summary>
    /// A way to treat an injury: a supply with the component cures this share of the injury's
    /// health reduction, for the effect duration when it has one.
    /// </summary>
    public class InjuryTreatment
    {
        public ComponentTemplate.Flags Component { get; private set; }
        public float CurePercent { get; private set; }
        public TimeSpan? EffectDuration { get; private set; }

        public InjuryTreatment(DataRow r)
        {
            Component = (ComponentTemplate.Flags) r.GetEnum(typeof(ComponentTemplate.Flags), "component");
            CurePercent = r.GetAsPercent("cure_percent");
            // An empty effect_hours column means the treatment lasts.
            var hours = r.GetString("effect_hours");
            EffectDuration = string.IsNullOrEmpty(hours) ? (TimeSpan?) null : TimeSpan.FromHours(r.GetInt32("effect_hours"));
        }
    }
}
