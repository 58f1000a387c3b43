/*
 * Drives GameStateManager through its static calls and records every state callback, in order, in
 * the shared Calls list; the constructor clears that list along with the host. State changes run
 * their callbacks at once, while foreground and background updates only come with an EngineHost
 * step. MenuState and WorldState are top-level states, and PopupState, marked IChildGameState,
 * stacks over the active one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrolin.Unity.GameStates;
using UnityEngine;
using Xunit;

public class GameFlowTests : IDisposable
{
    public static readonly List<string> Calls = new List<string>();

    /// <summary>
    /// Each override appends the class name and a suffix, so one list shows which state got which
    /// callback and in what order.
    /// </summary>
    public abstract class RecordingState : GameState, INodelessGameState
    {
        private string Name { get { return GetType().Name; } }
        public override void OnInitialisation() { Calls.Add(Name + ".init"); }
        public override void OnGameStateActivation() { Calls.Add(Name + ".on"); }
        public override void OnGameStateDeactivation() { Calls.Add(Name + ".off"); }
        public override void OnGameStateReactivation() { Calls.Add(Name + ".again"); }
        public override void OnForegroundUpdate() { Calls.Add(Name + ".fg"); }
        public override void OnBackgroundUpdate() { Calls.Add(Name + ".bg"); }
        public override void OnPreChildGameStateActivation(GameState child) { Calls.Add(Name + ".child+"); }
        public override void OnPostChildGameStateDeactivation(GameState child) { Calls.Add(Name + ".child-"); }
    }

    public class MenuState : RecordingState { }
    public class WorldState : RecordingState { }
    public class PopupState : RecordingState, IChildGameState { }

    public GameFlowTests()
    {
        EngineHost.Reset();
        Calls.Clear();
        // The scene's manager alone: its Awake pushes the startup state, which stops at once without
        // the scene's other objects.
        new GameObject("Game").AddComponent<GameStateManager>();
    }

    public void Dispose()
    {
        EngineHost.Reset();
    }

    [Fact]
    public void StatesReplaceEachOtherAndChildrenStackOnTheirParent()
    {
        Assert.True(GameStateManager.SetGameState<MenuState>());
        // Setting the state that is already active returns false.
        Assert.False(GameStateManager.SetGameState<MenuState>());
        Assert.True(GameStateManager.SetGameState<WorldState>());
        // Replacing a state initialises the new one before deactivating the old one, and activates
        // the new one last.
        Assert.Equal(new[] { "MenuState.init", "MenuState.on", "WorldState.init", "MenuState.off", "WorldState.on" }, Calls);
        Assert.True(GameStateManager.WasPreviousGameState<MenuState>());

        Calls.Clear();
        Assert.True(GameStateManager.SetGameState<PopupState>());
        Assert.True(GameStateManager.IsGameStateActive<PopupState>());
        Assert.True(GameStateManager.IsGameStateOnStack<WorldState>());
        EngineHost.Step();
        // The parent hears child+ before the child's own activation. One step then updates the
        // child in the foreground and the parent in the background.
        Assert.Equal(new[] { "PopupState.init", "WorldState.child+", "PopupState.on", "PopupState.fg", "WorldState.bg" }, Calls);

        Calls.Clear();
        GameStateManager.BackUpGameState();
        // Backing up reactivates the parent before telling it the child is gone, which leaves only
        // the parent on the stack.
        Assert.Equal(new[] { "PopupState.off", "WorldState.again", "WorldState.child-" }, Calls);
        Assert.True(GameStateManager.IsGameStateActive<WorldState>());
        Assert.Equal(1, GameStateManager.GameStateStackCount);
    }

    [Fact]
    public void AChildStateNeedsAParentAndUnknownNamesAreNotFound()
    {
        // With only the startup state pushed, a child has no parent and is refused with
        // InvalidOperationException; on the next line, a type that is not a game state fails with
        // InvalidCastException.
        Assert.Throws<InvalidOperationException>(() => GameStateManager.SetGameState<PopupState>());
        Assert.Throws<InvalidCastException>(() => GameStateManager.SetGameState(typeof(string)));
        Assert.Null(GameStateManager.GetGameStateTypeByName("NoSuchState"));
        Assert.IsType<NoGameState>(GameStateManager.GetActiveGameState());
    }
}
