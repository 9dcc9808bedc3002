/*
 * Turns a UI element into a drag source. At drag start it decides whether to take over the drag or
 * pass it up to a parent handler such as a scrolling list. When it takes over, it builds an icon
 * through OnCreateDragObject, moves it under the pointer, and marks itself as the static
 * ActiveDragItem. The _dragIntercepted flag routes the later OnDrag and OnEndDrag calls either to
 * the icon or up to the parent. FinishDrag, called at drag end or by a drop target, clears the
 * active item and destroys the icon.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragItem : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
{
    GameObject m_DraggingIcon;
    RectTransform m_DraggingPlane;

    /// <summary>
    /// Must be assigned whenever a drag can start, because it is called without a null check.
    /// </summary>
    public System.Func<GameObject> OnCreateDragObject;
    /// <summary>
    /// When null, every eligible drag starts.
    /// </summary>
    public System.Func<bool> CanStartDragging;

    bool _dragIntercepted;

    public bool dragOnSurfaces = true;

    /// <summary>
    /// Points to the item currently dragging its own icon, or null.
    /// </summary>
    public static DragItem ActiveDragItem;

    public bool IsValid
    {
        get
        {
            return Utils.IsAlive(m_DraggingIcon);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        IBeginDragHandler parentDragHandler = null;
        Canvas parentCanvas = null;

        if (transform.parent != null)
        {
            // The search starts at the parent, so this object's own drag handler is not found.
            parentDragHandler = transform.parent.GetComponentInParent<IBeginDragHandler>();
            parentCanvas = transform.parent.GetComponentInParent<Canvas>();
        }

        // swipe left/right for grid scrolling
        eventData.eligibleForClick = false;

        bool dragEligible = true;
        if (parentDragHandler != null)
        {
            // Measures the angle from straight down. For example, delta (0,-5) gives 0° and is
            // taken over, while delta (5,0) gives 90° and goes to the parent.
            float deltaAngle = Vector2.Angle(eventData.delta, new Vector2(0, -1));
            const float maxAngle = 75;
            if (deltaAngle > maxAngle)
            {
                dragEligible = false;
            }
        }

        if (dragEligible && parentCanvas != null)
        {
            if (CanStartDragging == null || CanStartDragging())
            {
                _dragIntercepted = true;
                ActiveDragItem = this;
                // The icon goes under the canvas and is made the last sibling so it draws on top.
                // IgnoreRaycast stops the icon from blocking the raycast that finds the drop
                // target.
                m_DraggingIcon = OnCreateDragObject();
                m_DraggingIcon.transform.SetParent(parentCanvas.transform, false);
                m_DraggingIcon.transform.SetAsLastSibling();
                m_DraggingIcon.AddComponent<IgnoreRaycast>();

                if (dragOnSurfaces)
                {
                    m_DraggingPlane = this.transform as RectTransform;
                }
                else
                {
                    m_DraggingPlane = parentCanvas.transform as RectTransform;
                }

                // Clearing this stops a completed drag from also counting as a click.
                eventData.eligibleForClick = false;
                SetDraggedPosition(eventData);
                return;
            }
        }

        if (transform.parent != null)
        {
            // A declined drag is forwarded as a message to the parent and its ancestors, and no
            // receiver is required.
            transform.parent.gameObject.SendMessageUpwards("OnBeginDrag", eventData, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (_dragIntercepted)
        {
            if (m_DraggingIcon != null)
            {
                SetDraggedPosition(eventData);
            }
        }
        else
        {
            if (transform.parent != null)
            {
                transform.parent.gameObject.SendMessageUpwards("OnDrag", eventData, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    void SetDraggedPosition(PointerEventData eventData)
    {
        // With dragOnSurfaces on, the plane follows whatever RectTransform the pointer is over, so
        // the icon takes that surface's rotation.
        if (dragOnSurfaces && eventData.pointerEnter != null && eventData.pointerEnter.transform as RectTransform != null)
        {
            m_DraggingPlane = eventData.pointerEnter.transform as RectTransform;
        }

        var rt = m_DraggingIcon.GetComponent<RectTransform>();
        Vector3 globalMousePos;
        // If the screen point does not hit the plane, the icon stays where it was.
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(m_DraggingPlane, eventData.position, eventData.pressEventCamera, out globalMousePos))
        {
            rt.position = globalMousePos;
            rt.rotation = m_DraggingPlane.rotation;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (_dragIntercepted)
        {
            FinishDrag();
            _dragIntercepted= false;
        }
        else
        {
            if (transform.parent != null)
            {
                transform.parent.gameObject.SendMessageUpwards("OnEndDrag", eventData, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public void FinishDrag()
    {
        // This can run twice for one drag, once from a drop target and once from OnEndDrag; the
        // null check keeps the second call from destroying anything again.
        ActiveDragItem = null;
        if (m_DraggingIcon != null)
        {
            Utils.Destroy(m_DraggingIcon);
        }
    }
}
