// Unity stand-in: layout components as data holders (no layout pass runs), and LayoutUtility over ILayoutElement.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
    }

    public interface ILayoutIgnorer
    {
        bool ignoreLayout { get; }
    }

    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        [SerializeField] private bool _ignoreLayout;
        [SerializeField] private float _minWidth = -1f;
        [SerializeField] private float _minHeight = -1f;
        [SerializeField] private float _preferredWidth = -1f;
        [SerializeField] private float _preferredHeight = -1f;
        [SerializeField] private float _flexibleWidth = -1f;
        [SerializeField] private float _flexibleHeight = -1f;
        [SerializeField] private int _layoutPriority = 1;

        /// <summary>
        /// The setters only store the value in this stub, whereas Unity's LayoutElement also marks
        /// the layout for a rebuild when a value changes.
        /// </summary>
        public virtual bool ignoreLayout { get => _ignoreLayout; set => _ignoreLayout = value; }
        public virtual float minWidth { get => _minWidth; set => _minWidth = value; }
        public virtual float minHeight { get => _minHeight; set => _minHeight = value; }
        public virtual float preferredWidth { get => _preferredWidth; set => _preferredWidth = value; }
        public virtual float preferredHeight { get => _preferredHeight; set => _preferredHeight = value; }
        public virtual float flexibleWidth { get => _flexibleWidth; set => _flexibleWidth = value; }
        public virtual float flexibleHeight { get => _flexibleHeight; set => _flexibleHeight = value; }
        public virtual int layoutPriority { get => _layoutPriority; set => _layoutPriority = value; }

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour
    {
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public int constraintCount { get; set; } = 2;
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode
        {
            PreferredSize = 2,
        }

        /// <summary>
        /// Defaults to 0, a value this enum leaves unnamed; Unity names it Unconstrained.
        /// </summary>
        public FitMode verticalFit { get; set; }
    }

    /// <summary>Reads the layout properties of the enabled ILayoutElement components on an object, highest priority winning.</summary>
    public static class LayoutUtility
    {
        public static float GetPreferredSize(RectTransform rect, int axis) => axis == 0 ? GetPreferredWidth(rect) : GetPreferredHeight(rect);
        public static float GetMinWidth(RectTransform rect) => GetLayoutProperty(rect, e => e.minWidth, 0f);
        public static float GetMinHeight(RectTransform rect) => GetLayoutProperty(rect, e => e.minHeight, 0f);
        public static float GetPreferredWidth(RectTransform rect) => Math.Max(GetMinWidth(rect), GetLayoutProperty(rect, e => e.preferredWidth, 0f));
        public static float GetPreferredHeight(RectTransform rect) => Math.Max(GetMinHeight(rect), GetLayoutProperty(rect, e => e.preferredHeight, 0f));

        public static float GetLayoutProperty(RectTransform rect, Func<ILayoutElement, float> property, float defaultValue)
        {
            if (rect == null)
            {
                return 0f;
            }
            float best = defaultValue;
            int bestPriority = int.MinValue;
            foreach (ILayoutElement element in rect.GetComponents<ILayoutElement>())
            {
                if (element is Behaviour behaviour && !behaviour.isActiveAndEnabled)
                {
                    continue;
                }
                if (element is ILayoutIgnorer ignorer && ignorer.ignoreLayout)
                {
                    continue;
                }
                float value = property(element);
                if (value < 0f)
                {
                    continue;
                }
                if (element.layoutPriority > bestPriority)
                {
                    best = value;
                    bestPriority = element.layoutPriority;
                }
                else if (element.layoutPriority == bestPriority && value > best)
                {
                    best = value;
                }
            }
            return best;
        }
    }
}
