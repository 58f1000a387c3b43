/*
 * Keeps a registry of UI objects and drives their per-frame updates, key-press override stacks,
 * mouse hover tracking and batched world-space text drawing. Update runs three steps in a fixed
 * order: key override queues first, then registered updaters, then mouse hover events. LateUpdate
 * runs late updaters, recycles text meshes from the previous batch, draws this frame's queued text
 * and resets the wheel value. Register and UnregisterUserInterfaceObject keep the registry, the
 * two update sets and the accessibility providers in step. Static members reach this state through
 * the singleton Instance, so the manager must exist before any of them is called.
 */
using System;
using System.Collections.Generic;
using Dalrolin.Collections.Generic;
using Dalrolin.Core;
using Dalrolin.Linq;
using Dalrolin.Unity.Entities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ZafehouseDiaries.Unity.Cameras;

namespace Dalrolin.Unity.UserInterface
{
	using UnityEngine.Events;

	public sealed class UserInterfaceManager : Singleton<UserInterfaceManager>
	{
		#region Audio

		/// <summary>
		/// Marked for the base class's component caching; PlayInterfaceClick plays through this
		/// emitter.
		/// </summary>
		[MonoBehaviourBase.CacheComponent]
		private Audio.SoundEmitter sfxEmitter = null;

		#endregion

		#region Key Overriding

		/// <summary>
		/// Holds every registered object; AllUserInterfaceObjects exposes it, and Controller
		/// searches it.
		/// </summary>
		private readonly HashSet<UserInterfaceObject> allUIObjects = new HashSet<UserInterfaceObject>();
		/// <summary>
		/// The update loops copy these sets into arrays only when IsStale reports a change, so
		/// unchanged frames reuse the cached arrays.
		/// </summary>
		private readonly StaleSet<IUnityUpdate> uiObjectUpdateRegistry = new StaleSet<IUnityUpdate>();
		private readonly StaleSet<IUnityLateUpdate> uiObjectLateUpdateRegistry = new StaleSet<IUnityLateUpdate>();

		/// <summary>
		/// Used as a stack: the last entry added is tried first, on any non-mouse key press.
		/// </summary>
		private readonly List<KeyOverrideData> universalKeyOverrideQueue = new List<KeyOverrideData>();
		/// <summary>
		/// One stack per key, in the same last-in-first-out order as the universal queue. Each
		/// stack is created on first use.
		/// </summary>
		private readonly EnumDictionary<KeyCode, List<KeyOverrideData>> keyOverrideQueues = new EnumDictionary<KeyCode, List<KeyOverrideData>>();

		/// <summary>
		/// Cleared at the start of every ProcessKeyQueues call, so it only describes the current
		/// frame.
		/// </summary>
		private readonly HashSet<KeyCode> overriddenKeysThisFrame = new HashSet<KeyCode>(EnumComparer<KeyCode>.Comparer);

		public static bool WasKeyOverriddenThisFrame(KeyCode key)
		{
			return Instance.overriddenKeysThisFrame.Contains(key);
		}

		/// <summary>
		/// Adds the object's accessibility providers and adds it to whichever update sets its
		/// interfaces qualify it for. The registration event fires only after all of that is done.
		/// </summary>
		private void Register(UserInterfaceObject uiObject)
		{
			using(var components = Collections.Generic.PooledList<AccessibilityManager.IAccessibilityProvider>.GetFreeCollection())
			{
				uiObject.GetInterfaceComponents<AccessibilityManager.IAccessibilityProvider>(components);
				components.ForEach(x => AccessibilityManager.RegisterAccessibilityProvider(x));
			}

			var updater = uiObject as IUnityUpdate;
			if(updater != null)
			{
				uiObjectUpdateRegistry.Add(updater);
			}

			var lateUpdater = uiObject as IUnityLateUpdate;
			if(lateUpdater != null)
			{
				uiObjectLateUpdateRegistry.Add(lateUpdater);
			}

			allUIObjects.Add(uiObject);
			OnRegisterUserInterfaceObject.Invoke(uiObject);
		}

		public static void RegisterUserInterfaceObject(UserInterfaceObject uiObject)
		{
			Instance.Register(uiObject);
		}

		[Serializable]
		public class UserInterfaceObjectEventHandler : UnityEvent<UserInterfaceObject>
		{
		}

		/// <summary>
		/// Listeners are invoked after the manager's own bookkeeping, so the object is already in
		/// or out of AllUserInterfaceObjects when they run.
		/// </summary>
		public static UserInterfaceObjectEventHandler OnRegisterUserInterfaceObject = new UserInterfaceObjectEventHandler();
		public static UserInterfaceObjectEventHandler OnUnregisterUserInterfaceObject = new UserInterfaceObjectEventHandler();

		private ReadOnlyHashSet<UserInterfaceObject> readOnlyAllUIObjects;

		public static ReadOnlyHashSet<UserInterfaceObject> AllUserInterfaceObjects
		{
			get
			{
				// The wrapper is created on first access and reused after that.
				if(Instance.readOnlyAllUIObjects == null)
				{
					Instance.readOnlyAllUIObjects = new ReadOnlyHashSet<UserInterfaceObject>(Instance.allUIObjects);
				}

				return Instance.readOnlyAllUIObjects;
			}
		}

		public static void OutputRegisteredUIObjects()
		{
			var registered = Instance.allUIObjects.OrderBy(x => x.name);
			foreach(var item in registered)
			{
				Debug.Log("[UI MANAGER] Registered: " + item.name);
			}
			// The ordered sequence comes from the project's pooled query type and is handed back
			// with Recycle once logging is done.
			registered.Recycle();
		}

		/// <summary>
		/// Removes the object from the update loops only. It stays in AllUserInterfaceObjects and
		/// keeps its accessibility providers.
		/// </summary>
		public static void UnregisterObjectForUpdates(UserInterfaceObject uiObject, bool updates = true, bool lateUpdates = true)
		{
			if(updates)
			{
				var updater = uiObject as IUnityUpdate;
				if(updater != null)
				{
					Instance.uiObjectUpdateRegistry.Remove(updater);
				}
			}

			if(lateUpdates)
			{
				var lateUpdater = uiObject as IUnityLateUpdate;
				if(lateUpdater != null)
				{
					Instance.uiObjectLateUpdateRegistry.Remove(lateUpdater);
				}
			}
		}

		/// <summary>
		/// Reverses every step of Register, including the accessibility providers and the event.
		/// </summary>
		public static void UnregisterUserInterfaceObject(UserInterfaceObject uiObject)
		{
			using(var components = Collections.Generic.PooledList<AccessibilityManager.IAccessibilityProvider>.GetFreeCollection())
			{
				uiObject.GetInterfaceComponents<AccessibilityManager.IAccessibilityProvider>(components);
				components.ForEach(x => AccessibilityManager.UnregisterAccessibilityProvider(x));
			}

			var updater = uiObject as IUnityUpdate;
			if(updater != null)
			{
				Instance.uiObjectUpdateRegistry.Remove(updater);
			}

			var lateUpdater = uiObject as IUnityLateUpdate;
			if(lateUpdater != null)
			{
				Instance.uiObjectLateUpdateRegistry.Remove(lateUpdater);
			}

			Instance.allUIObjects.Remove(uiObject);
			OnUnregisterUserInterfaceObject.Invoke(uiObject);
		}

		public static bool IsMouseOverUserInterfaceElement
		{
			get
			{
				return Instance.overUIElement;
			}
		}

		public static void SetOverUserInterfaceElementState(bool state)
		{
			Instance.overUIElement = state;
		}

		#region Key Overriding

		/// <summary>
		/// Callback returns true to consume its entry. FallThrough lets the same key press go on to
		/// the next entry down, but only if that entry also has FallThrough set.
		/// </summary>
		private struct KeyOverrideData
		{
			public readonly Func<bool> Callback;
			public readonly bool FallThrough;

			public KeyOverrideData(Func<bool> callback, bool fallthrough)
			{
				this.Callback = callback;
				this.FallThrough = fallthrough;
			}
		}

		#endregion

		#endregion

		private void Start()
		{
			Events.OnResolutionChangedEvent += UnityEvents_OnResolutionChangedEvent;
		}

		private void Update()
		{
			ProcessKeyQueues();
			UpdateUserInterfaceObjects();
			ProcessMouseInputEvents();
		}

		#region Key Overriding

		/// <summary>
		/// An absolute unscaled-time stamp. Calling DelayKeyOverrideProcessing(0.5) at time 10
		/// blocks processing until time 10.5.
		/// </summary>
		private float keyOverrideProcessingDelay;
		private Func<bool> keyOverrideCondition;

		public static bool IsKeyOverrideProcessingDelayed
		{
			get
			{
				var delayed = Time.unscaledTime < Instance.keyOverrideProcessingDelay || Instance.keyOverrideCondition != null;

				return delayed;
			}
		}

		public static void DelayKeyOverrideProcessing(float delay)
		{
			Instance.keyOverrideProcessingDelay = Time.unscaledTime + delay;
		}

		public static void DelayKeyOverrideProcessingUntil(Func<bool> condition)
		{
			// The wrapper clears itself the first time the condition returns true.
			// ProcessKeyQueues calls it once per frame, so the delay lifts on the frame the
			// condition holds.
			Instance.keyOverrideCondition = () =>
			{
				if(!condition())
				{
					return false;
				}

				Instance.keyOverrideCondition = null;
				return true;
			};
		}

		/// <summary>
		/// Lifts both kinds of delay at once, but leaves the queued callbacks in place.
		/// </summary>
		public static void ClearKeyOverrideDelays()
		{
			Instance.keyOverrideProcessingDelay = 0;
			Instance.keyOverrideCondition = null;
		}

		public static void AddToKeyQueue(Func<bool> escapeCallback, bool fallthrough = false)
		{
			Instance.universalKeyOverrideQueue.Add(new KeyOverrideData(escapeCallback, fallthrough));
		}

		/// <summary>
		/// Removes only the topmost entry whose delegate equals the argument. Earlier duplicates
		/// stay queued.
		/// </summary>
		public static void RemoveFromKeyQueue(Func<bool> escapeCallback)
		{
			for(int i = Instance.universalKeyOverrideQueue.Count - 1; i >= 0; i--)
			{
				if(Instance.universalKeyOverrideQueue[i].Callback == escapeCallback)
				{
					Instance.universalKeyOverrideQueue.RemoveAt(i);
					break;
				}
			}
		}

		public static void AddToKeyQueue(KeyCode key, Func<bool> escapeCallback, bool fallthrough = false)
		{
			List<KeyOverrideData> queue;

			// The queue for a key is created on the first callback added for that key.
			if(!Instance.keyOverrideQueues.TryGetValue(key, out queue))
			{
				queue = new List<KeyOverrideData>();
				Instance.keyOverrideQueues.Add(key, queue);
			}

			queue.Add(new KeyOverrideData(escapeCallback, fallthrough));
		}

		public static void RemoveFromKeyQueue(KeyCode key, Func<bool> escapeCallback)
		{
			List<KeyOverrideData> queue;

			if(!Instance.keyOverrideQueues.TryGetValue(key, out queue))
			{
				return;
			}

			for(int i = queue.Count - 1; i >= 0; i--)
			{
				if(queue[i].Callback == escapeCallback)
				{
					queue.RemoveAt(i);
					break;
				}
			}
		}

		/// <summary>
		/// Returns early during transitions, while Alt is held, while a delay condition is unmet,
		/// or while the time delay is running.
		/// </summary>
		private void ProcessKeyQueues()
		{
			overriddenKeysThisFrame.Clear();

			if(TransitionManager.AreTransitionsRunning)
			{
				return;
			}

			if(Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
			{
				return;
			}

			if(keyOverrideCondition != null && !keyOverrideCondition())
			{
				return;
			}

			if(IsKeyOverrideProcessingDelayed)
			{
				return;
			}

			// First check the universal key overrides
			if(universalKeyOverrideQueue.Count > 0
			   && Input.anyKeyDown
			   && !Input.GetMouseButtonDown(0)
			   && !Input.GetMouseButtonDown(1)
			   && !Input.GetMouseButtonDown(2))
			{
				// Example: the stack holds A (no fall-through) with B (fall-through) on top. B
				// runs and returns true, so it is removed and falling through begins. A lacks
				// fall-through, so the loop stops and A stays queued. If B had returned false,
				// nothing would be removed.
				var fallingThrough = false;
				while(universalKeyOverrideQueue.Count > 0)
				{
					var item = universalKeyOverrideQueue[universalKeyOverrideQueue.Count - 1];
					if(fallingThrough && !item.FallThrough)
					{
						break;
					}

					var stopProcessing = item.Callback();
					if(stopProcessing)
					{
						universalKeyOverrideQueue.Remove(item);
						if(item.FallThrough)
						{
							fallingThrough = true;
							continue;
						}
					}

					break;
				}

				// A universal override handles the key press on its own, so the per-key queues are
				// skipped for this frame.
				return;
			}

			// Then the rest
			foreach(var queueKV in keyOverrideQueues)
			{
				// Unlike the universal queue, a callback returning false stops the loop here
				// before anything is removed.
				if(Input.GetKeyDown(queueKV.Key))
				{
					var queue = queueKV.Value;
					if(queue.Count == 0)
					{
						continue;
					}

					var fallingThrough = false;
					while(queue.Count > 0)
					{
						var item = queue[queue.Count - 1];
						if((fallingThrough && !item.FallThrough) || !item.Callback())
						{
							break;
						}

						queue.Remove(item);

						if(!item.FallThrough)
						{
							break;
						}

						fallingThrough = true;
					}

					// The key is recorded as overridden whenever its queue was non-empty, whether
					// or not any callback consumed it.
					overriddenKeysThisFrame.Add(queueKV.Key);
				}
			}
		}

		/// <summary>
		/// The delay settings are left unchanged; ClearKeyOverrideDelays resets those.
		/// </summary>
		public static void ClearKeyQueue()
		{
			Instance.overriddenKeysThisFrame.Clear();
			Instance.keyOverrideQueues.Clear();
			Instance.universalKeyOverrideQueue.Clear();
		}

		#endregion

		#region Updates

		/// <summary>
		/// Start sizes. When the registry outgrows an array, it is replaced with one twice the
		/// registry count.
		/// </summary>
		private IUnityUpdate[] uiObjectUpdateCache = new IUnityUpdate[256];
		private IUnityLateUpdate[] uiObjectLateUpdateCache = new IUnityLateUpdate[32];

		private void UpdateUserInterfaceObjects()
		{
			// The count is read before iterating, so objects removed during the loop do not change
			// how many slots are visited this frame.
			var count = uiObjectUpdateRegistry.Count;

			if(count > uiObjectUpdateCache.Length)
			{
				uiObjectUpdateCache = new IUnityUpdate[count * 2];
			}

			if(uiObjectUpdateRegistry.IsStale())
			{
				Array.Clear(uiObjectUpdateCache, 0, uiObjectUpdateCache.Length);
				uiObjectUpdateRegistry.CopyTo(uiObjectUpdateCache, 0);
			}

			for(int i = 0; i < count; i++)
			{
				var updater = uiObjectUpdateCache[i];

				// Destroyed updaters are removed from the set as they are found; inactive ones are
				// skipped but stay registered.
				if(updater.IsDestroyed)
				{
					uiObjectUpdateRegistry.Remove(updater);
				}
				else if(updater.IsActive)
				{
					updater.OnUnityUpdate();
				}
			}
		}

		#endregion

		#region Events

		#region Mouse

		/// <summary>
		/// overUIObjects holds the handlers currently under the mouse. leftUIObjects is per-frame
		/// scratch space for finding which ones the mouse has left.
		/// </summary>
		private readonly HashSet<IUnityMouseEventHandler> overUIObjects = new HashSet<IUnityMouseEventHandler>();
		private readonly HashSet<IUnityMouseEventHandler> leftUIObjects = new HashSet<IUnityMouseEventHandler>();

		private bool overUIElement;

		public static ReadOnlyHashSet<IUnityMouseEventHandler> CurrentOverUIObjects
		{
			get
			{
				if(Instance.readOnlyCurrentOverUIObjects == null)
				{
					Instance.readOnlyCurrentOverUIObjects = new ReadOnlyHashSet<IUnityMouseEventHandler>(Instance.overUIObjects);
				}

				return Instance.readOnlyCurrentOverUIObjects;
			}
		}

		public static bool IsPerformingUIBlockingRaycast;

		private ReadOnlyHashSet<IUnityMouseEventHandler> readOnlyCurrentOverUIObjects;

		/// <summary>
		/// Returns true when the last graphic raycast hit an element of this project's raycaster on
		/// a different object, no farther than the 3D hit. For example, a UI result at distance 2
		/// blocks a 3D hit at distance 5.
		/// </summary>
		private bool BlockedByUIElements(RaycastHit raycast3DHit, GameObject handlerObj)
		{
			if(handlerObj == null)
			{
				return false;
			}

			var pointerResults = DalrolinGraphicRaycaster.LastRaycastResults;
			if(pointerResults == null)
			{
				return false;
			}

			int count = pointerResults.Count;

			if(count == 0)
			{
				return false;
			}

			for(int i = 0; i < count; i++)
			{
				var result = pointerResults[i];
				if((result.module as DalrolinGraphicRaycaster) != null && result.gameObject != handlerObj && result.distance <= raycast3DHit.distance)
				{
					return true;
				}
			}

			return false;
		}

		private void ProcessMouseInputEvents()
		{
			var mousePosition = Input.mousePosition;
			var cameraToUse = CameraManager.DefaultRenderCamera;
			RaycastHit hit;
			// The ray reaches as far as the camera's clip range and only hits layers in its
			// culling mask. On a miss, every hovered handler gets an exit.
			if(!Physics.Raycast(cameraToUse.ScreenPointToRay(mousePosition), out hit, cameraToUse.farClipPlane - cameraToUse.nearClipPlane, cameraToUse.cullingMask))
			{
				if(overUIObjects.Count > 0)
				{
					foreach(var handler in overUIObjects)
					{
						handler.ProcessOnMouseExit();
					}
					overUIObjects.Clear();
				}
				return;
			}

			var trans = hit.transform;
			var body = hit.rigidbody;
			// The rigidbody is preferred, so UI components on a body's object are found even when
			// the ray hits a child collider.
			Component component = body != null ? body : (Component)trans;
			var obj = component.gameObject;

			if(BlockedByUIElements(hit, obj))
			{
				if(overUIObjects.Count > 0)
				{
					foreach(var handler in overUIObjects)
					{
						handler.ProcessOnMouseExit();
					}
					overUIObjects.Clear();
				}
				return;
			}

			// Every current handler starts as a candidate for leaving. Any handler found under the
			// ray this frame is taken back out below.
			leftUIObjects.UnionWith(overUIObjects);

			using(var objs = Collections.Generic.PooledList<UserInterfaceObject>.GetFreeCollection())
			{
				component.GetComponents(objs);
				// The hit point is given in the local space of hit.transform and passed to each
				// handler's over callback.
				Vector3 localPosition = trans.InverseTransformPoint(hit.point);
				foreach(var uiObject in objs)
				{
					var mouseHandler = uiObject as IUnityMouseEventHandler;
					if(mouseHandler == null || uiObject == null || !mouseHandler.IsActive || !uiObject.IsValidForActiveGameState)
					{
						continue;
					}

					// Enter fires only when the handler newly joins the set. Over fires every
					// frame it stays under the mouse.
					if(overUIObjects.Add(mouseHandler))
					{
						mouseHandler.ProcessOnMouseEnter();
					}
					mouseHandler.ProcessOnMouseOver(mousePosition, localPosition, true);
					leftUIObjects.Remove(mouseHandler);
				}
			}

			foreach(var uiObject in leftUIObjects)
			{
				overUIObjects.Remove(uiObject);
				uiObject.ProcessOnMouseExit();
			}

			leftUIObjects.Clear();
		}

		#endregion

		private readonly int uiLayer = 8;
		/// <summary>
		/// OnGUI runs after LateUpdate, so a value set there stays readable through the next frame
		/// until the reset at the end of LateUpdate.
		/// </summary>
		private static float mouseWheel;

		/// <summary>
		/// Late updaters follow the same cached-array scheme as UpdateUserInterfaceObjects.
		/// </summary>
		private void LateUpdate()
		{
			var count = uiObjectLateUpdateRegistry.Count;

			if(count > uiObjectLateUpdateCache.Length)
			{
				uiObjectLateUpdateCache = new IUnityLateUpdate[count * 2];
			}

			if(uiObjectLateUpdateRegistry.IsStale())
			{
				Array.Clear(uiObjectLateUpdateCache, 0, uiObjectLateUpdateCache.Length);
				uiObjectLateUpdateRegistry.CopyTo(uiObjectLateUpdateCache, 0);
			}

			for(int i = 0; i < count; i++)
			{
				var lateUpdater = uiObjectLateUpdateCache[i];

				if(lateUpdater.IsDestroyed)
				{
					uiObjectLateUpdateRegistry.Remove(lateUpdater);
				}
				else if(lateUpdater.IsActive)
				{
					lateUpdater.OnUnityLateUpdate();
				}
			}

			if(staleTextMeshes.Count > 0)
			{
				// Meshes submitted in the previous LateUpdate become reusable only now, so a mesh
				// is never overwritten in the same frame it was passed to Graphics.DrawMesh.
				for(int i = 0; i < staleTextMeshes.Count; i++)
				{
					cachedTextMeshes.Push(staleTextMeshes[i]);
				}

				staleTextMeshes.Clear();
			}

			if(batchedText.Count > 0)
			{
				for(int i = 0; i < batchedText.Count; i++)
				{
					var text = batchedText[i];
					// Graphics.DrawMesh draws for one frame only, so callers must queue their text
					// again every frame.
					Graphics.DrawMesh(text.Mesh, text.Position, text.Rotation, text.Material, text.Layer, text.Camera);

					staleTextMeshes.Add(text.Mesh);
					cachedTextBatches.Push(text);
				}

				batchedText.Clear();
			}

			mouseWheel = 0;
		}

		private void OnGUI()
		{
			if(Event.current.type == EventType.ScrollWheel)
			{
				// The scroll delta is reduced to a fixed step of plus or minus 0.1; its magnitude
				// is discarded. It is reset to zero at the end of LateUpdate.
				mouseWheel = -Event.current.delta.y < 0 ? -0.1f : 0.1f;
			}
		}

		public static float MouseWheel
		{
			get
			{
				return mouseWheel;
			}
		}

		#region Pixel Size

		/// <summary>
		/// A value of -1 means not yet measured. A resolution change resets it, and the next call
		/// to GetUserInterfacePixelSize measures again.
		/// </summary>
		private static float cachedPixelSize = -1f;

		private void UnityEvents_OnResolutionChangedEvent()
		{
			cachedPixelSize = -1f;
		}

		/// <summary>
		/// Measures one screen pixel's width in world units. It projects screen x 0 and x 1 through
		/// the UI camera at the manager's local z. If those map to x -4 and -3.99, the result is
		/// 0.01.
		/// </summary>
		public static float GetUserInterfacePixelSize()
		{
			if(cachedPixelSize <= 0)
			{
				var backWorld = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(new Vector3(0, 0, Instance.transform.localPosition.z));
				var rightWorld = CameraManager.UserInterfaceCamera.ScreenToWorldPoint(new Vector3(1, 0, Instance.transform.localPosition.z));

				cachedPixelSize = Mathf.Abs(backWorld.x - rightWorld.x);
			}

			return cachedPixelSize;
		}

		#endregion

		/// <summary>
		/// Caches one instance per closed generic type. It tries the registry first, then
		/// FindComponentInRootOfType, and repeats the lookup on every access while the result is
		/// null.
		/// </summary>
		public static class Controller<TUserInterfaceObject> where TUserInterfaceObject : UserInterfaceObject
		{
			private static TUserInterfaceObject instance;
			public static TUserInterfaceObject Instance
			{
				get
				{
					if(instance == null)
					{
						instance = UserInterfaceManager.AllUserInterfaceObjects.FirstOfTypeOrDefault<TUserInterfaceObject>(null);

						if(instance == null)
						{
							instance = FindComponentInRootOfType<TUserInterfaceObject>();
						}
					}

					return instance;
				}
			}
		}

		public static int UserInterfaceLayer
		{
			get
			{
				return Instance.uiLayer;
			}
		}

		public static class Colours
		{
			public static readonly Color Cyan = new Color(0.313f, 1f, 1f);
			public static readonly Color Orange = new Color(1f, 0.5f, 0f);
			public static readonly Color PaleOrange = new Color(1f, 0.784f, 0f);
			public static readonly Color White = Color.white;
			public static readonly Color Black = Color.black;
			public static readonly Color Grey = Color.gray;
			public static readonly Color Green = new Color(0.31f, 1f, 0.26f);
			public static readonly Color Red = new Color(1f, 0.258f, 0.258f);
		}

		#endregion

		#region Text Drawing

		/// <summary>
		/// Pools for text batches: queued entries and meshes are reused rather than allocated each
		/// frame.
		/// </summary>
		private Stack<QueuedText> cachedTextBatches = new Stack<QueuedText>(32);
		private List<QueuedText> batchedText = new List<QueuedText>(32);
		private List<Mesh> staleTextMeshes = new List<Mesh>(32);
		private Stack<Mesh> cachedTextMeshes = new Stack<Mesh>(32);
		private Dictionary<string, TextMeshPro> textPrototypes;


		/// <summary>
		/// Runs once. Prototypes are keyed by GameObject name, so child names must be unique or
		/// Dictionary.Add throws. They are deactivated and only serve to generate meshes.
		/// </summary>
		private void BuildTextPrototypes()
		{
			if(textPrototypes != null)
			{
				return;
			}

			textPrototypes = new Dictionary<string, TextMeshPro>();

			foreach(var proto in GetComponentsInChildren<TextMeshPro>(true))
			{
				textPrototypes.Add(proto.gameObject.name, proto);
				proto.gameObject.SetActive(false);
			}
		}

		private class QueuedText
		{
			public Mesh Mesh;
			public Material Material;
			public Vector3 Position;
			public Quaternion Rotation;
			public Camera Camera;
			public int Layer;
		}

		public static void DrawText(string text, string prototype, Vector3 position, Quaternion rotation, Camera camera, int layer, float size)
		{
			var instance = Instance;
			instance.BuildTextPrototypes();

			TextMeshPro proto;
			if(!instance.textPrototypes.TryGetValue(prototype, out proto))
			{
				// An unknown prototype name falls back to a prototype taken from all the loaded
				// ones. Text is dropped only if none exist.
				proto = Query<TextMeshPro>.Create(instance.textPrototypes.Values).FirstOrDefault(true);
			}

			if(proto == null)
			{
				return;
			}

			// The prototype is shared, so its mesh is copied into a pooled or new mesh; later
			// calls in the same frame then cannot change text already queued.
			proto.text = text;
			proto.fontSize = size;
			proto.ForceMeshUpdate(true);

			QueuedText queued;
			if(instance.cachedTextBatches.Count > 0)
			{
				queued = instance.cachedTextBatches.Pop();
			}
			else
			{
				queued = new QueuedText();
			}

			queued.Material = proto.fontSharedMaterial;
			queued.Position = position;
			queued.Rotation = rotation;
			queued.Camera = camera;
			queued.Layer = layer;

			if(instance.cachedTextMeshes.Count > 0)
			{
				queued.Mesh = instance.cachedTextMeshes.Pop();
				MeshUtilities.CopyMesh(proto.mesh, queued.Mesh);
			}
			else
			{
				queued.Mesh = Instantiate(proto.mesh, false);
			}

			// Nothing is drawn here. The entry waits for the next LateUpdate.
			instance.batchedText.Add(queued);
		}

		#endregion

		public static void PlayInterfaceClick()
		{
			// Attached to the world camera's transform.
			Instance.sfxEmitter.PlayAttachedSound("Click", 0f, 0.175f, Singleton<WorldCamera>.Instance.transform);
		}
	}

	/// <summary>
	/// Adds lazy access to a GameEntity component on the same object; GetComponent is retried on
	/// each access while the result is null.
	/// </summary>
	public class UserInterfaceObject<TGameEntity> : UserInterfaceObject
		where TGameEntity : GameEntity
	{
		private TGameEntity entity;
		public TGameEntity Entity
		{
			get
			{
				if(entity == null)
				{
					entity = GetComponent<TGameEntity>();
				}

				return entity;
			}
		}
	}
}
