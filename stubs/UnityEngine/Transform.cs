// Unity stand-in: Transform hierarchy and TRS maths, RectTransform anchors/offsets/rect, RectTransformUtility.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform _parent;
        [NonSerialized] internal readonly List<Transform> _children = new List<Transform>();
        [NonSerialized] internal Vector3 _localPosition;
        [NonSerialized] internal Quaternion _localRotation = Quaternion.identity;
        [NonSerialized] internal Vector3 _localScale = Vector3.one;

        protected Transform()
        {
        }

        internal virtual void CopyLocalStateTo(Transform target)
        {
            target._localRotation = _localRotation;
            target._localScale = _localScale;
            target.SetLocalPosition(_localPosition);
        }

        public Transform parent { get => _parent; set => SetParent(value, true); }

        public void SetParent(Transform parent) => SetParent(parent, true);
        public void SetParent(Transform parent, bool worldPositionStays) => SetParentCore(parent, worldPositionStays, true);

        internal void SetParentCore(Transform newParent, bool worldPositionStays, bool sendMessages)
        {
            CheckAlive();
            if (IsNullOrDead(newParent))
            {
                newParent = null;
            }
            for (Transform t = newParent; t != null; t = t._parent)
            {
                if (t == this)
                {
                    Debug.LogError("Can't set the parent of '" + name + "': the new parent is inside its own hierarchy.");
                    return;
                }
            }
            if (ReferenceEquals(newParent, _parent))
            {
                return;
            }
            bool wasActive = _gameObject.activeInHierarchy;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            int sceneHandle = _gameObject.scene.handle;

            _parent?._children.Remove(this);
            _parent = newParent;
            if (newParent != null)
            {
                newParent._children.Add(this);
            }
            else
            {
                _gameObject._sceneHandle = sceneHandle;
            }
            if (worldPositionStays)
            {
                rotation = worldRotation;
                Vector3 parentScale = _parent != null ? _parent.lossyScale : Vector3.one;
                _localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
                position = worldPosition;
            }
            if (sendMessages)
            {
                Lifecycle.OnActiveChanged(_gameObject, wasActive);
            }
        }

        private static float Divide(float a, float b) => b == 0f ? 0f : a / b;
        public int childCount => _children.Count;
        public int GetChildCount() => _children.Count;

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= _children.Count)
            {
                throw new UnityException("Transform child out of bounds");
            }
            return _children[index];
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < _children.Count; i++)
            {
                yield return _children[i];
            }
        }

        /// <summary>Finds a child by name or by a path of names ("a/b"); inactive children count too.</summary>
        public Transform Find(string name)
        {
            Transform current = this;
            foreach (string part in name.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform next = null;
                foreach (Transform child in current._children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        public Transform FindChild(string name) => Find(name);
        /// <summary>Root objects are not ordered here: their index is 0 and SetSiblingIndex leaves them.</summary>
        public int GetSiblingIndex() => _parent != null ? _parent._children.IndexOf(this) : 0;

        public void SetSiblingIndex(int index)
        {
            if (_parent == null)
            {
                return;
            }
            List<Transform> siblings = _parent._children;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Vector3 localPosition { get => GetLocalPosition(); set => SetLocalPosition(value); }

        internal virtual Vector3 GetLocalPosition() => _localPosition;
        internal virtual void SetLocalPosition(Vector3 value) => _localPosition = value;

        public Vector3 localScale { get => _localScale; set => _localScale = value; }

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.localToWorldMatrix.MultiplyPoint3x4(localPosition);
            set => localPosition = _parent == null ? value : _parent.worldToLocalMatrix.MultiplyPoint3x4(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? _localRotation : _parent.rotation * _localRotation;
            set => _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        /// <summary>
        /// Multiplies the scales up the chain axis by axis and ignores rotation. Unity takes
        /// lossyScale from the world matrix, so under a rotated parent with non-uniform scale the
        /// two differ. The worldPositionStays branch of SetParentCore inherits this difference.
        /// </summary>
        public Vector3 lossyScale => _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale);
        public Vector3 forward => rotation * Vector3.forward;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPosition, _localRotation, _localScale);
                return _parent == null ? local : _parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Vector3 s = _localScale;
                var inverseScale = new Vector3(Divide(1f, s.x), Divide(1f, s.y), Divide(1f, s.z));
                Matrix4x4 local = Matrix4x4.Scale(inverseScale) * Matrix4x4.Rotate(Quaternion.Inverse(_localRotation)) * Matrix4x4.Translate(-localPosition);
                return _parent == null ? local : local * _parent.worldToLocalMatrix;
            }
        }

        public Vector3 TransformPoint(Vector3 position) => localToWorldMatrix.MultiplyPoint3x4(position);
        public Vector3 InverseTransformPoint(Vector3 position) => worldToLocalMatrix.MultiplyPoint3x4(position);
        public Vector3 TransformVector(Vector3 vector) => TransformPoint(vector) - TransformPoint(Vector3.zero);
    }

    public sealed class RectTransform : Transform
    {
        public enum Edge
        {
            Left = 0,
            Right = 1,
            Top = 2,
            Bottom = 3,
        }

        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1,
        }

        [NonSerialized] private Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        [NonSerialized] private Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        [NonSerialized] private Vector2 _anchoredPosition;
        [NonSerialized] private Vector2 _sizeDelta = new Vector2(100f, 100f);
        [NonSerialized] private Vector2 _pivot = new Vector2(0.5f, 0.5f);

        internal override void CopyLocalStateTo(Transform target)
        {
            if (target is RectTransform rt)
            {
                rt._anchorMin = _anchorMin;
                rt._anchorMax = _anchorMax;
                rt._sizeDelta = _sizeDelta;
                rt._pivot = _pivot;
                rt._anchoredPosition = _anchoredPosition;
                rt._localPosition = _localPosition;
                rt._localRotation = _localRotation;
                rt._localScale = _localScale;
            }
            else
            {
                target._localRotation = _localRotation;
                target._localScale = _localScale;
                target._localPosition = localPosition;
            }
        }

        public Vector2 anchorMin { get => _anchorMin; set => _anchorMin = value; }
        public Vector2 anchorMax { get => _anchorMax; set => _anchorMax = value; }
        public Vector2 anchoredPosition { get => _anchoredPosition; set => _anchoredPosition = value; }
        public Vector2 sizeDelta { get => _sizeDelta; set => _sizeDelta = value; }
        public Vector2 pivot { get => _pivot; set => _pivot = value; }

        public Vector2 offsetMin
        {
            get => _anchoredPosition - Vector2.Scale(_sizeDelta, _pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                _sizeDelta -= offset;
                _anchoredPosition += Vector2.Scale(offset, Vector2.one - _pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => _anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                _sizeDelta += offset;
                _anchoredPosition += Vector2.Scale(offset, _pivot);
            }
        }

        private Rect ParentRect => _parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        /// <summary>The rectangle in local space: its origin is at the pivot.</summary>
        public Rect rect
        {
            get
            {
                Vector2 parentSize = ParentRect.size;
                Vector2 size = Vector2.Scale(parentSize, _anchorMax - _anchorMin) + _sizeDelta;
                return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
            }
        }

        private Vector2 AnchorReferencePoint
        {
            get
            {
                Rect parentRect = ParentRect;
                Vector2 min = parentRect.position + Vector2.Scale(_anchorMin, parentRect.size);
                Vector2 max = parentRect.position + Vector2.Scale(_anchorMax, parentRect.size);
                return new Vector2(min.x + (max.x - min.x) * _pivot.x, min.y + (max.y - min.y) * _pivot.y);
            }
        }

        internal override Vector3 GetLocalPosition()
        {
            Vector2 p = AnchorReferencePoint + _anchoredPosition;
            return new Vector3(p.x, p.y, _localPosition.z);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            _anchoredPosition = (Vector2)value - AnchorReferencePoint;
            _localPosition.z = value.z;
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 delta = _sizeDelta;
            delta[i] = size - ParentRect.size[i] * (_anchorMax[i] - _anchorMin[i]);
            _sizeDelta = delta;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool fromEnd = edge == Edge.Top || edge == Edge.Right;
            float anchor = fromEnd ? 1f : 0f;
            Vector2 min = _anchorMin, max = _anchorMax, delta = _sizeDelta, position = _anchoredPosition;
            min[axis] = anchor;
            max[axis] = anchor;
            delta[axis] = size;
            position[axis] = fromEnd ? -inset - size * (1f - _pivot[axis]) : inset + size * _pivot[axis];
            _anchorMin = min;
            _anchorMax = max;
            _sizeDelta = delta;
            _anchoredPosition = position;
        }

        /// <summary>Corners in world space: bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            // A null array, or one shorter than four, makes this stub throw, whereas Unity's
            // GetWorldCorners logs an error and returns.
            Rect r = rect;
            Matrix4x4 m = localToWorldMatrix;
            fourCornersArray[0] = m.MultiplyPoint3x4(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = m.MultiplyPoint3x4(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = m.MultiplyPoint3x4(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = m.MultiplyPoint3x4(new Vector3(r.xMax, r.yMin, 0f));
        }
    }

    public sealed class RectTransformUtility
    {
        private RectTransformUtility()
        {
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }

        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
        {
            return cam != null ? cam.ScreenPointToRay(screenPos) : new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            Ray ray = ScreenPointToRay(cam, screenPoint);
            Vector3 normal = rect.rotation * Vector3.forward;
            float denominator = Vector3.Dot(ray.direction, normal);
            if (Math.Abs(denominator) < 1e-6f)
            {
                return false;
            }
            float distance = Vector3.Dot(rect.position - ray.origin, normal) / denominator;
            if (distance < 0f)
            {
                return false;
            }
            worldPoint = ray.GetPoint(distance);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world))
            {
                return false;
            }
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.rect.Contains(local);
        }

        /// <summary>Bounds of every RectTransform under child, in the space of root.</summary>
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            RectTransform[] rects = child.GetComponentsInChildren<RectTransform>(false);
            if (rects.Length == 0)
            {
                return new Bounds(Vector3.zero, Vector3.zero);
            }
            var corners = new Vector3[4];
            var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            Matrix4x4 toRoot = root.worldToLocalMatrix;
            foreach (RectTransform rt in rects)
            {
                rt.GetWorldCorners(corners);
                foreach (Vector3 corner in corners)
                {
                    Vector3 p = toRoot.MultiplyPoint3x4(corner);
                    min = Vector3.Min(p, min);
                    max = Vector3.Max(p, max);
                }
            }
            var bounds = new Bounds(min, Vector3.zero);
            bounds.Encapsulate(max);
            return bounds;
        }

    }
}
