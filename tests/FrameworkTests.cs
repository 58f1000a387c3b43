/*
 * Checks MonoBehaviour helpers on EngineHost. A TimeManager singleton's Instance follows the life
 * of its object, and [CacheComponent] fields are filled from the object's own components before
 * OnBehaviourAwake. Pooled lists and queries come back for reuse.
 */
using System;
using System.Collections.Generic;
using Dalrolin.Collections.Generic;
using Dalrolin.Linq;
using Dalrolin.Unity;
using UnityEngine;
using Xunit;

public class FrameworkTests : IDisposable
{
    public class CachingBehaviour : MonoBehaviourBase
    {
        /// <summary>
        /// Filled from the Camera on the same GameObject; Audio below stays null because no
        /// AudioSource is added.
        /// </summary>
        [CacheComponent]
        private Camera cachedCamera;
        [CacheComponent]
        public AudioSource Audio;
        public Camera SeenInAwake;

        public Camera CachedCamera { get { return cachedCamera; } }

        protected override void OnBehaviourAwake()
        {
            // Copied here so the test can see what the cached field already held when
            // OnBehaviourAwake ran.
            SeenInAwake = cachedCamera;
        }
    }

    public FrameworkTests()
    {
        EngineHost.Reset();
    }

    public void Dispose()
    {
        EngineHost.Reset();
    }

    [Fact]
    public void SingletonInstanceLivesAsLongAsItsObject()
    {
        var first = new GameObject("Time").AddComponent<TimeManager>();
        Assert.Same(first, TimeManager.Instance);

        UnityEngine.Object.Destroy(first.gameObject);
        // Destroy takes effect on the next step, after which Instance compares equal to null.
        EngineHost.Step();
        Assert.True(TimeManager.Instance == null);

        // Before its Awake has run (inactive object) the instance is still found under the scene's roots.
        var holder = new GameObject("Time again");
        holder.SetActive(false);
        var second = holder.AddComponent<TimeManager>();
        Assert.Same(second, TimeManager.Instance);
    }

    [Fact]
    public void CachedComponentsAreFilledBeforeOnBehaviourAwake()
    {
        var go = new GameObject("Cached");
        var camera = go.AddComponent<Camera>();
        var behaviour = go.AddComponent<CachingBehaviour>();

        Assert.Same(camera, behaviour.CachedCamera);
        Assert.Same(camera, behaviour.SeenInAwake);
        Assert.True(behaviour.Audio == null);
    }

    [Fact]
    public void PooledCollectionsAndQueriesAreReused()
    {
        var list = PooledList<int>.GetFreeCollection(new[] { 1, 2 });
        list.Dispose();
        // A second Dispose must not pool the list twice: the next request gets it back empty, and
        // the request after that gets a different list.
        list.Dispose();
        var again = PooledList<int>.GetFreeCollection();
        Assert.Same(list, again);
        Assert.Empty(again);
        Assert.NotSame(again, PooledList<int>.GetFreeCollection());

        var source = new List<int> { 5, 1, 4, 2, 3 };
        var query = source.Where(x => x > 1).OrderBy(x => x);
        Assert.Equal(new[] { 2, 3, 4, 5 }, query.ToList(true));
        // After ToList(true), ToQuery on the source returns the same query object that the chain
        // produced, so that object is reused rather than rebuilt.
        Assert.Same(query, source.ToQuery());
    }
}
