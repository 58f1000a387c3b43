// Stand-in for UnityEngine.ParticleSystem and the legacy ParticleEmitter (engine particle
// module): particles are kept, emitted and aged by Simulate; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            /// <summary>Seconds left to live.</summary>
            public float lifetime { get; set; }
            public float startLifetime { get; set; }
            public float size { get; set; }
            public float rotation { get; set; }
            public Vector3 axisOfRotation { get; set; }
            public Color32 color { get; set; }
        }

        readonly List<Particle> particles = new List<Particle>();

        public int maxParticles { get; set; } = 1000;
        const float startLifetime = 5f;
        public bool isPaused { get; private set; }

        public int particleCount { get { return particles.Count; } }

        /// <summary>Emits count new particles at the system's position, up to maxParticles.</summary>
        public void Emit(int count)
        {
            for (int i = 0; i < count && particles.Count < maxParticles; i++)
                particles.Add(new Particle
                {
                    position = transform.position,
                    lifetime = startLifetime,
                    startLifetime = startLifetime,
                    size = 1f,
                    color = new Color32(255, 255, 255, 255),
                    axisOfRotation = Vector3.forward,
                });
        }

        public int GetParticles(Particle[] buffer)
        {
            int n = Math.Min(buffer.Length, particles.Count);
            particles.CopyTo(0, buffer, 0, n);
            return n;
        }

        /// <summary>Replaces the live particles with the first size entries of the buffer.</summary>
        public void SetParticles(Particle[] buffer, int size)
        {
            particles.Clear();
            for (int i = 0; i < size && i < buffer.Length && particles.Count < maxParticles; i++)
                particles.Add(buffer[i]);
        }

        public void Clear() { particles.Clear(); }

        public void Pause() { isPaused = true; }

        /// <summary>Advances the particles by t seconds: they move, age and die when their lifetime runs out; the system is left paused.</summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true)
        {
            if (restart) particles.Clear();
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                var p = particles[i];
                p.lifetime -= t;
                p.position += p.velocity * t;
                if (p.lifetime <= 0f) particles.RemoveAt(i);
                else particles[i] = p;
            }
            isPaused = true;
        }
    }

    /// <summary>The legacy particle emitter: keeps its settings; emitted particles would only be drawn, so none are kept.</summary>
    public sealed class ParticleEmitter : Component
    {
        public float minEmission { get; set; } = 50f;
        public float maxEmission { get; set; } = 50f;
        public bool useWorldSpace { get; set; }
        public void Emit(int count)
        {
        }
    }
}
