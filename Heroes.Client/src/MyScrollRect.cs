namespace UnityEngine.UI
{
    /// <summary>
    /// The game's ScrollRect: opens the view rectangle and the viewport's share of the content to
    /// the windows, and can scroll an object of the content into the middle of the view.
    /// </summary>
    public class MyScrollRect : ScrollRect
    {
        public new RectTransform viewRect
        {
            get { return base.viewRect; }
        }

        /// <summary>
        /// The view's size over the content's size on each axis: 1 when the content fits, 0.25 when
        /// the content is four views long.
        /// </summary>
        public Vector2 normalizedViewportSize
        {
            get
            {
                UpdateBounds();
                Vector3 content = m_ContentBounds.size;
                Vector3 view = m_ViewBounds.size;
                return new Vector2(content.x > 0f ? Mathf.Min(1f, view.x / content.x) : 1f,
                                   content.y > 0f ? Mathf.Min(1f, view.y / content.y) : 1f);
            }
        }

        /// <summary>
        /// Moves the content like verticalNormalizedPosition, but keeps the velocity of a running
        /// fling.
        /// </summary>
        public float customVerticalNormalizedPosition
        {
            set
            {
                Vector2 keptVelocity = velocity;
                SetNormalizedPosition(value, 1);
                velocity = keptVelocity;
            }
        }

        /// <summary>
        /// True when the content is longer than the view on the axis (0 horizontal, 1 vertical), so
        /// there is something to scroll.
        /// </summary>
        public bool IsOverflow(int axis)
        {
            UpdateBounds();
            return m_ContentBounds.size[axis] > m_ViewBounds.size[axis];
        }

        /// <summary>
        /// Scrolls so that the target (an object inside the content) stands in the middle of the
        /// view, as far as the content's ends allow.
        /// </summary>
        public void CustomSetPosition(GameObject target)
        {
            if (content == null || target == null)
            {
                return;
            }
            UpdateBounds();
            Vector3 targetInView = viewRect.InverseTransformPoint(target.transform.position);
            for (int axis = 0; axis < 2; axis++)
            {
                if ((axis == 0 && !horizontal) || (axis == 1 && !vertical) || !IsOverflow(axis))
                {
                    continue;
                }
                float hiddenLength = m_ContentBounds.size[axis] - m_ViewBounds.size[axis];
                float position = axis == 0 ? horizontalNormalizedPosition : verticalNormalizedPosition;
                position += (targetInView[axis] - m_ViewBounds.center[axis]) / hiddenLength;
                SetNormalizedPosition(Mathf.Clamp01(position), axis);
            }
        }
    }
}
