using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;

namespace Assets.Scripts.WorldData.Places.Data.Noise
{
    /// <summary>
    /// Noise made at a location, from 0 (none) to 1 (as loud as it gets). Zombies move towards
    /// what they hear; noise carries to nearby cells, weaker with distance, and dies down by itself.
    /// Survivors staying here make a little noise unless told to keep silent.
    /// </summary>
    public class NoiseData
    {
        public enum NoiseLevels
        {
            NONE,
            LOW,
            MEDIUM,
            HIGH,
            DEAFENING
        }

        /// <summary>
        /// Noise heard from survivors going about their business here.
        /// </summary>
        public const float SurvivorNoise = 0.2f;

        /// <summary>
        /// Each cell of distance divides the noise: a source of 1 is heard as 0.5 one cell away.
        /// Noise below Audible is not heard.
        /// </summary>
        private const float Audible = 0.05f;
        private const float DecayPerStep = 0.25f;

        private readonly Location _location;
        private bool _silentSurvivors;

        public float RawValue { get; private set; }

        public NoiseData(Location location)
        {
            _location = location;
        }

        public static NoiseLevels ConvertFloatToNoiseLevel(float noise)
        {
            if (noise <= 0f) return NoiseLevels.NONE;
            if (noise < 0.25f) return NoiseLevels.LOW;
            if (noise < 0.5f) return NoiseLevels.MEDIUM;
            if (noise < 0.75f) return NoiseLevels.HIGH;
            return NoiseLevels.DEAFENING;
        }

        public bool IsSilentMode()
        {
            return _silentSurvivors;
        }

        public void ToggleSilentSurvivors()
        {
            _silentSurvivors = !_silentSurvivors;
        }

        /// <summary>
        /// Makes at least this much noise here; a louder noise already going on is kept.
        /// </summary>
        public void SetNoise(float noise)
        {
            RawValue = Math.Max(RawValue, Clamp(noise));
        }

        /// <summary>
        /// Adds to the noise here; with clamp the result stays within 0..1.
        /// </summary>
        public void Adjust(float amount, bool clamp = false)
        {
            RawValue = clamp ? Clamp(RawValue + amount) : Math.Max(0f, RawValue + amount);
        }

        public void NaturalNoiseDecay()
        {
            RawValue = RawValue - DecayPerStep < Audible ? 0f : RawValue - DecayPerStep;
        }

        /// <summary>
        /// The noise of this location as it sounds from outside: its own noise, or the survivors
        /// inside when they aren't keeping silent.
        /// </summary>
        private float EmittedNoise
        {
            get
            {
                var survivors = !_silentSurvivors && _location.Agents.AgentsHere.Living().Any() ? SurvivorNoise : 0f;
                return Math.Max(RawValue, survivors);
            }
        }

        /// <summary>
        /// Every location whose noise can be heard here, with how loud it is heard (this location
        /// included).
        /// </summary>
        public Dictionary<Location, float> GetExternalNoiseSources()
        {
            var sources = new Dictionary<Location, float>();
            foreach (var loc in _location.Town.TownMap.AllLocations)
            {
                var emitted = loc.Noise.EmittedNoise;
                if (emitted <= 0f) continue;

                var heard = emitted / (1f + loc.Spatial.DistanceTo(_location.Spatial));
                if (heard >= Audible)
                {
                    sources.Add(loc, heard);
                }
            }
            return sources;
        }

        private static float Clamp(float value)
        {
            return Math.Max(0f, Math.Min(1f, value));
        }
    }
}
