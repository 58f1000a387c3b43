/*
 * Provides a base class for game states, each tied to a root GameObject, and an empty state that
 * carries both the nodeless and non-playable marker interfaces. Node lookups search the root's
 * transform by child name and keep the result in a field or dictionary. A nodeless state returns
 * null from each of these lookups. Lifecycle hooks are empty virtual methods for subclasses to
 * override, and IsActive compares this instance with GameStateManager's active state.
 */
using System;
using System.Collections.Generic;

using DG.Tweening;

using Dalrolin.Reflection;
using Dalrolin.Unity;

using UnityEngine;

namespace Dalrolin.Unity.GameStates {
    /// <summary>
    /// Adds no behaviour; because of its marker interfaces, IsNodeless is true, so its node lookups
    /// return null.
    /// </summary>
    public class NoGameState : GameState, INonPlayableGameState, INodelessGameState {
        public NoGameState() {
        }
    }

    public abstract class GameState {
        /// <summary>
        ///     Needs two child GameObjects named "0. User Interface" and "1. World".
        /// </summary>
        [RootGameStateObject]
        private GameObject rootGameObject;

        private GameObject userInterfaceNode;
        private GameObject worldNode;

        private string cachedToString;

        public bool IsNodeless {
            // The interface check runs on every access and is not cached.
            get { return GetType().ImplementsInterface<INodelessGameState>(); }
        }

        public GameObject RootGameObject {
            get { return rootGameObject; }
        }

        public GameObject UserInterfaceNode {
            get {
                if (IsNodeless)
                    return null;

                // Unity's overloaded null check also treats a destroyed object as null, so a
                // destroyed node is searched for again. If the child is absent, Find returns null
                // and reading gameObject throws.
                if (userInterfaceNode == null)
                    userInterfaceNode = rootGameObject.transform.Find("0. User Interface").gameObject;

                return userInterfaceNode;
            }
        }

        public GameObject WorldNode {
            get {
                if (IsNodeless)
                    return null;

                if (worldNode == null)
                    worldNode = rootGameObject.transform.Find("1. World").gameObject;

                return worldNode;
            }
        }

        public bool IsActive {
            get { return GameStateManager.GetActiveGameState() == this; }
        }

        /// <summary>
        /// Caches child transforms by exact, case-sensitive name; 8 is only the initial capacity.
        /// </summary>
        private readonly Dictionary<string, Transform> gameStateChildNodes = new Dictionary<string, Transform>(8, StringComparer.Ordinal);

        public Transform SelectChildNode(string nodeName) {
            if (IsNodeless)
                return null;

            Transform transform;
            // A name is searched under the root once, then served from the cache.
            if (!gameStateChildNodes.TryGetValue(nodeName, out transform)) {
                transform = rootGameObject.transform.Find(nodeName);
                if (transform == null) {
                    // A missing child is created under the root at zero local position and
                    // identity rotation, so SelectChildNode never returns null for a state with
                    // nodes.
                    transform = new GameObject(nodeName).transform;
                    transform.transform.parent = rootGameObject.transform;
                    transform.transform.localPosition = Vector3.zero;
                    transform.transform.localRotation = Quaternion.identity;
                }

                gameStateChildNodes.Add(nodeName, transform);
            }

            return transform;
        }

        public virtual void OnInitialisation() {
        }

        public virtual void OnForegroundUpdate() {
        }

        public virtual void OnBackgroundUpdate() {
        }

        public virtual void OnInput() {
        }

        public virtual bool OnTryActivateGameState() {
            return true;
        }

        public virtual void OnGameStateActivation() {
        }

        public virtual void OnGameStateDeactivation() {
        }

        public virtual void OnPreChildGameStateActivation(GameState childGameState) {
        }

        public virtual void OnPostChildGameStateDeactivation(GameState childGameState) {
        }

        public virtual void OnGameStateReactivation() {
        }

        public override string ToString() {
            // The type and its interfaces never change for an instance, so the string is built
            // once. A child, nodeless state of type Foo yields "Foo [Child] [Nodeless]".
            if (string.IsNullOrEmpty(cachedToString)) {
                cachedToString = GetType().Name;

                if (this is IChildGameState)
                    cachedToString += " [Child]";
                else
                    cachedToString += " [Parent]";

                if (this is INodelessGameState)
                    cachedToString += " [Nodeless]";

                if (this is INonPlayableGameState)
                    cachedToString += " [NonPlayable]";
            }

            return cachedToString;
        }
    }
}
