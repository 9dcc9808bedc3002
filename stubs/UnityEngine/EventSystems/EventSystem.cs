// Unity stand-in: UIBehaviour, EventSystem, raycasters and the standalone input module (mouse and touches from Input).
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    /// <summary>The last enabled EventSystem is current; each Update it runs its input module.</summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_systems = new List<EventSystem>();

        /// <summary>
        /// Here the system most recently enabled or assigned becomes current. In Unity, current is
        /// the first system in the list. Unity's OnEnable appends, so an earlier enabled system
        /// stays current there.
        /// </summary>
        public static EventSystem current
        {
            get => s_systems.Count > 0 ? s_systems[s_systems.Count - 1] : null;
            set
            {
                s_systems.Remove(value);
                s_systems.Add(value);
            }
        }

        public int pixelDragThreshold { get; set; } = 10;
        public GameObject currentSelectedGameObject { get; private set; }
        public BaseInputModule currentInputModule { get; private set; }
        /// <summary>
        /// Only stores the object; Unity also sends deselect and select events to the old and new
        /// selection.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        /// <summary>Every enabled raycaster's hits, topmost first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (BaseRaycaster raycaster in BaseRaycaster.All.ToArray())
            {
                if (raycaster != null && raycaster.IsActive())
                {
                    raycaster.Raycast(eventData, raycastResults);
                }
            }
            raycastResults.Sort(Compare);
        }

        /// <summary>
        /// Sorting layers take no part in this order, unlike Unity's comparer, which orders by
        /// sorting layer before sortingOrder.
        /// </summary>
        private static int Compare(RaycastResult lhs, RaycastResult rhs)
        {
            if (lhs.module != rhs.module)
            {
                Camera lc = lhs.module.eventCamera, rc = rhs.module.eventCamera;
                if (lc != null && rc != null && lc.depth != rc.depth)
                {
                    return rc.depth.CompareTo(lc.depth);
                }
                if (lhs.module.sortOrderPriority != rhs.module.sortOrderPriority)
                {
                    return rhs.module.sortOrderPriority.CompareTo(lhs.module.sortOrderPriority);
                }
                if (lhs.module.renderOrderPriority != rhs.module.renderOrderPriority)
                {
                    return rhs.module.renderOrderPriority.CompareTo(lhs.module.renderOrderPriority);
                }
            }
            if (lhs.sortingOrder != rhs.sortingOrder)
            {
                return rhs.sortingOrder.CompareTo(lhs.sortingOrder);
            }
            if (lhs.depth != rhs.depth)
            {
                return rhs.depth.CompareTo(lhs.depth);
            }
            if (lhs.distance != rhs.distance)
            {
                return lhs.distance.CompareTo(rhs.distance);
            }
            return lhs.index.CompareTo(rhs.index);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            current = this;
        }

        protected override void OnDisable()
        {
            s_systems.Remove(this);
            base.OnDisable();
        }

        /// <summary>
        /// Takes the first active module and calls only Process. Unity also ticks every module with
        /// UpdateModule and switches modules through ShouldActivateModule, ActivateModule and
        /// DeactivateModule.
        /// </summary>
        protected virtual void Update()
        {
            if (current != this)
            {
                return;
            }
            BaseInputModule module = null;
            foreach (BaseInputModule candidate in GetComponents<BaseInputModule>())
            {
                if (candidate.IsActive())
                {
                    module = candidate;
                    break;
                }
            }
            currentInputModule = module;
            module?.Process();
        }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> All = new List<BaseRaycaster>();

        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority => int.MinValue;
        public virtual int renderOrderPriority => int.MinValue;
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        protected override void OnEnable()
        {
            base.OnEnable();
            All.Add(this);
        }

        protected override void OnDisable()
        {
            All.Remove(this);
            base.OnDisable();
        }
    }

    public abstract class BaseInputModule : UIBehaviour
    {
        protected List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();
        protected EventSystem eventSystem => GetComponent<EventSystem>();
        public abstract void Process();

        protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
        {
            foreach (RaycastResult candidate in candidates)
            {
                if (candidate.gameObject != null)
                {
                    return candidate;
                }
            }
            return new RaycastResult();
        }
    }

    public abstract class PointerInputModule : BaseInputModule
    {
        public const int kMouseLeftId = -1;

        protected Dictionary<int, PointerEventData> m_PointerData = new Dictionary<int, PointerEventData>();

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

        /// <summary>Moves the pointer to position and raycasts under it.</summary>
        protected PointerEventData UpdatePointer(int id, Vector2 position)
        {
            bool created = GetPointerData(id, out PointerEventData data, true);
            data.delta = created ? Vector2.zero : position - data.position;
            data.position = position;
            eventSystem.RaycastAll(data, m_RaycastResultCache);
            data.pointerCurrentRaycast = FindFirstRaycast(m_RaycastResultCache);
            m_RaycastResultCache.Clear();
            // pointerEnter is set directly and no pointer enter or exit events are sent, whereas
            // Unity sends them as the hovered object changes.
            data.pointerEnter = data.pointerCurrentRaycast.gameObject;
            return data;
        }

        /// <summary>Press: pointer down, remembers the press and drag targets. Release: pointer up, click or drop, end of drag.</summary>
        protected void ProcessPress(PointerEventData data, bool pressed, bool released)
        {
            GameObject over = data.pointerCurrentRaycast.gameObject;
            if (pressed)
            {
                data.eligibleForClick = true;
                data.delta = Vector2.zero;
                data.dragging = false;
                data.useDragThreshold = true;
                data.pressPosition = data.position;
                data.pointerPressRaycast = data.pointerCurrentRaycast;
                // A press here sends no initialize-potential-drag event, keeps no click count and
                // leaves the selection unchanged, unlike Unity's module.
                GameObject pressed0 = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler)
                    ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                data.pointerPress = pressed0;
                data.rawPointerPress = over;
                data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
            }
            if (released)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
                if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
                {
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
                }
                else if (data.pointerDrag != null && data.dragging)
                {
                    ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.dropHandler);
                }
                data.eligibleForClick = false;
                data.pointerPress = null;
                data.rawPointerPress = null;
                if (data.pointerDrag != null && data.dragging)
                {
                    ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
                }
                data.dragging = false;
                data.pointerDrag = null;
            }
        }

        protected void ProcessDrag(PointerEventData data)
        {
            if (!data.IsPointerMoving() || data.pointerDrag == null)
            {
                return;
            }
            float threshold = eventSystem.pixelDragThreshold;
            if (!data.dragging && (!data.useDragThreshold || (data.pressPosition - data.position).sqrMagnitude >= threshold * threshold))
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                data.dragging = true;
            }
            if (data.dragging)
            {
                if (data.pointerPress != data.pointerDrag)
                {
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                    data.eligibleForClick = false;
                    data.pointerPress = null;
                    data.rawPointerPress = null;
                }
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
            }
        }
    }

    /// <summary>Reads the mouse position and left button from Input each frame.</summary>
    public class StandaloneInputModule : PointerInputModule
    {
        /// <summary>
        /// Only the left mouse button is read. Unity's module also handles touches, the right and
        /// middle buttons, scrolling, and submit, cancel and move navigation.
        /// </summary>
        public override void Process()
        {
            PointerEventData mouse = UpdatePointer(kMouseLeftId, Input.mousePosition);
            ProcessPress(mouse, Input.GetMouseButtonDown(0), Input.GetMouseButtonUp(0));
            if (Input.GetMouseButton(0))
            {
                ProcessDrag(mouse);
            }
        }
    }
}
