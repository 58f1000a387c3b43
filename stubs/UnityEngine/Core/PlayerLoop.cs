// Stands in for the Unity engine's player loop: the live objects, script messages sent by name
// (Awake, OnEnable, Start, Update, LateUpdate, OnRenderImage through the cameras' render,
// OnDisable, OnDestroy, OnApplicationQuit, OnTransformParentChanged), the coroutine scheduler,
// InvokeRepeating and deferred destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class PlayerLoop
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Invocation> invocations = new List<Invocation>();
        private static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        internal static bool QuitRequested;
        private static bool quitSent;

        private sealed class Invocation
        {
            internal MonoBehaviour Target;
            internal string Method;
            internal float Next;
            internal float Rate;
        }

        /// <summary>The parameterless instance method of that name, public or not, declared on the type or a base.</summary>
        internal static MethodInfo FindMethod(Type type, string name)
        {
            Dictionary<string, MethodInfo> byName;
            if (!methodCache.TryGetValue(type, out byName))
            {
                byName = new Dictionary<string, MethodInfo>();
                methodCache.Add(type, byName);
            }
            MethodInfo method;
            if (!byName.TryGetValue(name, out method))
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                }
                byName.Add(name, method);
            }
            return method;
        }

        private static readonly Dictionary<Type, MethodInfo> renderImageCache = new Dictionary<Type, MethodInfo>();

        /// <summary>The script's OnRenderImage(RenderTexture, RenderTexture), public or not, or null.</summary>
        internal static MethodInfo FindRenderImageMethod(Type type)
        {
            MethodInfo method;
            if (!renderImageCache.TryGetValue(type, out method))
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                Type[] parameters = { typeof(RenderTexture), typeof(RenderTexture) };
                for (Type t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod("OnRenderImage", flags, null, parameters, null);
                }
                renderImageCache.Add(type, method);
            }
            return method;
        }

        /// <summary>Calls the script's OnRenderImage; an exception is logged, as the engine does.</summary>
        internal static void SendRenderImage(MonoBehaviour behaviour, RenderTexture source, RenderTexture destination)
        {
            try
            {
                FindRenderImageMethod(behaviour.GetType()).Invoke(behaviour, new object[] { source, destination });
            }
            catch (TargetInvocationException e)
            {
                Debug.WriteException(e.InnerException ?? e);
            }
        }

        /// <summary>Calls the message method if the script has one; an exception is logged, as the engine does.</summary>
        internal static void Send(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = FindMethod(behaviour.GetType(), message);
            if (method == null)
            {
                return;
            }
            try
            {
                // The return value is dropped, so a message method declared as IEnumerator (such
                // as an IEnumerator Start) runs only to its first yield and is never resumed,
                // whereas Unity runs such a Start as a coroutine.
                method.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.WriteException(e.InnerException ?? e);
            }
        }

        internal static void AwakeAndEnable(MonoBehaviour behaviour)
        {
            if (behaviour.destroyed)
            {
                return;
            }
            if (!behaviour.awakeCalled)
            {
                behaviour.awakeCalled = true;
                Send(behaviour, "Awake");
            }
            if (behaviour.enabled && !behaviour.enableCalled && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
            {
                behaviour.enableCalled = true;
                Send(behaviour, "OnEnable");
            }
        }

        internal static void Disable(MonoBehaviour behaviour)
        {
            if (behaviour.enableCalled)
            {
                behaviour.enableCalled = false;
                Send(behaviour, "OnDisable");
            }
        }

        /// <summary>The object became active in the hierarchy: Awake/OnEnable down through its active children.</summary>
        internal static void Activate(GameObject go)
        {
            foreach (Component component in go.components.ToArray())
            {
                if (!go.activeInHierarchy)
                {
                    return;
                }
                MonoBehaviour behaviour = component as MonoBehaviour;
                if (behaviour != null)
                {
                    AwakeAndEnable(behaviour);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf && child.gameObject.activeInHierarchy)
                {
                    Activate(child.gameObject);
                }
            }
        }

        /// <summary>The object became inactive: OnDisable down through its children; their coroutines stop.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (Component component in go.components.ToArray())
            {
                MonoBehaviour behaviour = component as MonoBehaviour;
                if (behaviour != null)
                {
                    Disable(behaviour);
                    StopCoroutines(behaviour, null, null);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                Deactivate(child.gameObject);
            }
        }

        internal static void SendParentChanged(Transform transform)
        {
            foreach (MonoBehaviour behaviour in transform.gameObject.GetComponentsInChildren<MonoBehaviour>())
            {
                Send(behaviour, "OnTransformParentChanged");
            }
        }

        internal static int RootIndex(Transform transform)
        {
            int index = 0;
            foreach (GameObject go in Objects)
            {
                if (go.transform == transform)
                {
                    return index;
                }
                if (go.transform.parentTransform == null)
                {
                    index++;
                }
            }
            return -1;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, Coroutine nestedIn)
        {
            Coroutine coroutine = new Coroutine(owner, routine, nestedIn);
            coroutines.Add(coroutine);
            Resume(coroutine);
            return coroutine;
        }

        /// <summary>Runs the coroutine to its next yield and records what it waits for.</summary>
        private static void Resume(Coroutine coroutine)
        {
            bool more;
            try
            {
                more = coroutine.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.WriteException(e);
                more = false;
            }
            if (coroutine.done)
            {
                return;
            }
            if (!more)
            {
                Finish(coroutine);
                return;
            }
            object current = coroutine.routine.Current;
            coroutine.readyFrame = Time.frameCount + 1;
            coroutine.readyTime = float.NegativeInfinity;
            WaitForSeconds wait = current as WaitForSeconds;
            Coroutine other = current as Coroutine;
            IEnumerator nested = current as IEnumerator;
            if (wait != null)
            {
                coroutine.readyTime = Time.time + wait.seconds;
            }
            else if (other != null)
            {
                WaitFor(coroutine, other);
            }
            else if (nested != null)
            {
                WaitFor(coroutine, StartCoroutine(coroutine.owner, nested, coroutine));
            }
        }

        private static void WaitFor(Coroutine waiter, Coroutine awaited)
        {
            if (!awaited.done)
            {
                waiter.waitingOn = awaited;
                awaited.waiters.Add(waiter);
            }
        }

        private static void Finish(Coroutine coroutine)
        {
            coroutine.done = true;
            coroutines.Remove(coroutine);
            foreach (Coroutine waiter in coroutine.waiters.ToArray())
            {
                if (!waiter.done && waiter.waitingOn == coroutine)
                {
                    waiter.waitingOn = null;
                    Resume(waiter);
                }
            }
            coroutine.waiters.Clear();
        }

        private static void Stop(Coroutine coroutine)
        {
            if (coroutine.done)
            {
                return;
            }
            coroutine.done = true;
            coroutines.Remove(coroutine);
            foreach (Coroutine nested in coroutines.ToArray())
            {
                if (nested.nestedIn == coroutine)
                {
                    Stop(nested);
                }
            }
            foreach (Coroutine waiter in coroutine.waiters)
            {
                if (!waiter.done && waiter.waitingOn == coroutine)
                {
                    waiter.waitingOn = null;
                    waiter.readyFrame = Time.frameCount + 1;
                }
            }
            coroutine.waiters.Clear();
        }

        /// <summary>Stops the owner's coroutines: the given one, those running the given routine, or all when both are null.</summary>
        internal static void StopCoroutines(MonoBehaviour owner, Coroutine coroutine, IEnumerator routine)
        {
            foreach (Coroutine running in coroutines.ToArray())
            {
                if (running.owner == owner && ((coroutine == null && routine == null) || running == coroutine || (routine != null && running.routine == routine)))
                {
                    Stop(running);
                }
            }
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.done && coroutine.waitingOn == null && Time.frameCount >= coroutine.readyFrame && Time.time >= coroutine.readyTime)
                {
                    Resume(coroutine);
                }
            }
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float time, float rate)
        {
            invocations.Add(new Invocation { Target = target, Method = method, Next = Time.time + time, Rate = rate });
        }

        private static void RunInvokes()
        {
            foreach (Invocation invocation in invocations.ToArray())
            {
                if (invocation.Target.destroyed)
                {
                    invocations.Remove(invocation);
                    continue;
                }
                if (Time.time < invocation.Next)
                {
                    continue;
                }
                if (invocation.Rate > 0f)
                {
                    invocation.Next += invocation.Rate;
                }
                else
                {
                    invocations.Remove(invocation);
                }
                if (FindMethod(invocation.Target.GetType(), invocation.Method) == null)
                {
                    Debug.LogError("Trying to Invoke method: " + invocation.Target.GetType().Name + "." + invocation.Method + " couldn't be called.");
                    invocations.Remove(invocation);
                    continue;
                }
                Send(invocation.Target, invocation.Method);
            }
        }

        internal static void QueueDestroy(Object obj, float delay)
        {
            if ((object)obj == null || obj.destroyed)
            {
                return;
            }
            pendingDestroys.Add(new KeyValuePair<Object, float>(obj, delay < 0f ? float.NegativeInfinity : Time.time + delay));
        }

        private static void ProcessDestroys()
        {
            while (true)
            {
                int index = pendingDestroys.FindIndex(p => p.Value <= Time.time);
                if (index < 0)
                {
                    return;
                }
                Object obj = pendingDestroys[index].Key;
                pendingDestroys.RemoveAt(index);
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.destroyed)
            {
                return;
            }
            GameObject go = obj as GameObject;
            Component component = obj as Component;
            if (go != null)
            {
                if (go.activeInHierarchy)
                {
                    Deactivate(go);
                }
                SendDestroy(go);
                go.transform.Attach(null);
                MarkDestroyed(go);
            }
            else if (component is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (component != null)
            {
                MonoBehaviour behaviour = component as MonoBehaviour;
                if (behaviour != null)
                {
                    Disable(behaviour);
                    if (behaviour.awakeCalled)
                    {
                        Send(behaviour, "OnDestroy");
                    }
                    Forget(behaviour);
                }
                component.gameObject.components.Remove(component);
                component.destroyed = true;
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void SendDestroy(GameObject go)
        {
            foreach (Component component in go.components.ToArray())
            {
                MonoBehaviour behaviour = component as MonoBehaviour;
                if (behaviour != null && behaviour.awakeCalled && !behaviour.destroyed)
                {
                    Send(behaviour, "OnDestroy");
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                SendDestroy(child.gameObject);
            }
        }

        private static void MarkDestroyed(GameObject go)
        {
            foreach (Transform child in go.transform.children.ToArray())
            {
                MarkDestroyed(child.gameObject);
            }
            foreach (Component component in go.components)
            {
                MonoBehaviour behaviour = component as MonoBehaviour;
                if (behaviour != null)
                {
                    Forget(behaviour);
                }
                component.destroyed = true;
            }
            go.destroyed = true;
            Objects.Remove(go);
        }

        private static void Forget(MonoBehaviour behaviour)
        {
            StopCoroutines(behaviour, null, null);
            invocations.RemoveAll(i => i.Target == behaviour);
            Behaviours.Remove(behaviour);
        }

        /// <summary>Destroy was called on the behaviour or its object without a delay: it gets no more updates.</summary>
        private static bool IsBeingDestroyed(MonoBehaviour behaviour)
        {
            return pendingDestroys.Exists(p => float.IsNegativeInfinity(p.Value) && (p.Key == behaviour || p.Key == behaviour.gameObject));
        }

        /// <summary>
        /// Each frame sends Start, Update and LateUpdate only; this stub never sends FixedUpdate or
        /// OnGUI, which Unity also calls during its frame.
        /// </summary>
        internal static void Step()
        {
            Time.Advance(EngineHost.FrameTime);
            Input.NextFrame();
            MonoBehaviour[] snapshot = Behaviours.ToArray();
            foreach (MonoBehaviour behaviour in snapshot)
            {
                if (behaviour.enableCalled && !behaviour.startCalled && !behaviour.destroyed)
                {
                    behaviour.startCalled = true;
                    Send(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in snapshot)
            {
                if (behaviour.enableCalled && behaviour.startCalled && !behaviour.destroyed && !IsBeingDestroyed(behaviour))
                {
                    Send(behaviour, "Update");
                }
            }
            RunInvokes();
            RunCoroutines();
            foreach (MonoBehaviour behaviour in Behaviours.ToArray())
            {
                if (behaviour.enableCalled && behaviour.startCalled && !behaviour.destroyed)
                {
                    Send(behaviour, "LateUpdate");
                }
            }
            Camera.RenderAll();
            // Queued destructions happen here, after the cameras have rendered, while Unity
            // completes pending destruction before rendering the frame.
            ProcessDestroys();
        }

        internal static void SendQuit()
        {
            if (quitSent)
            {
                return;
            }
            quitSent = true;
            foreach (MonoBehaviour behaviour in Behaviours.ToArray())
            {
                if (!behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
                {
                    Send(behaviour, "OnApplicationQuit");
                }
            }
            PlayerPrefs.SaveOnQuit();
        }

        internal static void Reset()
        {
            foreach (GameObject go in Objects.ToArray())
            {
                if (!go.destroyed && go.transform.parentTransform == null)
                {
                    DestroyNow(go);
                }
            }
            Objects.Clear();
            Behaviours.Clear();
            coroutines.Clear();
            invocations.Clear();
            pendingDestroys.Clear();
            Resources.Prefabs.Clear();
            QuitRequested = false;
            quitSent = false;
            Time.Reset();
        }
    }
}
