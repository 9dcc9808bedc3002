// Unity stand-in: cameras, canvases, renderers, meshes, materials, textures, sprites, colliders and IMGUI, as data holders (nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2,
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3,
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    /// <summary>Projects with its transform's position and rotation; looks along its forward (+Z) axis.</summary>
    public class Camera : Behaviour
    {
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float depth { get; set; }
        public float aspect => Screen.height == 0 ? 1f : Screen.width / (float)Screen.height;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        /// <summary>The first enabled camera tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (Object found in FindObjectsOfType(typeof(Camera)))
                {
                    var camera = (Camera)found;
                    if (camera.enabled && camera.gameObject.tag == "MainCamera")
                    {
                        return camera;
                    }
                }
                return null;
            }
        }

        private float HalfHeightAt(float distance)
        {
            return orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float halfHeight = HalfHeightAt(local.z);
            float halfWidth = halfHeight * aspect;
            if (halfHeight == 0f)
            {
                return new Vector3(0f, 0f, local.z);
            }
            return new Vector3((local.x / halfWidth + 1f) * 0.5f * pixelWidth, (local.y / halfHeight + 1f) * 0.5f * pixelHeight, local.z);
        }

        /// <summary>position.z is the distance in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfHeight = HalfHeightAt(position.z);
            float halfWidth = halfHeight * aspect;
            var local = new Vector3((position.x / pixelWidth * 2f - 1f) * halfWidth, (position.y / pixelHeight * 2f - 1f) * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 direction = orthographic ? transform.forward : origin - transform.position;
            return new Ray(origin, direction);
        }
    }

    /// <summary>
    /// Root canvases that are not world-space get their RectTransform driven to the screen (as Unity does)
    /// at every canvas update: overlay canvases span (0,0)-(width,height) in world units, screen-space-camera
    /// canvases face their camera at planeDistance.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;

        public bool isRootCanvas
        {
            get
            {
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    if (t.GetComponent<Canvas>() != null)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    root = t.GetComponent<Canvas>() ?? root;
                }
                return root;
            }
        }

        public static void ForceUpdateCanvases() => UpdateRootCanvases();

        internal static void UpdateRootCanvases()
        {
            foreach (Object found in FindObjectsOfType(typeof(Canvas)))
            {
                var canvas = (Canvas)found;
                if (canvas.isActiveAndEnabled && canvas.isRootCanvas)
                {
                    canvas.DriveRootRect();
                }
            }
            UI.Graphic.RebuildDirty();
        }

        private void OnEnable()
        {
            if (isRootCanvas)
            {
                DriveRootRect();
            }
        }

        private void DriveRootRect()
        {
            var rt = transform as RectTransform;
            Camera camera = renderMode == RenderMode.ScreenSpaceCamera ? worldCamera : null;
            if (rt == null || renderMode == RenderMode.WorldSpace)
            {
                return;
            }
            float scale = scaleFactor;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width / scale, Screen.height / scale);
            if (camera != null)
            {
                float distance = planeDistance;
                float worldHeight = camera.orthographic ? 2f * camera.orthographicSize : 2f * distance * (float)Math.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
                scale *= worldHeight / Screen.height;
                rt.rotation = camera.transform.rotation;
                SetWorldScale(rt, scale);
                rt.position = camera.transform.position + camera.transform.forward * distance;
            }
            else
            {
                rt.rotation = Quaternion.identity;
                SetWorldScale(rt, scale);
                rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            }
        }

        private static void SetWorldScale(Transform t, float scale)
        {
            Vector3 parentScale = t.parent != null ? t.parent.lossyScale : Vector3.one;
            t.localScale = new Vector3(
                parentScale.x == 0f ? 0f : scale / parentScale.x,
                parentScale.y == 0f ? 0f : scale / parentScale.y,
                parentScale.z == 0f ? 0f : scale / parentScale.z);
        }
    }

    public sealed class CanvasGroup : Component, ICanvasRaycastFilter
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => blocksRaycasts;
    }

    public sealed class CanvasRenderer : Component
    {
        [SerializeField] private Color _color = Color.white;

        public bool cull { get; set; }
        public void SetColor(Color color) => _color = color;
        public Color GetColor() => _color;
        public void SetAlpha(float alpha) => _color.a = alpha;
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];

        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); }

        /// <summary>
        /// Unlike vertices, triangles, uv and normals store and return the caller's array itself,
        /// and triangle indices are never checked against the vertex count. Unity returns copies of
        /// these arrays and rejects triangle indices that point past the vertices.
        /// </summary>
        public int[] triangles { get; set; } = new int[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (Vector3 v in _vertices)
            {
                b.Encapsulate(v);
            }
            bounds = b;
        }

        /// <summary>Each vertex gets the normalized sum of the face normals of its triangles.</summary>
        public void RecalculateNormals()
        {
            var sums = new Vector3[_vertices.Length];
            int[] tris = triangles;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                Vector3 a = _vertices[tris[i]], b = _vertices[tris[i + 1]], c = _vertices[tris[i + 2]];
                Vector3 face = Vector3.Cross(b - a, c - a);
                sums[tris[i]] += face;
                sums[tris[i + 1]] += face;
                sums[tris[i + 2]] += face;
            }
            for (int i = 0; i < sums.Length; i++)
            {
                sums[i] = sums[i].normalized;
            }
            normals = sums;
        }
    }

    public class Material : Object
    {
        internal Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
        }

        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Reads the image size from a PNG header (pixels are not decoded; other formats give 0 x 0).</summary>
        internal static Texture2D FromImage(byte[] data)
        {
            bool png = data.Length > 24 && data[0] == 0x89 && data[1] == (byte)'P';
            int w = png ? (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19] : 0;
            int h = png ? (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23] : 0;
            return new Texture2D(w, h);
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        /// <summary>Local bounds in world units, centred according to the pivot.</summary>
        public Bounds bounds
        {
            get
            {
                Vector2 size = rect.size / pixelsPerUnit;
                Vector2 center = new Vector2((0.5f - pivot.x / rect.width) * size.x, (0.5f - pivot.y / rect.height) * size.y);
                return new Bounds(center, new Vector3(size.x, size.y, 0.2f));
            }
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        /// <summary>pivot is given relative to the rect (0..1); Sprite.pivot reports it in pixels.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = Vector2.Scale(pivot, rect.size),
                pixelsPerUnit = pixelsPerUnit,
                name = texture != null ? texture.name : string.Empty,
            };
        }
    }

    public sealed class Font : Object
    {
    }

    public class Collider : Component
    {
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        internal Bounds WorldBounds(Bounds local)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 min = local.min, max = local.max;
            var result = new Bounds(m.MultiplyPoint3x4(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                result.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
            }
            return result;
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => WorldBounds(new Bounds(center, size));
    }

    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public override Bounds bounds => sharedMesh != null ? WorldBounds(sharedMesh.bounds) : base.bounds;
    }

    public class ScriptableObject : Object
    {
    }

    public sealed class GUIStyleState
    {
    }

    public sealed class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            normal = other.normal;
            hover = other.hover;
        }

        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle button { get; set; } = new GUIStyle();
    }

    /// <summary>Immediate-mode GUI: nothing is drawn and no button is ever pressed.</summary>
    public class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get; set; } = new GUISkin();
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void Box(Rect position, string text)
        {
        }

        public static void Box(Rect position, string text, GUIStyle style)
        {
        }

        public static void Box(Rect position, Texture image, GUIStyle style)
        {
        }

        public static bool Button(Rect position, Texture image) => false;
        public static bool Button(Rect position, string text, GUIStyle style) => false;

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
        {
        }

        public static void BeginGroup(Rect position)
        {
        }

        public static void EndGroup()
        {
        }
    }
}
