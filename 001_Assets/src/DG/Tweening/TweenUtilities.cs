namespace DG.Tweening
{
    using System.Collections.Generic;

    /// <summary>
    /// The game's helpers for the tweens it keeps in fields and collections.
    /// </summary>
    public static class TweenUtilities
    {
        /// <summary>
        /// Kills the tween where it stands (no completion) and clears the field.
        /// </summary>
        public static void NullTween<T>(ref T tween) where T : Tween
        {
            if (tween != null)
            {
                tween.Kill();
                tween = null;
            }
        }

        /// <summary>
        /// Kills every tween of the collection and empties it.
        /// </summary>
        public static void ClearTweens<T>(this ICollection<T> tweens) where T : Tween
        {
            foreach (T tween in tweens)
            {
                if (tween != null)
                {
                    tween.Kill();
                }
            }
            tweens.Clear();
        }
    }
}
