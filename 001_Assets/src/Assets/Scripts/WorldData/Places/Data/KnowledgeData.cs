using System;
using System.Linq;

namespace Assets.Scripts.WorldData.Places.Data
{
    /// <summary>
    /// What the survivors know of a place, from 0 (nothing) to 1 (seen just now). Spotting,
    /// investigating and being there raise it; it fades every phase, faster in bad weather.
    /// </summary>
    public class KnowledgeData
    {
        private readonly PlaceData _place;
        private float _knowledge;

        public DateTime? LastUpdated { get; private set; }

        /// <summary>
        /// How fresh the knowledge still is: 1 right after the place was seen, falling as it fades.
        /// </summary>
        public float FreshnessPercent { get { return _knowledge; } }

        public KnowledgeData(PlaceData place)
        {
            _place = place;
        }

        public float CalculateKnowledge()
        {
            return _knowledge;
        }

        /// <summary>
        /// Sets the knowledge (clamped to 0..1), for the place's children too when asked; the time
        /// of the update is kept unless updateTime is false.
        /// </summary>
        public void SetKnowledge(float value, DateTime time, bool includeChildren = false, bool updateTime = true)
        {
            _knowledge = Math.Max(0f, Math.Min(1f, value));
            if (updateTime)
            {
                LastUpdated = time;
            }

            if (!includeChildren) return;
            foreach (var child in _place.Hierarchy.Children)
            {
                child.Knowledge.SetKnowledge(value, time, true, updateTime);
            }
        }

        public void AdjustKnowledge(float amount, DateTime time, bool includeChildren = false)
        {
            SetKnowledge(_knowledge + amount, time);

            if (!includeChildren) return;
            foreach (var child in _place.Hierarchy.Children)
            {
                child.Knowledge.AdjustKnowledge(amount, time, true);
            }
        }

        /// <summary>
        /// Lets knowledge of this place and everything in it fade by the (negative) amount; the
        /// time of the last sighting is kept.
        /// </summary>
        public void Degrade(DateTime time, float amount)
        {
            _knowledge = Math.Max(0f, Math.Min(1f, _knowledge + amount));
            foreach (var child in _place.Hierarchy.Children.ToList())
            {
                child.Knowledge.Degrade(time, amount);
            }
        }
    }
}
