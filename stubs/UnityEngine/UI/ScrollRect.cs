// Unity stand-in: ScrollRect, with content and view bounds, normalized positions and dragging computed for real (no inertia).
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's ScrollRect, this stub has no LateUpdate, scroll-wheel handler, scrollbars or
    /// layout work, so content never glides or springs back after a drag.
    /// </summary>
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Unity's enum also has Clamped (2); this stub lacks it.
        /// </summary>
        public enum MovementType
        {
            Unrestricted = 0,
            Elastic = 1,
        }

        [SerializeField] private RectTransform _content;
        [SerializeField] private bool _horizontal = true;
        [SerializeField] private bool _vertical = true;
        [SerializeField] private MovementType _movementType = MovementType.Elastic;
        [NonSerialized] private bool _dragging;
        [NonSerialized] private Vector2 _pointerStartLocalCursor;
        [NonSerialized] private Vector2 _contentStartPosition;
        [NonSerialized] protected Bounds m_ContentBounds;
        [NonSerialized] protected Bounds m_ViewBounds;

        public RectTransform content { get => _content; set => _content = value; }
        public bool horizontal { get => _horizontal; set => _horizontal = value; }
        public bool vertical { get => _vertical; set => _vertical = value; }

        /// <summary>Kept as set: content moves only by dragging and by the normalized positions.</summary>
        public Vector2 velocity { get; set; }

        protected RectTransform viewRect => (RectTransform)transform;

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition { get => GetNormalizedPosition(0); set => SetNormalizedPosition(value, 0); }

        public float verticalNormalizedPosition { get => GetNormalizedPosition(1); set => SetNormalizedPosition(value, 1); }

        /// <summary>0 when the content's low edge meets the view's low edge, 1 at the other end.</summary>
        private float GetNormalizedPosition(int axis)
        {
            UpdateBounds();
            float contentSize = m_ContentBounds.size[axis];
            float viewSize = m_ViewBounds.size[axis];
            float viewMin = m_ViewBounds.min[axis];
            float contentMin = m_ContentBounds.min[axis];
            if (contentSize <= viewSize)
            {
                return viewMin > contentMin ? 1f : 0f;
            }
            return (viewMin - contentMin) / (contentSize - viewSize);
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (_content == null)
            {
                return;
            }
            UpdateBounds();
            float hiddenLength = m_ContentBounds.size[axis] - m_ViewBounds.size[axis];
            float contentMin = m_ViewBounds.min[axis] - value * hiddenLength;
            Vector3 localPosition = _content.localPosition;
            float newPosition = localPosition[axis] + contentMin - m_ContentBounds.min[axis];
            if (Math.Abs(localPosition[axis] - newPosition) > 0.01f)
            {
                localPosition[axis] = newPosition;
                _content.localPosition = localPosition;
                UpdateBounds();
            }
        }

        /// <summary>View bounds in the view's space; content bounds in the same space, grown to the view size around the content's pivot.</summary>
        protected void UpdateBounds()
        {
            Rect view = viewRect.rect;
            m_ViewBounds = new Bounds(view.center, view.size);
            if (_content == null)
            {
                m_ContentBounds = new Bounds();
                return;
            }
            var corners = new Vector3[4];
            _content.GetWorldCorners(corners);
            Matrix4x4 toView = viewRect.worldToLocalMatrix;
            var bounds = new Bounds(toView.MultiplyPoint3x4(corners[0]), Vector3.zero);
            for (int i = 1; i < 4; i++)
            {
                bounds.Encapsulate(toView.MultiplyPoint3x4(corners[i]));
            }
            Vector3 size = bounds.size;
            Vector3 center = bounds.center;
            Vector2 pivot = _content.pivot;
            Vector3 excess = m_ViewBounds.size - size;
            if (excess.x > 0f)
            {
                center.x -= excess.x * (pivot.x - 0.5f);
                size.x = m_ViewBounds.size.x;
            }
            if (excess.y > 0f)
            {
                center.y -= excess.y * (pivot.y - 0.5f);
                size.y = m_ViewBounds.size.y;
            }
            m_ContentBounds = new Bounds(center, size);
        }

        private Vector2 CalculateOffset(Vector2 delta)
        {
            Vector2 offset = Vector2.zero;
            if (_movementType == MovementType.Unrestricted)
            {
                return offset;
            }
            Vector2 min = m_ContentBounds.min;
            Vector2 max = m_ContentBounds.max;
            if (_horizontal)
            {
                min.x += delta.x;
                max.x += delta.x;
                if (min.x > m_ViewBounds.min.x)
                {
                    offset.x = m_ViewBounds.min.x - min.x;
                }
                else if (max.x < m_ViewBounds.max.x)
                {
                    offset.x = m_ViewBounds.max.x - max.x;
                }
            }
            if (_vertical)
            {
                min.y += delta.y;
                max.y += delta.y;
                if (max.y < m_ViewBounds.max.y)
                {
                    offset.y = m_ViewBounds.max.y - max.y;
                }
                else if (min.y > m_ViewBounds.min.y)
                {
                    offset.y = m_ViewBounds.min.y - min.y;
                }
            }
            return offset;
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            if (!_horizontal)
            {
                position.x = _content.anchoredPosition.x;
            }
            if (!_vertical)
            {
                position.y = _content.anchoredPosition.y;
            }
            if (position != _content.anchoredPosition)
            {
                _content.anchoredPosition = position;
                UpdateBounds();
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || _content == null)
            {
                return;
            }
            UpdateBounds();
            RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out _pointerStartLocalCursor);
            _contentStartPosition = _content.anchoredPosition;
            _dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!_dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive())
            {
                return;
            }
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(viewRect, eventData.position, eventData.pressEventCamera, out Vector2 cursor))
            {
                return;
            }
            UpdateBounds();
            Vector2 position = _contentStartPosition + (cursor - _pointerStartLocalCursor);
            // Unity adds this offset and then, for Elastic, takes back a rubber-band amount so
            // content can be pulled past the edge; here the whole offset is applied, so Elastic
            // content stops hard at the view's edges while dragging, as Unity's Clamped does.
            SetContentAnchoredPosition(position + CalculateOffset(position - _content.anchoredPosition));
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                _dragging = false;
            }
        }

        protected override void OnDisable()
        {
            _dragging = false;
            base.OnDisable();
        }
    }
}
