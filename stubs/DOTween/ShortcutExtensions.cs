// Stand-in for DOTween (DG.Tweening): the DO... shortcut extensions the game calls on engine objects
// (ShortcutExtensions for Transform, Light, Camera and Material; ShortcutExtensions46 for the UI).
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Only Linear is defined here. DOTween also has curved path types such as CatmullRom.
    /// </summary>
    public enum PathType { Linear }

    public enum PathMode { Ignore, Full3D, TopDown2D, Sidescroller2D }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector(target, () => target.position, x => target.position = x, endValue, duration, snapping);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Vector(target, () => target.localPosition, x => target.localPosition = x, endValue, duration, snapping);
        }

        /// <summary>Rotates to the given euler angles by the shortest way on each axis.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            // There is no RotateMode argument, so every call turns the shortest way on each axis,
            // as DOTween's default RotateMode.Fast does. Modes such as FastBeyond360 are not
            // available.
            return Euler(target, () => target.eulerAngles, x => target.rotation = Quaternion.Euler(x), endValue, duration);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            return Euler(target, () => target.localEulerAngles, x => target.localRotation = Quaternion.Euler(x), endValue, duration);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            // Only the uniform float overload exists here. DOTween also has a Vector3 overload of
            // DOScale.
            return Vector(target, () => target.localScale, x => target.localScale = x, new Vector3(endValue, endValue, endValue), duration, false);
        }

        /// <summary>Shakes the local rotation around its start and settles back on it.</summary>
        public static Tweener DOShakeRotation(this Transform target, float duration, float strength = 90, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            var shake = Shake.Offsets(duration, strength, vibrato, randomness, fadeOut, false);
            var t = new ValueTweener<Vector3>(() => target.localEulerAngles, x => target.localRotation = Quaternion.Euler(x), Vector3.zero, duration,
                (start, end, p) => start + Shake.At(shake, p));
            t.ease = Ease.Linear;
            return Start(t, target);
        }

        /// <summary>Moves the local position along the waypoints (from the current position) at constant speed.</summary>
        public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType = PathType.Linear, PathMode pathMode = PathMode.Full3D)
        {
            // The pathType and pathMode arguments are ignored. Waypoints are always joined by
            // straight segments, which in DOTween is what PathType.Linear does.
            var points = new Vector3[path.Length + 1];
            Array.Copy(path, 0, points, 1, path.Length);
            return Start(new ValueTweener<Vector3>(() => target.localPosition, x => target.localPosition = x, Vector3.zero, duration,
                (start, end, p) => { points[0] = start; return PointOnPath(points, p); }), target);
        }

        public static Tweener DOIntensity(this Light target, float endValue, float duration)
        {
            return Start(new ValueTweener<float>(() => target.intensity, x => target.intensity = x, endValue, duration, Lerp), target);
        }

        public static Tweener DOFieldOfView(this Camera target, float endValue, float duration)
        {
            return Start(new ValueTweener<float>(() => target.fieldOfView, x => target.fieldOfView = x, endValue, duration, Lerp), target);
        }

        public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
        {
            return Start(new ValueTweener<float>(() => target.GetFloat(property), x => target.SetFloat(property, x), endValue, duration, Lerp), target);
        }

        /// <summary>Fades the alpha of the material's main colour.</summary>
        public static Tweener DOFade(this Material target, float endValue, float duration)
        {
            return Start(new ValueTweener<float>(() => target.color.a, x =>
            {
                var c = target.color;
                c.a = x;
                target.color = c;
            }, endValue, duration, Lerp), target);
        }

        internal static float Lerp(float a, float b, float t) => a + (b - a) * t;

        internal static Color LerpColor(Color a, Color b, float t) =>
            new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);

        internal static T Start<T>(T tween, object target) where T : Tween
        {
            tween.target = target;
            return DOTween.Add(tween);
        }

        internal static Tweener Vector(object target, Core.DOGetter<Vector3> getter, Core.DOSetter<Vector3> setter, Vector3 endValue, float duration, bool snapping)
        {
            return Start(new ValueTweener<Vector3>(getter, setter, endValue, duration, (a, b, t) =>
            {
                var v = a + (b - a) * t;
                return snapping ? new Vector3((float)Math.Round(v.x), (float)Math.Round(v.y), (float)Math.Round(v.z)) : v;
            }), target);
        }

        private static Tweener Euler(object target, Core.DOGetter<Vector3> getter, Core.DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return Start(new ValueTweener<Vector3>(getter, setter, endValue, duration, (a, b, t) =>
                a + new Vector3(DeltaAngle(a.x, b.x), DeltaAngle(a.y, b.y), DeltaAngle(a.z, b.z)) * t), target);
        }

        private static float DeltaAngle(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return d;
        }

        private static Vector3 PointOnPath(Vector3[] points, float t)
        {
            float total = 0f;
            for (int i = 1; i < points.Length; i++)
                total += (points[i] - points[i - 1]).magnitude;
            if (total <= 0f)
                return points[points.Length - 1];
            float d = Math.Max(0f, Math.Min(1f, t)) * total;
            for (int i = 1; i < points.Length; i++)
            {
                float len = (points[i] - points[i - 1]).magnitude;
                if (d <= len && len > 0f)
                    return points[i - 1] + (points[i] - points[i - 1]) * (d / len);
                d -= len;
            }
            return points[points.Length - 1];
        }
    }

    /// <summary>Random shake offsets: vibrato points per second, each turned from the last by up to
    /// 'randomness' degrees, shrinking to nothing at the end when fadeOut is set.</summary>
    internal static class Shake
    {
        private static readonly System.Random random = new System.Random();

        internal static Vector3[] Offsets(float duration, float strength, int vibrato, float randomness, bool fadeOut, bool flat)
        {
            int count = Math.Max(2, (int)(vibrato * duration));
            var offsets = new Vector3[count + 1];
            double angle = random.NextDouble() * 360.0;
            for (int i = 0; i < count; i++)
            {
                float amount = fadeOut ? strength * (1f - (float)i / count) : strength;
                angle += 180.0 + (random.NextDouble() * 2 - 1) * randomness;
                double rad = angle * Math.PI / 180.0;
                float z = flat ? 0f : (float)(random.NextDouble() * 2 - 1) * amount;
                offsets[i] = new Vector3((float)Math.Cos(rad) * amount, (float)Math.Sin(rad) * amount, z);
            }
            offsets[count] = Vector3.zero;
            return offsets;
        }

        internal static Vector3 At(Vector3[] offsets, float t)
        {
            float f = Math.Max(0f, Math.Min(1f, t)) * (offsets.Length - 1);
            int i = Math.Min(offsets.Length - 2, (int)f);
            return offsets[i] + (offsets[i + 1] - offsets[i]) * (f - i);
        }
    }

    public static class ShortcutExtensions46
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return ShortcutExtensions.Start(new ValueTweener<float>(() => target.alpha, x => target.alpha = x, endValue, duration, ShortcutExtensions.Lerp), target);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return ShortcutExtensions.Start(new ValueTweener<float>(() => target.color.a, x =>
            {
                var c = target.color;
                c.a = x;
                target.color = c;
            }, endValue, duration, ShortcutExtensions.Lerp), target);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return ShortcutExtensions.Start(new ValueTweener<Color>(() => target.color, x => target.color = x, endValue, duration, ShortcutExtensions.LerpColor), target);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration)
        {
            return ShortcutExtensions.Start(new ValueTweener<float>(() => target.fillAmount, x => target.fillAmount = x,
                Math.Max(0f, Math.Min(1f, endValue)), duration, ShortcutExtensions.Lerp), target);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return ShortcutExtensions.Start(new ValueTweener<Vector2>(() => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration, (a, b, t) =>
            {
                var v = a + (b - a) * t;
                return snapping ? new Vector2((float)Math.Round(v.x), (float)Math.Round(v.y)) : v;
            }), target);
        }

        /// <summary>Shakes the anchored position around its start and settles back on it.</summary>
        public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, float strength = 100, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            var shake = Shake.Offsets(duration, strength, vibrato, randomness, fadeOut, true);
            var t = new ValueTweener<Vector2>(() => target.anchoredPosition, x => target.anchoredPosition = x, Vector2.zero, duration, (start, end, p) =>
            {
                var o = Shake.At(shake, p);
                var v = new Vector2(start.x + o.x, start.y + o.y);
                return snapping ? new Vector2((float)Math.Round(v.x), (float)Math.Round(v.y)) : v;
            });
            t.ease = Ease.Linear;
            return ShortcutExtensions.Start(t, target);
        }
    }
}
