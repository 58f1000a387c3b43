using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using Dalrolin.Linq;
using Dalrolin.Reflection;
using System.Reflection;
using Dalrolin.Unity;

namespace Dalrolin.Unity.GameStates
{
    /// <summary>
    /// Manager for keeping track of game state and handling the FSM (finite state machine) that contains the overall game flow.
    /// </summary>
    public sealed class GameStateManager : Singleton<GameStateManager>
    {
        /// <summary>
        /// Handler signature shared by the four static lifecycle events below; each event starts
        /// with an empty handler so it can be raised without a null check.
        /// </summary>
        public delegate void GameStateEventDelegate(GameState gameState);

        /// <summary>
        /// Event for registering code to happen when a game state is first initialised (first entering stack).
        /// </summary>
        public static event GameStateEventDelegate OnGameStateInitialisation = (a) => { };

        /// <summary>
        /// Event for registering code to happen when a game state is activated by the game and becomes the active state.
        /// </summary>
        public static event GameStateEventDelegate OnGameStateActivation = (a) => { };
        /// <summary>
        /// Event for registering code to happen when a game state is deactivated by the game and is no longer the active state.
        /// </summary>
        public static event GameStateEventDelegate OnGameStateDeactivation = (a) => { };
        /// <summary>
        /// Event for registering code to happen when a game state is reactivated by the game and becomes the active state again.
        /// </summary>
        public static event GameStateEventDelegate OnGameStateReactivation = (a) => { };

        /// <summary>
        /// Retrieves the single instance of NoGameState - a class that represents no game state.
        /// </summary>
        public NoGameState NoGameState
        {
            get
            {
                if (noGameState == null)
                    noGameState = new NoGameState();
                return noGameState;
            }
        }

        /// <summary>
        /// Off by default; when true, every push, pop, activation and reactivation is logged.
        /// </summary>
        private bool verboseDebugging = false;

        private NoGameState noGameState;

        /// <summary>
        /// Exactly one GameState instance is kept per type and reused across pushes, so per-state
        /// fields survive being popped and pushed again.
        /// </summary>
        private Dictionary<Type, GameState> cachedGameStates = new Dictionary<Type, GameState>(ReflectionUtilities.TypeComparer.Comparer);
        /// <summary>
        /// Built in OnBehaviourAwake from the two serialized arrays; InitialiseGameState
        /// dereferences it, so it must be filled before any state that has a root GameObject is
        /// first created.
        /// </summary>
        private Dictionary<string, GameObject> cachedRootGameStateObjects;

        /// <summary>
        /// Parallel to rootGameStateObjects: the entry at index i names the state type whose root
        /// object is rootGameStateObjects[i].
        /// </summary>
        [SerializeField]
        private string[] rootGameStateTypeNames = new string[] { };
        [SerializeField]
        private GameObject[] rootGameStateObjects = new GameObject[] { };
        public bool ShowGameStateStack = false;

        /// <summary>
        /// Fills the given dictionary from the parallel arrays, so both arrays must have the same
        /// length; a repeated type name makes Add throw.
        /// </summary>
        public void GetRootGameStateInformation(Dictionary<string, GameObject> rootInfo)
        {
            rootInfo.Clear();

            for (int i = 0; i < rootGameStateTypeNames.Length; i++)
                rootInfo.Add(rootGameStateTypeNames[i], rootGameStateObjects[i]);
        }

        /// <summary>
        /// Resizes each array only when its length no longer matches, then writes entries in the
        /// dictionary's enumeration order, keeping names and objects aligned by index.
        /// </summary>
        public void SetRootGameStateInformation(Dictionary<string, GameObject> rootInfo)
        {
            if (rootGameStateTypeNames.Length == 0 || rootGameStateTypeNames.Length != rootInfo.Count)
                rootGameStateTypeNames = new string[rootInfo.Count];

            if (rootGameStateObjects.Length == 0 || rootGameStateObjects.Length != rootInfo.Count)
                rootGameStateObjects = new GameObject[rootInfo.Count];

            var index = 0;
            foreach (var kvp in rootInfo)
            {
                rootGameStateTypeNames[index] = kvp.Key;
                rootGameStateObjects[index] = kvp.Value;
                index++;
            }
        }

        public void ClearGameStateInformation()
        {
            rootGameStateTypeNames = new string[0];
            rootGameStateObjects = new GameObject[0];
        }

        private List<GameState> gameStates = new List<GameState>();

        private HashSet<Type> activeGameStateTypes = new HashSet<Type>();

        private GameState previousGameState = new NoGameState();
        private GameState settingGameState = new NoGameState();

        public static int GameStateStackCount
        {
            get
            {
                return Instance.gameStates.Count;
            }
        }

        /// <summary>
        /// Runs once per state type, when that type is first created. A state with a node gets its
        /// root object, found by its simple class name, written into its private field. If no match
        /// exists it only logs a warning and leaves the field unset.
        /// </summary>
        private void InitialiseGameState(GameState gameState)
        {
            if (!gameState.IsNodeless)
            {
                GameObject go = null;

                if (cachedRootGameStateObjects.ContainsKey(gameState.GetType().Name))
                {
                    go = cachedRootGameStateObjects[gameState.GetType().Name];
                    gameState.SetPrivateFieldOnObject("rootGameObject", go, true);
                }
                else
                {
                    Debugging.Log("[GAMESTATE MANAGER] A root GameObject for gamestate " + gameState.ToString() + " could not be found.", Debugging.MessageTypes.Warning);
                }
            }

            gameState.OnInitialisation();
        }

        /// <summary>
        /// Removes states from the top of the stack. With parent false it removes only the top
        /// state. With parent true it keeps removing while the removed state is a child state, and
        /// stops after the first non-child state, so a parent is removed together with its
        /// children. Throws on an empty stack.
        /// </summary>
        private GameState PopState(bool parent, bool keepCurrentStateRootObjectActive = false, bool callReactivationEvent = true)
        {
            if (gameStates.Count == 0)
                throw new InvalidOperationException("Tried to pop game state with empty game state stack.");

            GameState state = null;

            for (var i = gameStates.Count - 1; i >= 0; i--)
            {
                state = gameStates[i];

                state.OnGameStateDeactivation();
                OnGameStateDeactivation(state);

                if (verboseDebugging)
                    Debugging.Log("[GAMESTATE MANAGER] Gamestate " + state.ToString() + " was deactivated.", Debugging.MessageTypes.Default);

                // keepCurrentStateRootObjectActive leaves the popped state's root object enabled,
                // for example so it stays visible under the incoming state.
                if (!keepCurrentStateRootObjectActive && !state.IsNodeless)
                    state.RootGameObject.SetActive(false);

                gameStates.RemoveAt(i);
                activeGameStateTypes.Remove(state.GetType());

                if (verboseDebugging)
                    Debugging.Log("[GAMESTATE MANAGER] Gamestate " + state.ToString() + " was removed from the stack.", Debugging.MessageTypes.Default);

                // After a pop with several removals, this holds the last state removed, the
                // deepest one.
                previousGameState = state;

                // The state now on top is reactivated after each removal, so when several states
                // are removed in one pop, the states in between also get reactivation calls.
                if (callReactivationEvent && gameStates.Count > 0)
                {
                    var activeState = GetActiveGameState();

                    activeState.OnGameStateReactivation();
                    OnGameStateReactivation(activeState);

                    if (verboseDebugging)
                        Debugging.Log("[GAMESTATE MANAGER] Gamestate " + activeState.ToString() + " was reactivated.", Debugging.MessageTypes.Default);

                    // A parent only hears about a child leaving when the state now on top is a
                    // non-child and the removed state is a child.
                    if (!(activeState is IChildGameState) && (state is IChildGameState))
                    {
                        activeState.OnPostChildGameStateDeactivation(state);

                        if (verboseDebugging)
                            Debugging.Log("[GAMESTATE MANAGER] Gamestate " + activeState.ToString() + " called post-child deactivate, passed child state " + state.ToString(), Debugging.MessageTypes.Default);
                    }
                }

                // The last clause is equivalent to !(state is IChildGameState).
                if (i == 0 || !parent || (parent && !(state is IChildGameState)))
                    break;
            }

            if (state == null)
                return NoGameState;

            return state;

        }

        /// <summary>
        /// Returns false without changing anything when the state is already on the stack or when
        /// it refuses activation. A child state can never be the first state on the stack.
        /// </summary>
        private bool PushState(GameState gameState, bool keepCurrentStateOnStack = false, bool keepCurrentStateRootObjectActive = false, bool parent = false)
        {
            if (gameStates.Count == 0 && gameState is IChildGameState)
                throw new InvalidOperationException("Cannot push child game state without a parent!");

            if (gameStates.Contains(gameState))
            {
                Debugging.Log("[GAMESTATE MANAGER] Game state " + gameState.GetType().Name + " already on the stack, state not changed.", Debugging.MessageTypes.Warning);
                return false;
            }

            if (!gameState.OnTryActivateGameState())
            {
                Debugging.Log("[GAMESTATE MANAGER] Game state " + gameState.GetType().Name + " refused to be activated.", Debugging.MessageTypes.Default);
                return false;
            }

            // While the push runs, settingGameState lets IsGameStateBeingSet report the incoming
            // state.
            settingGameState = gameState;

            // When the stack is empty this is NoGameState.
            previousGameState = GetActiveGameState();

            // A non-child state is told about an incoming child before it is possibly popped.
            if (!(previousGameState is IChildGameState) && gameState is IChildGameState)
            {
                previousGameState.OnPreChildGameStateActivation(gameState);

                if (verboseDebugging)
                    Debugging.Log("[GAMESTATE MANAGER] Gamestate " + previousGameState.ToString() + " called post-child activate, passed child state " + gameState.ToString(), Debugging.MessageTypes.Default);
            }

            if (gameStates.Count > 0 && !keepCurrentStateOnStack)
            {
                //only pop the current state if we are currently a child gamestate and the (!) incoming state is also a child
                //OR
                //the new state is a non-child gamestate
                //this prevents child states popping off normal gamestates

                if (((previousGameState is IChildGameState) && (gameState is IChildGameState))
                    || !(gameState is IChildGameState))
                    PopState(parent, keepCurrentStateRootObjectActive);
            }

            // The new root object is enabled before activation callbacks run, so handlers can
            // assume it is live.
            if (!gameState.IsNodeless)
                gameState.RootGameObject.SetActive(true);

            gameStates.Add(gameState);
            activeGameStateTypes.Add(gameState.GetType());

            if (verboseDebugging)
                Debugging.Log("[GAMESTATE MANAGER] Gamestate " + gameState.ToString() + " was added to the stack.", Debugging.MessageTypes.Default);

            gameState.OnGameStateActivation();
            OnGameStateActivation(gameState);

            if (verboseDebugging)
                Debugging.Log("[GAMESTATE MANAGER] Gamestate " + gameState.ToString() + " was activated.", Debugging.MessageTypes.Default);

            settingGameState = NoGameState;

            return true;
        }

        private GameState PeekState()
        {
            if (gameStates.Count == 0)
                return NoGameState;

            return gameStates[gameStates.Count - 1]; //ie. top of the stack
        }

        public GameState[] GetGameStateStack()
        {
            return gameStates.ToArray();
        }

        /// <summary>
        /// The startup state is pushed here, after cachedRootGameStateObjects is built.
        /// </summary>
        protected override void OnBehaviourAwake()
        {
            base.OnBehaviourAwake();

            // IndexOf returns the first match, so with a repeated type name ToDictionary throws on
            // the duplicate key.
            cachedRootGameStateObjects = rootGameStateTypeNames.ToDictionary(x => x, x => rootGameStateObjects[Array.IndexOf(rootGameStateTypeNames, x)]);
            LoadStartupGameState();
        }

        private void LoadStartupGameState()
        {
            var startupGameStateType = GetGameStateTypeByName("StartupGameState");

            if (startupGameStateType == null)
                throw new InvalidOperationException("Startup game state could not be found, loading cannot continue. Make sure a class called \"StartupGameState\" exists and inherits from \"GameState\"");

            SetGameState(startupGameStateType);
        }

        /// <summary>
        /// Only the top state receives input and foreground updates. If OnInput deactivates it,
        /// this frame skips all updates. Every other state on the stack receives background
        /// updates.
        /// </summary>
        private void Update()
        {
            if (gameStates.Count == 0)
                return;

            var activeState = PeekState();

            activeState.OnInput();

            if (!activeState.IsActive)
                return;

            activeState.OnForegroundUpdate();

            try
            {
                // This flag makes SetGameState throw while background updates run, so a background
                // state cannot change the stack while it is being iterated.
                performingBackgroundUpdates = true;

                foreach (var state in gameStates)
                {
                    if (state != activeState)
                        state.OnBackgroundUpdate();
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                performingBackgroundUpdates = false;
            }
        }

        private bool performingBackgroundUpdates = false;

        /// <summary>
        /// Change the game state. Do not call every frame. Setting the state to itself does nothing.
        /// </summary>
        /// <param name="gameStateType">Type of the GameState representing the new state.</param>
        /// <param name="preserveActiveGameState">Should the currently running state persist on the stack, or should it be removed?</param>
        /// <param name="keepCurrentStateActive">Should the currently running state remain active? If false the GameObject for the state is disabled.</param>
        public static bool SetGameState(Type gameStateType, bool preserveActiveGameState = false, bool keepCurrentStateActive = false)
        {
            // Pushing the type that is already on top is rejected before the type is validated.
            if (GetActiveGameStateType() == gameStateType)
            {
                Debugging.LogAlways("[GAMESTATE MANAGER] Tried to change gamestate to " + gameStateType.Name + " when state is already active.", Debugging.MessageTypes.Warning);
                return false;
            }

            if (!typeof(GameState).IsAssignableFrom(gameStateType))
                throw new InvalidCastException("Setting a game state requires a type the inherits from GameState");

            if (Instance.performingBackgroundUpdates)
                throw new InvalidOperationException("Background game state operations cannot alter the active game state!");

            // First use of a type creates it through its parameterless constructor, caches it,
            // initialises it and raises OnGameStateInitialisation, all before the push is
            // attempted. A refused push still leaves the instance cached.
            if (!Instance.cachedGameStates.TryGetValue(gameStateType, out var cachedGameState))
            {
                cachedGameState = Activator.CreateInstance(gameStateType) as GameState;
                Instance.cachedGameStates.Add(gameStateType, cachedGameState);
                Instance.InitialiseGameState(Instance.cachedGameStates[gameStateType]);
                OnGameStateInitialisation(cachedGameState);
            }

            return Instance.PushState(cachedGameState, preserveActiveGameState, keepCurrentStateActive);
        }

        /// <summary>
        /// Change the game state. Do not call every frame.
        /// </summary>
        public static bool SetGameState<T>(bool preserveActiveGameState = false, bool keepCurrentStateActive = false) where T : GameState
        {
            return SetGameState(typeof(T), preserveActiveGameState, keepCurrentStateActive);
        }

        /// <summary>
        /// Returns the currently running GameState
        /// </summary>
        public static GameState GetActiveGameState()
        {
            if (Instance.gameStates.Count == 0)
                return Instance.NoGameState;
            else
                return Instance.PeekState();
        }

        /// <summary>
        /// Returns the currently running GameState type
        /// </summary>
        public static Type GetActiveGameStateType()
        {
            return GetActiveGameState().GetType();
        }

        /// <summary>
        /// Get a game state that is current on the stack, returns null if it's not there.
        /// </summary>
        public static TGameState GetGameState<TGameState>() where TGameState : GameState
        {
            // Matches by type and subtype, starting from the bottom of the stack.
            return Instance.gameStates.FirstOfTypeOrDefault<TGameState>();
        }

        /// <summary>
        /// Returns the previous GameState
        /// </summary>
        public static GameState GetPreviousGameState()
        {
            if (Instance.previousGameState == null)
                return Instance.NoGameState;
            else
                return Instance.previousGameState;
        }

        /// <summary>
        /// Returns true if the previous GameState type was matched
        /// </summary>
        /// <typeparam name="T">The type to match with the '(previousgamestate type) is (matched type)'</typeparam>
        public static bool WasPreviousGameState<T>() where T : GameState
        {
            // previousGameState starts as a NoGameState instance and is reassigned from
            // GetActiveGameState and popped states, which never return null, so the null branches
            // here and in GetPreviousGameState do not run.
            if (Instance.previousGameState == null)
                return false;
            else
                return Instance.previousGameState is T;
        }

        /// <summary>
        /// Returns true if the current GameState type was matched
        /// </summary>
        /// <typeparam name="T">The type to match with the '(gamestate type) is (matched type)'</typeparam>
        public static bool IsGameStateActive<T>() where T : GameState
        {
            if (Instance.gameStates.Count == 0)
                return false;
            else
                return Instance.PeekState() is T;
        }

        /// <summary>
        /// Returns true if the current GameState being set is a match
        /// </summary>
        /// <typeparam name="T">The type to match with the '(new gamestate) is (matched type)'</typeparam>
        public static bool IsGameStateBeingSet<T>() where T : GameState
        {
            return Instance.settingGameState is T;
        }

        /// <summary>
        /// Returns true if one of a range of game states is active.
        /// </summary>
        public static bool IsGameStateActive<T1, T2>()
            where T1 : GameState
            where T2 : GameState
        {
            if (Instance.gameStates.Count == 0)
                return false;
            else
            {
                var gameState = Instance.PeekState();
                return gameState is T1 || gameState is T2;
            }
        }

        /// <summary>
        /// Returns true if one of a range of game states is active.
        /// </summary>
        public static bool IsGameStateActive<T1, T2, T3>()
            where T1 : GameState
            where T2 : GameState
            where T3 : GameState
        {
            if (Instance.gameStates.Count == 0)
                return false;
            else
            {
                var gameState = Instance.PeekState();
                return gameState is T1 || gameState is T2 || gameState is T3;
            }
        }

        /// <summary>
        /// Returns true if one of a range of game states is active.
        /// </summary>
        public static bool IsGameStateActive<T1, T2, T3, T4>()
            where T1 : GameState
            where T2 : GameState
            where T3 : GameState
            where T4: GameState
        {
            if (Instance.gameStates.Count == 0)
                return false;
            else
            {
                var gameState = Instance.PeekState();
                return gameState is T1 || gameState is T2 || gameState is T3 || gameState is T4;
            }
        }

        /// <summary>
        /// Returns true if a gamestate exists but isn't necessarily the active gamestate
        /// </summary>
        /// <typeparam name="T">The type to match with the '(gamestate stack contains type)'</typeparam>
        public static bool IsGameStateOnStack<T>() where T : GameState
        {
            // Checks the exact type through the set, not subtypes, unlike GetGameState.
            if (Instance.gameStates.Count == 0)
                return false;
            else
                return Instance.activeGameStateTypes.Contains(typeof(T));
        }

        /// <summary>
        /// Go back to the next gamestate in the stack and remove the top one. Useful for popup dialogs kept in the same scene.
        /// </summary>
        /// <param name="preserveActiveGameState">Should the removed state's root object stay active?</param>
        public static void BackUpGameState(bool parent = false, bool raiseReactivationEvent = true, bool preserveActiveGameState = false)
        {
            if (Instance.gameStates.Count == 0)
            {
                Debugging.Log("[GAMESTATE MANAGER] Can't back up game state, stack is empty!", Debugging.MessageTypes.Default);
                return;
            }

            if (Instance.verboseDebugging && !(GetActiveGameState() is IChildGameState))
            {
                Debugging.Log("[GAMESTATE MANAGER] Back up game state called with non-child game state (" + GetActiveGameState().ToString() + ") on stack!" +
                    "\nThis is usually a mistake if done outside of abandon game / restart game, so flagging as soft error.", Debugging.MessageTypes.Warning);
            }

            Instance.PopState(parent, preserveActiveGameState, raiseReactivationEvent);
        }

        /// <summary>
        /// On first call, scans the game assembly once and indexes every GameState subtype by its
        /// simple class name. Two subtypes with the same name make Add throw. An unknown name
        /// returns null.
        /// </summary>
        public static Type GetGameStateTypeByName(string name)
        {
            if (Instance.allGameStateTypes == null)
            {
                Instance.allGameStateTypes = new Dictionary<string, Type>(StringComparer.Ordinal);

                var baseType = typeof(GameState);

                foreach (var type in ReflectionUtilities.GetGameAssembly().GetTypes())
                {
                    if (type != baseType && baseType.IsAssignableFrom(type))
                        Instance.allGameStateTypes.Add(type.Name, type);
                }
            }

            Type result = null;
            Instance.allGameStateTypes.TryGetValue(name, out result);

            return result;
        }

        private Dictionary<string, Type> allGameStateTypes;

        [Serializable]
        public class GameStateFlags
        {
            [SerializeField]
            private List<string> gameStates = new List<string>();

            public bool HasGameStates
            {
                get
                {
                    return gameStates.Count > 0;
                }
            }

            /// <summary>
            /// Iterates backwards so RemoveAt does not shift indices that have not been checked
            /// yet.
            /// </summary>
            private void RemoveStaleGameStates()
            {

                for (int i = gameStates.Count - 1; i >= 0; i--)
                    if (GameStateManager.GetGameStateTypeByName(gameStates[i]) == null)
                        gameStates.RemoveAt(i);

            }

            /// <summary>
            /// Removes entries whose names no longer resolve, so every type returned resolves to an
            /// existing class.
            /// </summary>
            public List<Type> GetGameStateTypes()
            {
                RemoveStaleGameStates();
                return gameStates.Select(x => GameStateManager.GetGameStateTypeByName(x)).ToList(true);
            }
        }
    }
}
