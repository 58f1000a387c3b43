/*
 * Drives the Events scheduler and a global coroutine through EngineHost steps of a fixed 0.1 s, so
 * that times become frame counts. Each test adds an Events component, schedules work, steps a few
 * frames and checks counters that the scheduled lambdas update. The constructor and Dispose both
 * reset the host, so no component or schedule from one test reaches the next.
 */
using System;
using System.Collections;
using Dalrolin.Unity;
using UnityEngine;
using Xunit;

public class FrameLoopTests : IDisposable
{
    public FrameLoopTests()
    {
        EngineHost.Reset();
        EngineHost.FrameTime = 0.1f;
    }

    public void Dispose()
    {
        EngineHost.Reset();
        EngineHost.FrameTime = 1f / 60f;
    }

    private static void Steps(int frames)
    {
        for (var i = 0; i < frames; i++)
            EngineHost.Step();
    }

    [Fact]
    public void EventsRunsScheduledActionsOnTheFrameLoop()
    {
        new GameObject("Events").AddComponent<Events>();
        int delayed = 0, everyFrame = 0, late = 0, when = 0;
        var condition = false;
        // At 0.1 s a step, 0.45 s has not passed after three steps (0.3 s) but has after six (0.6
        // s), by which point the action has run exactly once.
        Events.ScheduleActionAfterSeconds(() => delayed++, 0.45f);
        Events.ScheduleRepeatingActionByFrame(() => everyFrame++, 0);
        // The late counter is still 1 after all eight steps, so a next-LateUpdate action runs once
        // and is then dropped.
        Events.ScheduleActionForNextLateUpdateFrame(() => late++);
        Events.ScheduleActionWhen(() => when++, () => condition);

        Steps(3);
        Assert.Equal(0, delayed);
        Assert.Equal(1, late);
        Assert.Equal(3, everyFrame);

        Steps(3);
        Assert.Equal(1, delayed);
        Assert.Equal(0, when);

        condition = true;
        Steps(2);
        Assert.Equal(1, when);
        Assert.Equal(1, late);
    }

    [Fact]
    public void EventsCancelStopsARepeatingAction()
    {
        new GameObject("Events").AddComponent<Events>();
        var count = 0;
        Action tick = () => count++;
        // Six steps are 0.6 s, which hold two 0.25 s periods (at 0.25 and 0.5), hence a count of
        // 2.
        Events.ScheduleRepeatingActionByTime(tick, 0.25f);
        Steps(6);
        Assert.Equal(2, count);
        Assert.True(Events.IsActionRunning(tick));

        Events.CancelAction(tick);
        Steps(6);
        Assert.Equal(2, count);
        Assert.False(Events.IsActionRunning(tick));
    }

    [Fact]
    public void GlobalCoroutineWaitsForRealSeconds()
    {
        new GameObject("Events").AddComponent<Events>();
        var done = false;
        Events.StartGlobalCoroutine(Wait());
        IEnumerator Wait()
        {
            yield return Coroutines.WaitForRealSeconds(0.5f);
            done = true;
        }

        // Three steps (0.3 s) fall short of the 0.5 s wait, and seven in all (0.7 s) pass it.
        Steps(3);
        Assert.False(done);
        Steps(4);
        Assert.True(done);
    }
}
