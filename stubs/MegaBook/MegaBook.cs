// Stand-in for MegaBook (the page-turning book mesh plug-in) in the customised form the game calls:
// MegaBookBuilder turns its pages over time (page is a float: -1 closed, n = n leaves turned) with
// try (vetoable)/start/progress/end events and a hover curl; MBComplexPage keeps the child mesh
// providers feeding a page. The book mesh itself is not built or drawn.
using System;
using System.Collections.Generic;
using Dalrolin.Core;
using UnityEngine;
using UnityEngine.Events;

/// <summary>One leaf of the book and the object that shows it.</summary>
[Serializable]
public class MegaBookPage
{
    public GameObject obj;
}

public class MegaBookBuilder : MonoBehaviour
{
    public enum BulkTurningModes { Normal, Instant }

    [Serializable] public class PageTurnStartEvent : UnityEvent<int, int> { }
    [Serializable] public class PageTurnProgressEvent : UnityEvent<float> { }
    /// <summary>Raised with (vote, current page, new page) before a turn starts; a listener adding false stops it.</summary>
    [Serializable] public class PageTurnTryEvent : UnityEvent<TryBool, int, int> { }

    public List<MegaBookPage> pages = new List<MegaBookPage>();
    /// <summary>Leaves turned so far: -1 is the closed book, fractions are turns in progress.</summary>
    public float page = -1f;
    /// <summary>The page the book rests open at.</summary>
    public float mainInPlacePage;
    public float spineFlipModifier;
    /// <summary>How the next GotoPage moves: page by page over time, or at once.</summary>
    public BulkTurningModes temporaryBulkTurningMode;

    public UnityEvent OnEndMegaBookPageTurn = new UnityEvent();
    public PageTurnStartEvent OnStartMegaBookPageTurn = new PageTurnStartEvent();
    public PageTurnProgressEvent OnUpdateProgressMegaBookPageTurn = new PageTurnProgressEvent();
    public PageTurnTryEvent OnTryMegaBookPageTurn = new PageTurnTryEvent();

    [SerializeField] private float turnTime = 0.5f;
    [SerializeField] private float bulkPagesPerSecond = 8f;

    private bool turning;
    private float turnFrom, turnTo, turnSpeed;
    private float curl, curlTarget, curlSpeed;

    /// <summary>True while pages turn or the curl is still moving.</summary>
    public bool IsBusy => turning || curl != curlTarget;

    /// <summary>True while the current page is (or is being) lifted by a hover curl.</summary>
    public bool IsPageCurled => !turning && (curl != 0f || curlTarget != 0f);

    public float PageCurlTarget => curlTarget;

    /// <summary>Lifts the current page corner to target (negative for the left page) over duration seconds.</summary>
    public void SetPageCurlTargetValue(float target, float duration)
    {
        curlTarget = target;
        curlSpeed = duration > 0f ? Math.Abs(target - curl) / duration : float.PositiveInfinity;
        if (float.IsPositiveInfinity(curlSpeed))
            curl = target;
    }

    /// <summary>Lets the curl fall back flat over max seconds (at once for 0).</summary>
    public void ResetPageCurl(float max = 0f)
    {
        SetPageCurlTargetValue(0f, max);
    }

    /// <summary>Turns one leaf forward; target is how far (0..1) the leaf is already lifted.</summary>
    public void NextPage(float target = 0f)
    {
        TurnOne(1, target);
    }

    /// <summary>Turns one leaf back; target is how far (0..-1) the leaf is already lifted.</summary>
    public void PrevPage(float target = 0f)
    {
        TurnOne(-1, target);
    }

    /// <summary>Turns to the given page, leaf by leaf or at once as temporaryBulkTurningMode says.</summary>
    public void GotoPage(int target)
    {
        if (turning || target == page)
            return;
        int from = Mathf.RoundToInt(page);
        if (TurnVetoed(from, target))
            return;
        if (temporaryBulkTurningMode == BulkTurningModes.Instant)
        {
            OnStartMegaBookPageTurn.Invoke(from, target);
            page = target;
            OnUpdateProgressMegaBookPageTurn.Invoke(1f);
            OnEndMegaBookPageTurn.Invoke();
            return;
        }
        BeginTurn(page, target, bulkPagesPerSecond);
    }

    private void TurnOne(int direction, float lifted)
    {
        if (turning)
            return;
        float from = Mathf.Round(page);
        if (TurnVetoed((int)from, (int)from + direction))
            return;
        BeginTurn(from, from + direction, 1f / Math.Max(turnTime, 0.0001f));
        page = from + direction * Mathf.Clamp01(Math.Abs(lifted));
    }

    private bool TurnVetoed(int from, int to)
    {
        return TryBool.Fails(vote => OnTryMegaBookPageTurn.Invoke(vote, from, to));
    }

    private void BeginTurn(float from, float to, float pagesPerSecond)
    {
        turning = true;
        turnFrom = from;
        turnTo = to;
        turnSpeed = pagesPerSecond;
        OnStartMegaBookPageTurn.Invoke(Mathf.RoundToInt(from), Mathf.RoundToInt(to));
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        if (curl != curlTarget)
            curl = Mathf.MoveTowards(curl, curlTarget, curlSpeed * dt);
        if (!turning)
            return;
        page = Mathf.MoveTowards(page, turnTo, turnSpeed * dt);
        OnUpdateProgressMegaBookPageTurn.Invoke(Mathf.Clamp01((page - turnFrom) / (turnTo - turnFrom)));
        if (page == turnTo)
        {
            turning = false;
            OnEndMegaBookPageTurn.Invoke();
        }
    }
}

/// <summary>A book page built from child mesh providers: it keeps the children and the updates they ask for.</summary>
public class MBComplexPage : MonoBehaviour
{
    [Flags]
    public enum ChildUpdateFlags { None = 0, Mesh = 1, Material = 2 }

    [Serializable] public class OnChildColliderMouseEvent : UnityEvent { }

    /// <summary>What the page holds for one child: the updates asked for since the last rebuild.</summary>
    public class ChildRenderData
    {
        public ChildUpdateFlags PendingUpdates;
    }

    private readonly Dictionary<MonoBehaviour, ChildRenderData> children = new Dictionary<MonoBehaviour, ChildRenderData>();

    /// <summary>Adds a mesh provider (the game's MegaBookDynamicMeshDataProvider); it is fully rebuilt next.</summary>
    public void AddChild(MonoBehaviour child)
    {
        if (!children.ContainsKey(child))
            children.Add(child, new ChildRenderData { PendingUpdates = ChildUpdateFlags.Mesh | ChildUpdateFlags.Material });
    }

    public void RemoveChild(MonoBehaviour child)
    {
        children.Remove(child);
    }

    public void UpdateChild(MonoBehaviour child, ChildUpdateFlags flags)
    {
        if (children.TryGetValue(child, out var data))
            data.PendingUpdates |= flags;
    }

    /// <summary>Rebuilds the page from the children that asked for it (the combined mesh is not drawn).</summary>
    private void LateUpdate()
    {
        foreach (var data in children.Values)
            data.PendingUpdates = ChildUpdateFlags.None;
    }
}
