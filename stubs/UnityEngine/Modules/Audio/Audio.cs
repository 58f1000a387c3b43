// Stand-in for UnityEngine.AudioSource, AudioClip, AudioListener and AudioLowPassFilter (engine audio module):
// settings are kept and playback position runs over unscaled time; no sound is output.
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }
    public enum AudioVelocityUpdateMode { Auto = 0, Fixed = 1, Dynamic = 2 }

    public static class AudioListener
    {
        static float globalVolume = 1f;

        /// <summary>The volume every source is scaled by, kept within 0..1.</summary>
        public static float volume
        {
            get { return globalVolume; }
            set { globalVolume = Mathf.Clamp01(value); }
        }
    }

    public sealed class AudioClip : Object
    {
        float[] data = new float[0];

        AudioClip() { }

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        /// <summary>Length in seconds.</summary>
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        /// <summary>A clip of lengthSamples samples per channel, silent until SetData fills it.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                data = new float[lengthSamples * channels],
            };
        }

        /// <summary>Writes interleaved samples starting at sample frame offsetSamples.</summary>
        public bool SetData(float[] source, int offsetSamples)
        {
            int start = offsetSamples * channels;
            if (source == null || start < 0 || start >= data.Length) return false;
            Array.Copy(source, 0, data, start, Math.Min(source.Length, data.Length - start));
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        AudioClip m_Clip;
        bool playing, paused;
        float position, startedAt;

        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public float dopplerLevel = 1f;
        public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
        public AudioVelocityUpdateMode velocityUpdateMode = AudioVelocityUpdateMode.Auto;

        public AudioClip clip
        {
            get { return m_Clip; }
            set { if (value != m_Clip) { Stop(); m_Clip = value; } }
        }

        float Elapsed { get { return playing && !paused ? (Time.unscaledTime - startedAt) * Mathf.Abs(pitch) : 0f; } }

        /// <summary>Playback position in seconds (wraps when looping).</summary>
        public float time
        {
            get
            {
                float len = m_Clip != null ? m_Clip.length : 0f;
                float t = position + Elapsed;
                if (len <= 0f) return 0f;
                return loop ? t % len : Mathf.Min(t, len);
            }
            set
            {
                position = Mathf.Max(0f, value);
                startedAt = Time.unscaledTime;
            }
        }

        /// <summary>True from Play until the clip's end (never ending while looping), Stop or Pause.</summary>
        public bool isPlaying
        {
            get
            {
                if (!playing || paused || m_Clip == null) return false;
                if (loop || position + Elapsed < m_Clip.length) return true;
                playing = false;
                position = 0f;
                return false;
            }
        }

        public void Play()
        {
            if (!paused) position = isPlaying ? 0f : position;
            playing = true;
            paused = false;
            startedAt = Time.unscaledTime;
        }

        public void Stop()
        {
            playing = paused = false;
            position = 0f;
        }

        public void Pause()
        {
            if (!isPlaying) return;
            position += Elapsed;
            paused = true;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            startedAt = Time.unscaledTime;
        }
    }

    public sealed class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
        /// <summary>Resonance Q (the engine's own spelling).</summary>
        public float lowpassResonaceQ = 1f;
    }
}
