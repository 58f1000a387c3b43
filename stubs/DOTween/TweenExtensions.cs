// Stand-in for DOTween (DG.Tweening): the settings, sequence-building and control extension methods
// (TweenSettingsExtensions, TweenExtensions) the game calls.
using System.Collections;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.active)
                t.ease = ease;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            if (t != null && t.active && t.parent == null)
            {
                t.loops = loops == 0 ? 1 : loops;
                t.loopType = loopType;
            }
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && t.active && !t.startupDone)
                t.delay = delay;
            return t;
        }

        public static T SetId<T>(this T t, object id) where T : Tween
        {
            if (t != null && t.active)
                t.id = id;
            return t;
        }

        /// <summary>With isIndependentUpdate the tween ignores Time.timeScale.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            if (t != null && t.active)
                t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
                t.onComplete = action;
            return t;
        }

        /// <summary>Called once when the tween is killed: after its completion, by Kill, or when its target is destroyed.</summary>
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
                t.onKill = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.active)
                t.onUpdate = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s != null && s.active && !s.startupDone)
                s.Insert(s.Duration, t);
            return s;
        }

        /// <summary>Inserts the tween at the start time of the last item added.</summary>
        public static Sequence Join(this Sequence s, Tween t)
        {
            if (s != null && s.active && !s.startupDone)
                s.Insert(s.LastInsertTime, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            if (s != null && s.active && !s.startupDone)
                s.DoAppendInterval(interval);
            return s;
        }

        public static Sequence AppendCallback(this Sequence s, TweenCallback callback)
        {
            if (s != null && s.active && !s.startupDone && callback != null)
                s.InsertCallback(s.Duration, callback);
            return s;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>Stops the tween (after sending it to its end when complete is true). Nested tweens are left to their sequence.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active || t.parent != null)
                return;
            if (complete)
            {
                t.Complete();
                if (!t.active)
                    return;
            }
            t.DoKill();
        }

        /// <summary>Sends the tween to its end and fires its completion; no effect with infinite loops.</summary>
        public static void Complete(this Tween t)
        {
            if (t == null || !t.active || t.parent != null || t.loops < 0 || t.isComplete)
                return;
            t.elapsedDelay = t.delay;
            t.GotoFull(t.FullDuration);
        }

        /// <summary>Holds the tween where it is until Play; a sequence not yet started can still be filled.</summary>
        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && t.active)
                t.isPlaying = false;
            return t;
        }

        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && t.active && !t.isComplete)
                t.isPlaying = true;
            return t;
        }

        public static bool IsActive(this Tween t)
        {
            return t != null && t.active;
        }

        /// <summary>Elapsed share (0..1) of the whole tween, or of the current loop when includeLoops is false.</summary>
        public static float ElapsedPercentage(this Tween t, bool includeLoops = true)
        {
            if (t == null || !t.active)
                return 0f;
            if (t.duration <= 0f)
                return t.isComplete ? 1f : 0f;
            if (includeLoops && t.loops > 0)
                return t.fullPosition / t.FullDuration;
            return t.position / t.duration;
        }

        /// <summary>Something a coroutine can yield: it waits while the tween is alive and not complete.</summary>
        public static IEnumerator WaitForCompletion(this Tween t)
        {
            while (t != null && t.active && !t.isComplete)
                yield return null;
        }
    }
}
