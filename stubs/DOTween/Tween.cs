// Stand-in for DOTween (DG.Tweening): the tween, tweener and sequence classes. Tweens run for real
// over the engine stand-in's frame time, driven by a hidden MonoBehaviour (see DOTween.cs).
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum LoopType { Restart, Yoyo, Incremental }

    /// <summary>Base of tweeners and sequences: timing, loops, ease and callbacks.</summary>
    public abstract class Tween
    {
        public object id;
        internal object target;
        public float timeScale = 1f;

        /// <summary>
        /// Only update, complete and kill callbacks exist here. DOTween also has OnStart, OnPlay,
        /// OnPause, OnRewind and OnStepComplete, none of which this stub has or fires.
        /// </summary>
        internal TweenCallback onUpdate, onComplete, onKill;
        internal float delay, elapsedDelay, duration;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = DOTween.DefaultEase;
        internal bool autoKill = true, isIndependentUpdate, isPlaying = true;
        internal bool active = true, isComplete, startupDone;
        internal int completedLoops;
        internal float position, fullPosition;
        internal Sequence parent;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : duration * loops;

        /// <summary>Captures start values; called once, when the tween first renders.</summary>
        internal abstract void Startup();

        /// <summary>Applies the tween at position pos (0..duration) of loop loopIndex.</summary>
        internal abstract void Render(int loopIndex, float pos);

        /// <summary>Called when a new loop begins (sequences rewind their contents).</summary>
        internal virtual void OnLoopRestart() { }

        internal virtual void ResetState()
        {
            completedLoops = 0;
            position = fullPosition = 0f;
            isComplete = false;
        }

        internal bool IsTargetDestroyed => target is UnityEngine.Object o && o == null;

        /// <summary>Advances a root tween by dt seconds (delay first).</summary>
        internal void Advance(float dt)
        {
            if (!active || !isPlaying)
                return;
            if (elapsedDelay < delay)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay)
                    return;
                dt = elapsedDelay - delay;
            }
            GotoFull(fullPosition + dt);
        }

        /// <summary>Moves forward to full position 'to' (over all loops), firing step and end callbacks.</summary>
        internal void GotoFull(float to)
        {
            if (!startupDone)
            {
                startupDone = true;
                Startup();
            }
            bool completes = loops >= 0 && to >= FullDuration;
            if (completes)
                to = FullDuration;
            int loopCount = loops < 0 ? int.MaxValue : loops;
            while (duration > 0f && completedLoops + 1 < loopCount && to >= (completedLoops + 1) * duration)
            {
                Render(completedLoops, duration);
                completedLoops++;
                if (!active)
                    return;
                // When a loop ends, DOTween fires OnStepComplete, but no step callback runs here.
                // Only onUpdate and onComplete run, and only at the final render.
                OnLoopRestart();
            }
            fullPosition = to;
            if (completes)
            {
                completedLoops = loops;
                position = duration;
                Render(Math.Max(0, loops - 1), duration);
                isComplete = true;
                isPlaying = false;
                onUpdate?.Invoke();
                onComplete?.Invoke();
                if (autoKill && parent == null)
                    DoKill();
                return;
            }
            position = duration > 0f ? to - completedLoops * duration : 0f;
            Render(completedLoops, position);
            onUpdate?.Invoke();
        }

        /// <summary>Eased 0..1 progress of pos inside loop loopIndex (Yoyo plays odd loops backwards).</summary>
        internal float EasedProgress(int loopIndex, float pos)
        {
            if (loopType == LoopType.Yoyo && (loopIndex & 1) == 1)
                pos = duration - pos;
            return EaseManager.Evaluate(ease, pos, duration);
        }

        /// <summary>Ends the tween for good; its kill callback runs, as it does after its completion.</summary>
        internal virtual void DoKill()
        {
            active = false;
            isPlaying = false;
            DOTween.Remove(this);
            onKill?.Invoke();
        }
    }

    /// <summary>A tween that drives one value from its current value to an end value.</summary>
    public abstract class Tweener : Tween
    {
    }

    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly Core.DOGetter<T> getter;
        private readonly Core.DOSetter<T> setter;
        private readonly T endValue;
        private readonly Func<T, T, float, T> lerp;
        private T startValue;

        internal ValueTweener(Core.DOGetter<T> getter, Core.DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
        }

        internal override void Startup()
        {
            if (!IsTargetDestroyed)
                startValue = getter();
        }

        internal override void Render(int loopIndex, float pos)
        {
            if (IsTargetDestroyed)
                return;
            float t = EasedProgress(loopIndex, pos);
            if (loopType == LoopType.Incremental)
                t += loopIndex;
            setter(lerp(startValue, endValue, t));
        }
    }

    /// <summary>A timeline of tweens, intervals and callbacks played as one tween.</summary>
    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        private readonly List<Item> items = new List<Item>();
        private float lastInsertTime, renderedPos;

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        internal void Insert(float at, Tween t)
        {
            if (t == null || t.parent != null)
                return;
            DOTween.Remove(t);
            at += t.delay;
            t.parent = this;
            t.autoKill = false;
            t.delay = t.elapsedDelay = 0f;
            if (t.loops < 0)
                t.loops = 1;
            lastInsertTime = at;
            AddItem(new Item { at = at, tween = t });
            duration = Math.Max(duration, at + t.FullDuration);
        }

        internal void InsertCallback(float at, TweenCallback callback)
        {
            lastInsertTime = at;
            AddItem(new Item { at = at, callback = callback });
            duration = Math.Max(duration, at);
        }

        internal void DoAppendInterval(float interval)
        {
            lastInsertTime = duration;
            duration += interval;
        }

        internal float Duration => duration;
        internal float LastInsertTime => lastInsertTime;

        private void AddItem(Item item)
        {
            // Kept sorted by start time; equal times keep insertion order.
            int i = items.Count;
            while (i > 0 && items[i - 1].at > item.at)
                i--;
            items.Insert(i, item);
        }

        internal override void Startup() { }

        internal override void Render(int loopIndex, float pos)
        {
            float p = duration > 0f ? EasedProgress(loopIndex, pos) * duration : 0f;
            p = Math.Max(0f, Math.Min(duration, p));
            if (p < renderedPos)
            {
                // Going back (Yoyo loops): rewind the nested tweens, last first, without callbacks.
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    var item = items[i];
                    if (item.tween == null || !item.tween.startupDone || item.at + item.tween.FullDuration <= p)
                        continue;
                    float local = Math.Max(0f, p - item.at);
                    item.tween.ResetState();
                    int loop = item.tween.duration > 0f ? Math.Min(item.tween.loops - 1, (int)(local / item.tween.duration)) : 0;
                    item.tween.Render(loop, local - loop * item.tween.duration);
                }
                renderedPos = p;
                return;
            }
            renderedPos = p;
            for (int i = 0; i < items.Count && active; i++)
            {
                var item = items[i];
                if (item.at > p)
                    break;
                if (item.callback != null)
                {
                    if (!item.fired)
                    {
                        item.fired = true;
                        item.callback();
                    }
                }
                else if (!item.tween.isComplete && item.tween.active)
                    item.tween.GotoFull(p - item.at);
            }
        }

        internal override void OnLoopRestart()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                var item = items[i];
                item.fired = false;
                if (item.tween != null)
                {
                    item.tween.ResetState();
                    if (item.tween.startupDone)
                        item.tween.Render(0, 0f);
                }
            }
            renderedPos = 0f;
        }

        internal override void ResetState()
        {
            base.ResetState();
            OnLoopRestart();
        }

        internal override void DoKill()
        {
            base.DoKill();
            foreach (var item in items)
                if (item.tween != null)
                    item.tween.active = false;
        }
    }
}
