namespace Dalrolin.Unity
{
    using System.Collections;
    using UnityEngine;

    public static class Coroutines
    {
        /// <summary>
        /// Yields for a randomized amount of seconds based on the parameters.
        /// </summary>
        /// <param name="minSeconds">Minimum number of seconds to yield.</param>
        /// <param name="maxSeconds">Maximum number of seconds to yield.</param>
        /// <returns>A YieldInstruction for Unity to yield by.</returns>
        public static YieldInstruction WaitForVariableSeconds(float minSeconds, float maxSeconds)
        {
            // With float arguments, Random.Range can return either bound, so the wait lies
            // anywhere from min to max inclusive.
            return new WaitForSeconds(UnityEngine.Random.Range(minSeconds, maxSeconds));
        }

        /// <summary>
        /// Yields for a randomized amount of seconds based on the parameters.
        /// </summary>
        /// <param name="range">Vector representing the Min and Max range.</param>
        /// <returns>A YieldInstruction for Unity to yield by.</returns>
        public static YieldInstruction WaitForVariableSeconds(Vector2 range)
        {
            return new WaitForSeconds(UnityEngine.Random.Range(range.x, range.y));
        }

        private static IEnumerator WaitForRealSecondsCoroutine(float seconds)
        {
            // Uses unscaled time so the wait still finishes while timeScale is 0.
            float time = Time.unscaledTime + seconds;
            while (time > Time.unscaledTime)
            {
                yield return null;
            }
        }

        public static YieldInstruction WaitForRealSeconds(float seconds)
        {
            // Runs on the Events singleton so the wait works even for callers that are not
            // MonoBehaviours. The returned Coroutine can be yielded on.
            return Events.StartGlobalCoroutine(WaitForRealSecondsCoroutine(seconds));
        }
    }
}
