using System;
using UnityEngine;

namespace Dalrolin.Unity.UserInterface
{
    /// <inheritdoc />
    /// <summary>
    /// Represents and manages an array of <see cref="T:UnityEngine.ParticleSystem.Particle" /> to be used for game sprites.
    /// </summary>
    [RequireComponent(typeof(ParticleSystem))]
    public class ParticleSprites : MonoBehaviourBase
    {
        /// <summary>
        /// Constructs and initialises a new instance of the <see cref="ParticleSprites" /> class.
        /// </summary>
        public ParticleSprites()
        {
        }

        /// <summary>
        /// Represents a delegate that updates a sprite's data.
        /// </summary>
        /// <param name="sprite">The value to update.</param>
        public delegate void SpriteUpdateDelegate(ref SpriteData sprite);

        /// <summary>
        /// Contains all data for a given sprite.
        /// </summary>
        [Serializable]
        public struct SpriteData
        {
            /// <summary>
            /// The user-defined sprite tag.
            /// </summary>
            public string Tag;

            /// <summary>
            /// The position of the sprite.
            /// </summary>
            public Vector3 Position;
            
            /// <summary>
            /// Whether this sprite's position has been transformed.
            /// </summary>
            public bool PositionTransformed;

            /// <summary>
            /// The colour of the sprite.
            /// </summary>
            public Color Colour;

            /// <summary>
            /// The alpha component of the <see cref="Colour" />.
            /// </summary>
            public float Alpha;

            /// <summary>
            /// The size of the sprite.
            /// </summary>
            public float Size;

            /// <summary>
            /// A factor that modifies the apparent size of the sprite.
            /// </summary>
            public float SizeModifier;

            /// <summary>
            /// Constructs and initialises a new <see cref="SpriteData" /> structure.
            /// </summary>
            /// <param name="pos">The position of the sprite.</param>
            /// <param name="colour">The colour of the sprite.</param>
            /// <param name="size">The size of the sprite.</param>
            /// <param name="tag">An identifying tag for the sprite. Use null to specify no tag.</param>
            public SpriteData(Vector3 pos, Color colour, float size, string tag)
            {
                this.Position = pos;
                this.Colour = colour;
                this.Size = size;
                this.Tag = tag;
                this.Alpha = 1f;
                this.SizeModifier = 1f;
                this.PositionTransformed = false;
            }
        }

        /// <summary>
        /// Static and shared by every instance, so each instance overwrites it while updating; it
        /// holds no state between calls.
        /// </summary>
        private static ParticleSystem.Particle[] particles = new ParticleSystem.Particle[256];

        [CacheComponent]
        private ParticleSystem emitter;

        [SerializeField]
        private SpriteData[] spritePositions = new SpriteData[256];

        private int activeSpriteCount;
        private bool updateQueued;

        [SerializeField]
        private bool runTests;

        private const float Infinity = 100000f;

        private void OnValidate()
        {
            // Only runs in edit mode, so the inspector array is treated as fully active and pushed
            // to the particles on every edit.
            if (Application.isPlaying)
                return;

            activeSpriteCount = spritePositions.Length;
            UpdateSpriteParticles();

            if (runTests)
            {
                // The checkbox acts as a toggle button: it is reset at once and each tick flips
                // the repeating test between running and cancelled.
                runTests = false;

                if (Events.IsActionRunning(TestParticles))
                    Events.CancelAction(TestParticles, true);
                else
                    Events.ScheduleRepeatingActionByTime(TestParticles, 1e-5f);
            }
        }

        private void LateUpdate()
        {
            if (updateQueued)
            {
                updateQueued = false;
                UpdateSpriteParticles();
            }
        }

        private void TestParticles()
        {
            for (var i = 0; i < spritePositions.Length; i++)
            {
                var p = spritePositions[i];
                // Jitters x and y within plus or minus 5 and keeps z, writing the copy back since
                // the element is a struct.
                p.Position = new Vector3(Core.Rng.Range(-5f, 5f), Core.Rng.Range(-5f, 5f), p.Position.z);
                spritePositions[i] = p;
            }
        }

        private void InitialiseParticleSystem()
        {
            if (emitter == null)
                emitter = GetComponent<ParticleSystem>();
            emitter.Pause();
        }

        private void UpdateSpriteParticles()
        {
            InitialiseParticleSystem();

            // With no active sprites the system is cleared and no particles are written.
            if (activeSpriteCount == 0)
            {
                if (emitter.particleCount > 0)
                    emitter.Clear();
                return;
            }

            // Capping the system at the active count and emitting only the shortfall gives exactly
            // one particle per sprite, e.g. 10 existing and 25 wanted emits 15.
            emitter.maxParticles = activeSpriteCount;
            var particlesCount = emitter.particleCount;
            if (particlesCount < activeSpriteCount)
                emitter.Emit(activeSpriteCount - particlesCount);

            // The shared buffer only grows, never shrinks, so its length can exceed the particle
            // count and the trailing loop must mark those extra entries dead.
            if (particles.Length < emitter.particleCount)
                particles = new ParticleSystem.Particle[emitter.particleCount];
            emitter.GetParticles(particles);

            for (var i = 0; i < activeSpriteCount; i++)
            {
                var spriteData = spritePositions[i];
                var p = particles[i];

                p.lifetime = Infinity;
                p.axisOfRotation = Vector3.forward;
                // Rotation is re-randomised on every update, a quarter turn plus or minus 16
                // degrees, so sprites change angle whenever any sprite changes.
                p.rotation = Core.Rng.Range(0, 4) * 90f + Core.Rng.Range(-16f, 16f);
                p.position = spriteData.Position;

                var col = spriteData.Colour;
                // Alpha scales the colour's own alpha rather than replacing it, so a colour alpha
                // of 0.5 and an Alpha of 0.5 render at 0.25.
                col.a *= spriteData.Alpha;
                p.color = col;
                // Example: Size 2 with SizeModifier 1.5 draws at 3.
                p.size = spriteData.Size * spriteData.SizeModifier;

                particles[i] = p;
            }

            // Slots past the active count get a negative lifetime so they die on the next simulate
            // step, which shrinks the visible set when the sprite count drops.
            for (var i = activeSpriteCount; i < particles.Length; i++)
            {
                particles[i].lifetime = -1f;
            }

            emitter.SetParticles(particles, particles.Length);
            // One simulated second pushes the written particles to the renderer while the system
            // is paused; the lifetime of 100000 keeps live sprites from expiring.
            emitter.Simulate(1f, false, false);
        }

        public void GetSpriteData(ref SpriteData[] sprites)
        {
            // A caller's array is reused when large enough and replaced otherwise, which is why it
            // is passed by reference.
            if (sprites == null || sprites.Length < activeSpriteCount)
                sprites = new SpriteData[activeSpriteCount];
            Array.Copy(spritePositions, sprites, activeSpriteCount);
        }

        /// <summary>
        /// Updates the sprite data.
        /// </summary>
        /// <param name="sprites">The new sprite data.</param>
        /// <param name="spriteCount">The number of sprites in use.</param>
        public void SetSpriteData(SpriteData[] sprites, int spriteCount)
        {
            // The internal array only grows; a smaller count reuses it and leaves stale entries
            // beyond the active count.
            if (spritePositions.Length < spriteCount)
                spritePositions = new SpriteData[spriteCount];

            // The source array must hold at least spriteCount entries. The particle refresh is
            // deferred to LateUpdate, so several calls in a frame cost one update.
            Array.Copy(sprites, spritePositions, spriteCount);
            activeSpriteCount = spriteCount;
            updateQueued = true;
        }

        private void UpdateSpriteByReference(ref SpriteData sprite, string tag, SpriteUpdateDelegate action)
        {
            // A null or empty tag matches every sprite.
            if (string.IsNullOrEmpty(tag) || sprite.Tag == tag)
                action(ref sprite);
        }

        /// <summary>
        /// Apply an update method to the collection, optionally filtering by a tag value.
        /// </summary>
        /// <param name="tag">The tag to filter by. Use null to match all.</param>
        /// <param name="action">The update method to run on the collection.</param>
        public void ApplySpriteDataByTag(string tag, SpriteUpdateDelegate action)
        {
            for (var i = 0; i < activeSpriteCount; i++)
            {
                // Passing the element by reference lets the delegate edit the stored struct in
                // place without a copy.
                UpdateSpriteByReference(ref spritePositions[i], tag, action);
            }
            ForceSpriteUpdate();
        }

        /// <summary>
        /// Apply an update method to the collection, optionally filtering by a tag value.
        /// </summary>
        /// <param name="tag">The tag to filter by. Use null to match all.</param>
        /// <param name="action">The update method to run on the collection.</param>
        public void ApplySpriteDataByTag(string tag, Func<SpriteData, SpriteData> action)
        {
            for (var i = 0; i < activeSpriteCount; i++)
            {
                var p = spritePositions[i];
                if (string.IsNullOrEmpty(tag) || p.Tag == tag)
                    spritePositions[i] = action(p);
            }
            ForceSpriteUpdate();
        }

        /// <summary>
        /// Requests that sprites be updated immediately.
        /// </summary>
        public void ForceSpriteUpdate()
        {
            // Clearing the queued flag avoids a second redundant refresh in LateUpdate.
            updateQueued = false;
            UpdateSpriteParticles();
        }
    }
}
