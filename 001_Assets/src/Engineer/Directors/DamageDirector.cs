/*
 * Plays spark bursts and their sound, either from one of a set of emitters placed in the scene or
 * from a single world-space emitter that is moved to any point. In both paths the intensity is
 * clamped to 1–64 particles per burst.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Dalrolin.Unity;
using Dalrolin.Unity.Audio;
using DG.Tweening;

namespace Engineer.Directors
{
    public class DamageDirector : Singleton<DamageDirector>
    {
        #region Variables

        #region Camera

        [SerializeField]
        private Camera worldCamera;

        #endregion

        #region Sparks

        [CacheComponent]
        private SoundEmitter sfxEmitter;

        [SerializeField]
        private List<ParticleEmitter> sparkEmitters;
        private ParticleEmitter worldSparkEmitter;
        #endregion

        #endregion
    
        #region Public Static Methods

        // Misc
        public static void TriggerSparks(int intensity, int count = 1, bool playSounds = true)
        {
            // Out-of-range requests are clamped, not rejected. For example, intensity 100 with
            // count 0 emits one burst of 64 particles.
            intensity = Mathf.Clamp(intensity, 1, 64);
            count = Mathf.Max(1, count);

            while(count > 0)
            {
                // Each burst picks its emitter separately, so several bursts in one call can come
                // from the same emitter.
                var emitter = NumericUtilities.Random(Instance.sparkEmitters);
                emitter.Emit(intensity);

                if(playSounds)
                {
                    Instance.sfxEmitter.PlaySound("Sparks", 0.0f, 0.25f, emitter.transform, false);
                }

                count--;
            }
        }

        public static void TriggerDynamicSparks(Vector3 position, Vector3 targetPosition, int intensity, bool playSounds = true)
        {
            // On first use, a copy of the first scene emitter is made under the same parent. It is
            // switched to world space so particles already emitted stay in place when the emitter
            // is moved for a later call.
            if(Instance.worldSparkEmitter == null)
            {
                Instance.worldSparkEmitter = Instantiate(Instance.sparkEmitters[0]);
                Instance.worldSparkEmitter.transform.parent = Instance.sparkEmitters[0].transform.parent;
                Instance.worldSparkEmitter.useWorldSpace = true;
            }

            intensity = Mathf.Clamp(intensity, 1, 64);

            var emitter = Instance.worldSparkEmitter;

            emitter.transform.position = position;
            emitter.transform.LookAt(targetPosition);
            emitter.Emit(intensity);

            if(playSounds)
            {
                Instance.sfxEmitter.PlaySound("Sparks", 0.0f, 0.25f, emitter.transform, false);
            }
        }
        #endregion
    }
}
