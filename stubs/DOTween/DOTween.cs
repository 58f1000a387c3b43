// Stand-in for DOTween (DG.Tweening): the DOTween entry class, the eases and the hidden updater that
// advances every running tween once per frame of the engine stand-in's loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    using DG.Tweening.Core;

    /// <summary>
    /// The enum ends with the bounce eases. DOTween also has Flash, InFlash, OutFlash and
    /// InOutFlash, which this stub does not define.
    /// </summary>
    public enum Ease
    {
        Unset, Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart,
        InQuint, OutQuint, InOutQuint,
        InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic,
        InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce
    }

    public static class DOTween
    {
        internal const Ease DefaultEase = Ease.OutQuad;

        private static readonly List<Tween> running = new List<Tween>();
        private static DOTweenComponent updater;

        public static Sequence Sequence()
        {
            var s = new Sequence();
            Add(s);
            return s;
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Add(new ValueTweener<float>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));
        }

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Add(new ValueTweener<Vector3>(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t));
        }

        internal static T Add<T>(T t) where T : Tween
        {
            if (updater == null)
            {
                // A destroyed updater means the engine was reset: tweens of the old session go too.
                if ((object)updater != null)
                    running.Clear();
                var go = new GameObject("[DOTween]");
                updater = go.AddComponent<DOTweenComponent>();
                UnityEngine.Object.DontDestroyOnLoad(go);
            }
            running.Add(t);
            return t;
        }

        internal static void Remove(Tween t)
        {
            running.Remove(t);
        }

        /// <summary>Advances every running root tween; called once per frame by the hidden updater.</summary>
        internal static void Update(float deltaTime, float unscaledDeltaTime)
        {
            if (running.Count == 0)
                return;
            foreach (var t in running.ToArray())
            {
                if (!t.active || t.parent != null)
                    continue;
                if (t.IsTargetDestroyed)
                {
                    t.DoKill();
                    continue;
                }
                // This stub has no global DOTween.timeScale. Each frame's step is scaled only by
                // the tween's own timeScale, where DOTween also multiplies by its global
                // timeScale.
                t.Advance((t.isIndependentUpdate ? unscaledDeltaTime : deltaTime) * t.timeScale);
            }
        }
    }

    /// <summary>The hidden object that updates tweens each frame (made on first use, kept across loads).</summary>
    internal sealed class DOTweenComponent : MonoBehaviour
    {
        private void Update()
        {
            DOTween.Update(Time.deltaTime, Time.unscaledDeltaTime);
        }
    }

    /// <summary>Easing equations (Robert Penner's): eased 0..1 progress of time over duration.</summary>
    internal static class EaseManager
    {
        /// <summary>
        /// The Back eases always use this fixed overshoot, which is DOTween's default. In DOTween a
        /// tween can pass its own overshoot through SetEase.
        /// </summary>
        private const float Overshoot = 1.70158f;

        internal static float Evaluate(Ease ease, float time, float duration)
        {
            if (duration <= 0f)
                return 1f;
            float t = Math.Max(0f, Math.Min(1f, time / duration));
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return -((float)Math.Cos(Math.PI * t) - 1f) / 2f;
                case Ease.InQuad: return In(t, 2);
                case Ease.OutQuad: case Ease.Unset: return Out(t, 2);
                case Ease.InOutQuad: return InOut(t, 2);
                case Ease.InCubic: return In(t, 3);
                case Ease.OutCubic: return Out(t, 3);
                case Ease.InOutCubic: return InOut(t, 3);
                case Ease.InQuart: return In(t, 4);
                case Ease.OutQuart: return Out(t, 4);
                case Ease.InOutQuart: return InOut(t, 4);
                case Ease.InQuint: return In(t, 5);
                case Ease.OutQuint: return Out(t, 5);
                case Ease.InOutQuint: return InOut(t, 5);
                case Ease.InExpo: return t == 0f ? 0f : (float)Math.Pow(2, 10 * t - 10);
                case Ease.OutExpo: return t == 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
                case Ease.InOutExpo:
                    if (t == 0f || t == 1f) return t;
                    return t < 0.5f ? (float)Math.Pow(2, 20 * t - 10) / 2f : (2f - (float)Math.Pow(2, -20 * t + 10)) / 2f;
                case Ease.InCirc: return 1f - (float)Math.Sqrt(1 - t * t);
                case Ease.OutCirc: return (float)Math.Sqrt(1 - (t - 1) * (t - 1));
                case Ease.InOutCirc:
                    return t < 0.5f ? (1f - (float)Math.Sqrt(1 - 4 * t * t)) / 2f : ((float)Math.Sqrt(1 - Math.Pow(-2 * t + 2, 2)) + 1f) / 2f;
                case Ease.InElastic:
                    if (t == 0f || t == 1f) return t;
                    return -(float)(Math.Pow(2, 10 * t - 10) * Math.Sin((10 * t - 10.75) * (2 * Math.PI / 3)));
                case Ease.OutElastic:
                    if (t == 0f || t == 1f) return t;
                    return (float)(Math.Pow(2, -10 * t) * Math.Sin((10 * t - 0.75) * (2 * Math.PI / 3))) + 1f;
                case Ease.InOutElastic:
                    if (t == 0f || t == 1f) return t;
                    double c5 = 2 * Math.PI / 4.5;
                    return t < 0.5f
                        ? -(float)(Math.Pow(2, 20 * t - 10) * Math.Sin((20 * t - 11.125) * c5)) / 2f
                        : (float)(Math.Pow(2, -20 * t + 10) * Math.Sin((20 * t - 11.125) * c5)) / 2f + 1f;
                case Ease.InBack: return (Overshoot + 1f) * t * t * t - Overshoot * t * t;
                case Ease.OutBack: return 1f + (Overshoot + 1f) * (t - 1) * (t - 1) * (t - 1) + Overshoot * (t - 1) * (t - 1);
                case Ease.InOutBack:
                    float c2 = Overshoot * 1.525f;
                    return t < 0.5f
                        ? (4 * t * t * ((c2 + 1) * 2 * t - c2)) / 2f
                        : ((2 * t - 2) * (2 * t - 2) * ((c2 + 1) * (t * 2 - 2) + c2) + 2) / 2f;
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - OutBounce(1f - 2 * t)) / 2f : (1f + OutBounce(2 * t - 1)) / 2f;
            }
            return t;
        }

        private static float In(float t, int n) => (float)Math.Pow(t, n);
        private static float Out(float t, int n) => 1f - (float)Math.Pow(1 - t, n);
        private static float InOut(float t, int n) => t < 0.5f ? (float)(Math.Pow(2, n - 1) * Math.Pow(t, n)) : 1f - (float)Math.Pow(-2 * t + 2, n) / 2f;

        private static float OutBounce(float t)
        {
            const float n1 = 7.5625f, d1 = 2.75f;
            if (t < 1 / d1) return n1 * t * t;
            if (t < 2 / d1) { t -= 1.5f / d1; return n1 * t * t + 0.75f; }
            if (t < 2.5 / d1) { t -= 2.25f / d1; return n1 * t * t + 0.9375f; }
            t -= 2.625f / d1;
            return n1 * t * t + 0.984375f;
        }
    }
}
