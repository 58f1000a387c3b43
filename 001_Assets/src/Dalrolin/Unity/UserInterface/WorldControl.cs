namespace Dalrolin.Unity.UserInterface
{
    using System.Collections;
    using Entities;
    using UnityEngine;

    /// <summary>
    /// A clickable object of the 3D scene. On awake it gets a game entity
    /// (<see cref="WorldControlGameEntity"/>, unless a typed subclass binds its own). It can glow
    /// through its material's emission: <see cref="Glow"/> fades the emission to GlowIntensity of
    /// the glow colour, or back to none, over GlowTime; with GlowOnHover the pointer entering and
    /// leaving does that, unless SuppressGlowLogic is set. Presses are passed on to the
    /// <see cref="WorldControlInteractionScript"/> components of the object.
    /// </summary>
    public abstract class WorldControl : UserInterfaceObject
    {
        private const string EmissionProperty = "_EmissionColor";

        [SerializeField]
        private bool glowOnHover;

        [SerializeField]
        private float glowTime = 0.1f;

        [SerializeField]
        private float glowIntensity = 0.25f;

        [SerializeField]
        private Color glowColour = Color.white;

        private bool glow;
        private float glowLevel;
        private IEnumerator glowRoutine;

        public bool GlowOnHover
        {
            get { return glowOnHover; }
            set { glowOnHover = value; }
        }

        public float GlowTime
        {
            get { return glowTime; }
            set { glowTime = value; }
        }

        public float GlowIntensity
        {
            get { return glowIntensity; }
            set { glowIntensity = value; }
        }

        /// <summary>
        /// While set, hovering leaves the glow alone, so scripted emission is not overwritten.
        /// </summary>
        public bool SuppressGlowLogic { get; set; }

        public bool Glow
        {
            get { return glow; }
            set
            {
                if (glow == value)
                {
                    return;
                }
                glow = value;
                float target = value ? glowIntensity : 0f;
                if (isActiveAndEnabled)
                {
                    RestartCoroutine(ref glowRoutine, FadeGlow(target, glowTime));
                }
                else
                {
                    SetGlowLevel(target);
                }
            }
        }

        /// <summary>
        /// Removes the emission at once and ends any fade or flash.
        /// </summary>
        public void ClearGlowEmission()
        {
            StopAndNullCoroutine(ref glowRoutine);
            glow = false;
            glowLevel = 0f;
            if (HasPerMaterialProperty(EmissionProperty))
            {
                RemovePerMaterialProperty(EmissionProperty);
            }
        }

        /// <summary>
        /// Pulses the emission up to <paramref name="intensity"/> and back
        /// <paramref name="count"/> times, each pulse lasting <paramref name="duration"/>
        /// seconds, then returns to the current glow state.
        /// </summary>
        public void Flash(float intensity, float duration, int count)
        {
            if (isActiveAndEnabled)
            {
                RestartCoroutine(ref glowRoutine, DoFlash(intensity, duration, count));
            }
        }

        private IEnumerator DoFlash(float intensity, float duration, int count)
        {
            for (int i = 0; i < count; i++)
            {
                yield return FadeGlow(intensity, duration * 0.5f);
                yield return FadeGlow(0f, duration * 0.5f);
            }
            yield return FadeGlow(glow ? glowIntensity : 0f, glowTime);
        }

        private IEnumerator FadeGlow(float target, float duration)
        {
            float start = glowLevel;
            for (float t = 0f; t < duration; t += Time.deltaTime)
            {
                SetGlowLevel(Mathf.Lerp(start, target, t / duration));
                yield return null;
            }
            SetGlowLevel(target);
        }

        private void SetGlowLevel(float level)
        {
            glowLevel = level;
            if (level <= 0f)
            {
                if (HasPerMaterialProperty(EmissionProperty))
                {
                    RemovePerMaterialProperty(EmissionProperty);
                }
                return;
            }
            ApplyPerMaterialProperty(EmissionProperty, glowColour * level);
        }

        /// <summary>
        /// Gives the object a <see cref="WorldControlGameEntity"/> when it has no game entity.
        /// </summary>
        protected virtual void GenerateAndAttachGameEntity()
        {
            if (GetComponent<GameEntity>() == null)
            {
                gameObject.AddComponent<WorldControlGameEntity>();
            }
        }

        protected sealed override void OnUserInterfaceObjectAwake()
        {
            GenerateAndAttachGameEntity();
            OnWorldControlAwake();
        }

        protected sealed override void OnUserInterfaceObjectStart()
        {
            OnWorldControlStart();
        }

        protected virtual void OnWorldControlAwake()
        {
        }

        protected virtual void OnWorldControlStart()
        {
        }

        protected override void OnUserInterfaceObjectMouseEnter()
        {
            if (glowOnHover && !SuppressGlowLogic)
            {
                Glow = true;
            }
        }

        protected override void OnUserInterfaceObjectMouseExit()
        {
            if (glowOnHover && !SuppressGlowLogic)
            {
                Glow = false;
            }
        }

        protected override void OnUserInterfaceObjectMouseButtonDown(MouseInputState inputState)
        {
            foreach (var script in GetComponents<WorldControlInteractionScript>())
            {
                if (script.isActiveAndEnabled && script.IsInteractionValid())
                {
                    script.OnInteraction(this, inputState, null);
                }
            }
        }

        protected override void OnUserInterfaceObjectMouseButtonUp(MouseInputState inputState)
        {
            foreach (var script in GetComponents<WorldControlInteractionScript>())
            {
                if (script.isActiveAndEnabled && script.IsInteractionValid())
                {
                    script.OnInteractionMouseUp(this, inputState);
                }
            }
        }
    }
}
