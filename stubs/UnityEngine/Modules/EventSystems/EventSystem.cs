// Stand-in for UnityEngine.EventSystems EventSystem, BaseRaycaster, BaseInputModule,
// PointerInputModule and StandaloneInputModule (engine UI event module): each frame the mouse is
// cast against the enabled raycasters and enter/exit/down/up/click go to the handlers hit.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        GameObject m_Selected;
        bool selecting;

        public static EventSystem current
        {
            get { return systems.Count > 0 ? systems[0] : null; }
            // Any non-null value is moved or inserted to the front here, even one not yet enabled;
            // Unity reorders only a system already in its list and logs an error for an unknown
            // one.
            set
            {
                systems.Remove(value);
                if (value != null) systems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject { get { return m_Selected; } }

        /// <summary>
        /// The first BaseInputModule component is used whether or not it wants to run; Unity picks,
        /// among the system's modules, an active one that asks to be activated.
        /// </summary>
        public BaseInputModule currentInputModule { get { return GetComponent<BaseInputModule>(); } }

        /// <summary>
        /// Only the field changes: unlike Unity, no deselect event goes to the old selection and no
        /// select event to the new one.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selecting) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
            selecting = true;
            m_Selected = selected;
            selecting = false;
        }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }

        /// <summary>Results of every active raycaster, best first: higher sort and render priority, sorting order and depth, then nearer.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (var raycaster in BaseRaycaster.raycasters.ToArray())
                if (raycaster != null && raycaster.IsActive())
                    raycaster.Raycast(eventData, raycastResults);
            raycastResults.Sort(Compare);
        }

        /// <summary>
        /// Unlike Unity's comparer, results from differing modules are not first ordered by their
        /// event cameras' depth, and sortingLayer is compared by its stored id rather than by the
        /// layer's order value.
        /// </summary>
        static int Compare(RaycastResult a, RaycastResult b)
        {
            if (a.module != b.module)
            {
                if (a.module.sortOrderPriority != b.module.sortOrderPriority) return b.module.sortOrderPriority.CompareTo(a.module.sortOrderPriority);
                if (a.module.renderOrderPriority != b.module.renderOrderPriority) return b.module.renderOrderPriority.CompareTo(a.module.renderOrderPriority);
            }
            if (a.sortingLayer != b.sortingLayer) return b.sortingLayer.CompareTo(a.sortingLayer);
            if (a.sortingOrder != b.sortingOrder) return b.sortingOrder.CompareTo(a.sortingOrder);
            if (a.depth != b.depth) return b.depth.CompareTo(a.depth);
            if (a.distance != b.distance) return a.distance.CompareTo(b.distance);
            return a.index.CompareTo(b.index);
        }

        /// <summary>True while the mouse is over a UI object.</summary>
        public bool IsPointerOverGameObject()
        {
            var module = currentInputModule as PointerInputModule;
            var data = module != null ? module.GetLastPointerEventData(PointerInputModule.kMouseLeftId) : null;
            return data != null && data.pointerEnter != null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!systems.Contains(this)) systems.Add(this);
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
            base.OnDisable();
        }

        protected virtual void Update()
        {
            if (current != this) return;
            var module = currentInputModule;
            if (module != null && module.IsActive()) module.Process();
        }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> raycasters = new List<BaseRaycaster>();

        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority { get { return int.MinValue; } }
        public virtual int renderOrderPriority { get { return int.MinValue; } }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!raycasters.Contains(this)) raycasters.Add(this);
        }

        protected override void OnDisable()
        {
            raycasters.Remove(this);
            base.OnDisable();
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        protected readonly List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();

        protected EventSystem eventSystem { get { return GetComponent<EventSystem>(); } }

        public abstract void Process();

        protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
        {
            foreach (var c in candidates)
                if (c.gameObject != null) return c;
            return new RaycastResult();
        }

        /// <summary>Objects under newEnter from the root down, which receive enter in that order.</summary>
        static List<GameObject> Chain(GameObject go)
        {
            var list = new List<GameObject>();
            for (var t = go != null ? go.transform : null; t != null; t = t.parent) list.Insert(0, t.gameObject);
            return list;
        }

        /// <summary>Sends exit to the objects the pointer left and enter to those it entered, up and down the hierarchy.</summary>
        protected void HandlePointerExitAndEnter(PointerEventData data, GameObject newEnter)
        {
            if (data.pointerEnter == newEnter) return;
            var oldChain = Chain(data.pointerEnter);
            var newChain = Chain(newEnter);
            for (int i = oldChain.Count - 1; i >= 0; i--)
            {
                if (newChain.Contains(oldChain[i])) continue;
                ExecuteEvents.Execute<IPointerExitHandler>(oldChain[i], h => h.OnPointerExit(data));
                data.hovered.Remove(oldChain[i]);
            }
            data.pointerEnter = newEnter;
            // Enter is sent root first here, while Unity sends it from newEnter upward until the
            // ancestor shared with the old chain.
            foreach (var go in newChain)
            {
                if (oldChain.Contains(go)) continue;
                ExecuteEvents.Execute<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));
                data.hovered.Add(go);
            }
        }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;
        public const int kMouseRightId = -2;
        public const int kMouseMiddleId = -3;

        protected Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();

        /// <summary>The pointer's event data; made when missing and create is set. True when it was made.</summary>
        protected bool GetPointerData(int id, out PointerEventData data, bool create)
        {
            if (!m_PointerData.TryGetValue(id, out data) && create)
            {
                data = new PointerEventData(eventSystem) { pointerId = id };
                m_PointerData.Add(id, data);
                return true;
            }
            return false;
        }

        protected internal PointerEventData GetLastPointerEventData(int id)
        {
            PointerEventData data;
            GetPointerData(id, out data, false);
            return data;
        }
    }

    public class StandaloneInputModule : PointerInputModule
    {
        /// <summary>One frame of mouse input: cast, enter/exit, then press and release of each button.</summary>
        public override void Process()
        {
            // Only hover, press, release and click are handled; Unity's module also sends drag,
            // drop, scroll, select and submit events and handles touch input.
            var system = eventSystem;
            if (system == null) return;
            Vector2 mouse = Input.mousePosition;

            PointerEventData left;
            GetPointerData(kMouseLeftId, out left, true);
            left.Reset();
            left.delta = mouse - left.position;
            left.position = mouse;
            system.RaycastAll(left, m_RaycastResultCache);
            var hit = FindFirstRaycast(m_RaycastResultCache);
            m_RaycastResultCache.Clear();
            left.pointerCurrentRaycast = hit;
            HandlePointerExitAndEnter(left, hit.gameObject);

            ProcessButton(kMouseLeftId, 0, PointerEventData.InputButton.Left, left);
            ProcessButton(kMouseRightId, 1, PointerEventData.InputButton.Right, left);
            ProcessButton(kMouseMiddleId, 2, PointerEventData.InputButton.Middle, left);
        }

        void ProcessButton(int id, int mouseButton, PointerEventData.InputButton button, PointerEventData source)
        {
            PointerEventData data;
            GetPointerData(id, out data, true);
            if (data != source)
            {
                data.Reset();
                data.position = source.position;
                data.delta = source.delta;
                data.pointerCurrentRaycast = source.pointerCurrentRaycast;
                data.pointerEnter = source.pointerEnter;
            }
            data.button = button;
            var current = source.pointerCurrentRaycast.gameObject;

            if (Input.GetMouseButtonDown(mouseButton))
            {
                data.eligibleForClick = true;
                data.pressPosition = data.position;
                data.pointerPressRaycast = data.pointerCurrentRaycast;
                var pressed = ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(current, h => h.OnPointerDown(data));
                if (pressed == null) pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(current);
                float now = Time.unscaledTime;
                data.clickCount = pressed == data.lastPress && now - data.clickTime < 0.3f ? data.clickCount + 1 : 1;
                data.clickTime = now;
                data.pointerPress = pressed;
                data.rawPointerPress = current;
            }

            if (Input.GetMouseButtonUp(mouseButton))
            {
                ExecuteEvents.Execute<IPointerUpHandler>(data.pointerPress, h => h.OnPointerUp(data));
                var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(current);
                if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
                    ExecuteEvents.Execute<IPointerClickHandler>(data.pointerPress, h => h.OnPointerClick(data));
                data.eligibleForClick = false;
                data.lastPress = data.pointerPress;
                data.pointerPress = null;
                data.rawPointerPress = null;
            }
        }
    }

    internal static class ExecuteEvents
    {
        static bool ShouldSend<T>(Component c) where T : class, IEventSystemHandler
        {
            var b = c as Behaviour;
            return c is T && (b == null || b.isActiveAndEnabled);
        }

        /// <summary>Calls the handler on every enabled component of target that implements T; true if any did.</summary>
        public static bool Execute<T>(GameObject target, System.Action<T> functor) where T : class, IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy) return false;
            bool any = false;
            var components = new List<Component>();
            target.GetComponents(components);
            foreach (var c in components)
                if (ShouldSend<T>(c)) { functor(c as T); any = true; }
            return any;
        }

        /// <summary>The first object from root upwards with an enabled handler for T.</summary>
        public static GameObject GetEventHandler<T>(GameObject root) where T : class, IEventSystemHandler
        {
            var components = new List<Component>();
            for (var t = root != null ? root.transform : null; t != null; t = t.parent)
            {
                t.GetComponents(components);
                foreach (var c in components)
                    if (ShouldSend<T>(c)) return t.gameObject;
            }
            return null;
        }

        public static GameObject ExecuteHierarchy<T>(GameObject root, System.Action<T> functor) where T : class, IEventSystemHandler
        {
            var target = GetEventHandler<T>(root);
            Execute(target, functor);
            return target;
        }
    }
}
