// Unity stand-in: UI graphics (Graphic, Text, Image), VertexHelper, RectMask2D and the GraphicRaycaster over graphic rectangles.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public sealed class VertexHelper : IDisposable
    {
        private readonly List<Vector3> _positions = new List<Vector3>();
        private readonly List<Color> _colors = new List<Color>();
        private readonly List<Vector2> _uvs = new List<Vector2>();
        private readonly List<int> _indices = new List<int>();

        public void Clear()
        {
            _positions.Clear();
            _colors.Clear();
            _uvs.Clear();
            _indices.Clear();
        }

        public void AddVert(Vector3 position, Color color, Vector2 uv0)
        {
            _positions.Add(position);
            _colors.Add(color);
            _uvs.Add(uv0);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            _indices.Add(idx0);
            _indices.Add(idx1);
            _indices.Add(idx2);
        }

        /// <summary>
        /// Vertex colours are never copied into the mesh in this stub. Unity's FillMesh also sets
        /// the mesh colours, as well as normals, tangents and the further UV sets.
        /// </summary>
        public void FillMesh(Mesh mesh)
        {
            mesh.vertices = _positions.ToArray();
            mesh.uv = _uvs.ToArray();
            mesh.triangles = _indices.ToArray();
            mesh.RecalculateBounds();
        }

        public void Dispose() => Clear();
    }

    /// <summary>
    /// Nothing is drawn; a graphic marked dirty has OnPopulateMesh called at the next canvas update, so
    /// overrides run as in Unity. Graphics are raycast by their rectangles.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        private static readonly HashSet<Graphic> s_dirty = new HashSet<Graphic>();
        private static Material s_defaultMaterial;
        [SerializeField] private Color _color = Color.white;
        [SerializeField] private Material _material;
        [SerializeField] private bool _raycastTarget = true;
        [NonSerialized] private Mesh _mesh;

        public static Material defaultGraphicMaterial => s_defaultMaterial ??= new Material { name = "Default UI Material" };
        public virtual Material defaultMaterial => defaultGraphicMaterial;

        public virtual Color color
        {
            get => _color;
            set
            {
                if (_color != value)
                {
                    _color = value;
                    SetVerticesDirty();
                }
            }
        }

        public virtual Material material
        {
            get => _material != null ? _material : defaultMaterial;
            set
            {
                _material = value;
                SetMaterialDirty();
            }
        }

        public virtual bool raycastTarget { get => _raycastTarget; set => _raycastTarget = value; }

        public RectTransform rectTransform => transform as RectTransform;
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>();

        /// <summary>The nearest canvas above (or on) this graphic.</summary>
        public Canvas canvas
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    // Any Canvas counts here, even a disabled one, and nothing is cached. Unity's
                    // Graphic takes the nearest canvas that is active and enabled.
                    Canvas found = t.GetComponent<Canvas>();
                    if (found != null)
                    {
                        return found;
                    }
                }
                return null;
            }
        }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        /// <summary>
        /// Does nothing in this stub, whereas in Unity it registers the graphic for a layout
        /// rebuild.
        /// </summary>
        public virtual void SetLayoutDirty()
        {
        }

        public virtual void SetVerticesDirty() => s_dirty.Add(this);

        /// <summary>
        /// Does nothing in this stub, so a changed material has no effect here; in Unity it
        /// registers the graphic for a material rebuild.
        /// </summary>
        public virtual void SetMaterialDirty()
        {
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }

        internal static void RebuildDirty()
        {
            var dirty = new List<Graphic>(s_dirty);
            s_dirty.Clear();
            foreach (Graphic graphic in dirty)
            {
                if (graphic != null && graphic.IsActive() && graphic.rectTransform != null)
                {
                    graphic.UpdateGeometry();
                }
            }
        }

        protected virtual void UpdateGeometry()
        {
            using (var vh = new VertexHelper())
            {
                OnPopulateMesh(vh);
                _mesh ??= new Mesh { name = "Graphic Mesh" };
                vh.FillMesh(_mesh);
            }
        }

        /// <summary>A quad over the rectangle in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = GetPixelAdjustedRect();
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), color, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), color, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), color, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), color, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        /// <summary>
        /// Returns the rect unchanged, while Unity snaps it to pixels when the canvas is pixel
        /// perfect.
        /// </summary>
        public Rect GetPixelAdjustedRect() => rectTransform.rect;

        /// <summary>
        /// Asks the raycast filters on this object and its parents (CanvasGroup, RectMask2D, the game's
        /// ICanvasRaycastFilter components); a canvas that overrides sorting ends the walk.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            // Unity's Graphic.Raycast first returns false for a graphic that is not active and
            // enabled; this stub goes straight to the filters.
            bool ignoreParentGroups = false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (Component c in t.GetComponents<Component>())
                {
                    if (c is Canvas childCanvas && childCanvas.overrideSorting)
                    {
                        stop = true;
                    }
                    if (!(c is ICanvasRaycastFilter filter) || (c is Behaviour b && !b.isActiveAndEnabled))
                    {
                        continue;
                    }
                    if (c is CanvasGroup group)
                    {
                        if (ignoreParentGroups)
                        {
                            continue;
                        }
                        ignoreParentGroups = group.ignoreParentGroups;
                    }
                    if (!filter.IsRaycastLocationValid(sp, eventCamera))
                    {
                        return false;
                    }
                }
                if (stop)
                {
                    break;
                }
            }
            return true;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] private string _text = string.Empty;

        public virtual string text
        {
            get => _text;
            set
            {
                value ??= string.Empty;
                if (_text != value)
                {
                    _text = value;
                    SetVerticesDirty();
                }
            }
        }

        public Font font { get; set; }
        /// <summary>
        /// These are plain properties in this stub, so changing them marks nothing dirty. Unity's
        /// Text sets its vertices and layout dirty when font, size, style or spacing change.
        /// </summary>
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public float lineSpacing { get; set; } = 1f;
        private float CharWidth => fontSize * 0.5f;
        private float LineHeight => fontSize * 1.15f * lineSpacing;

        /// <summary>Estimated from the text: half the font size per character (nothing is rendered).</summary>
        public virtual float preferredWidth
        {
            get
            {
                float widest = 0f;
                foreach (string line in _text.Split('\n'))
                {
                    widest = Math.Max(widest, line.Length * CharWidth);
                }
                return widest;
            }
        }

        /// <summary>Lines after wrapping to the current width, times the line height.</summary>
        public virtual float preferredHeight
        {
            get
            {
                float width = rectTransform != null ? rectTransform.rect.width : 0f;
                int lines = 0;
                foreach (string line in _text.Split('\n'))
                {
                    float lineWidth = line.Length * CharWidth;
                    lines += width > 0f ? Math.Max(1, (int)Math.Ceiling(lineWidth / width)) : 1;
                }
                return lines * LineHeight;
            }
        }

        public virtual float minWidth => 0f;
        public virtual float minHeight => 0f;
        public virtual float flexibleWidth => -1f;
        public virtual float flexibleHeight => -1f;
        public virtual int layoutPriority => 0;

        public virtual void CalculateLayoutInputHorizontal()
        {
        }

        public virtual void CalculateLayoutInputVertical()
        {
        }
    }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite _sprite;
        [SerializeField] private float _fillAmount = 1f;

        public Sprite sprite
        {
            get => _sprite;
            set
            {
                if (_sprite != value)
                {
                    _sprite = value;
                    SetAllDirty();
                }
            }
        }

        public float fillAmount
        {
            get => _fillAmount;
            set
            {
                float clamped = Mathf.Clamp01(value);
                if (_fillAmount != clamped)
                {
                    _fillAmount = clamped;
                    SetVerticesDirty();
                }
            }
        }
    }

    /// <summary>Clips raycasts to its own rectangle.</summary>
    public class RectMask2D : UIBehaviour, ICanvasRaycastFilter
    {
        public RectTransform rectTransform => transform as RectTransform;

        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera)
        {
            return !isActiveAndEnabled || RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
        }
    }

    /// <summary>Hits the active graphics of its own canvas (not of nested canvases) whose rectangle holds the point.</summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        public bool ignoreReversedGraphics { get; set; } = true;
        private Canvas canvas => GetComponent<Canvas>();

        public override Camera eventCamera
        {
            get
            {
                Canvas c = canvas;
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay || (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null))
                {
                    return null;
                }
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        public override int sortOrderPriority
        {
            get
            {
                Canvas c = canvas;
                return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.sortingOrder : base.sortOrderPriority;
            }
        }

        public override int renderOrderPriority
        {
            get
            {
                Canvas c = canvas;
                return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.rootCanvas.sortingOrder : base.renderOrderPriority;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas own = canvas;
            if (own == null)
            {
                return;
            }
            Camera camera = eventCamera;
            Graphic[] graphics = own.GetComponentsInChildren<Graphic>();
            var hits = new List<KeyValuePair<Graphic, int>>();
            // Depth here is the index in GetComponentsInChildren order, whereas Unity uses each
            // CanvasRenderer's absoluteDepth; both sort the hits deepest first.
            for (int depth = 0; depth < graphics.Length; depth++)
            {
                Graphic graphic = graphics[depth];
                if (!graphic.raycastTarget || !graphic.IsActive() || graphic.canvasRenderer.cull || graphic.canvas != own)
                {
                    continue;
                }
                if (!RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, eventData.position, camera))
                {
                    continue;
                }
                // With no camera this stub skips the reversed-graphic test. Unity then compares
                // the graphic's forward with world forward and still drops graphics that face
                // away.
                if (ignoreReversedGraphics && camera != null && Vector3.Dot(camera.transform.forward, graphic.transform.forward) <= 0f)
                {
                    continue;
                }
                if (graphic.Raycast(eventData.position, camera))
                {
                    hits.Add(new KeyValuePair<Graphic, int>(graphic, depth));
                }
            }
            hits.Sort((a, b) => b.Value.CompareTo(a.Value));
            foreach (KeyValuePair<Graphic, int> hit in hits)
            {
                float distance = 0f;
                if (camera != null)
                {
                    distance = Vector3.Dot(hit.Key.transform.position - camera.transform.position, camera.transform.forward);
                }
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = hit.Key.gameObject,
                    module = this,
                    distance = distance,
                    screenPosition = eventData.position,
                    index = resultAppendList.Count,
                    depth = hit.Value,
                    sortingOrder = own.sortingOrder,
                });
            }
        }
    }
}
