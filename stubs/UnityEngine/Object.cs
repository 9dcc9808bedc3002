// Unity stand-in: Object with Unity's "fake null", deferred Destroy, DontDestroyOnLoad, Find and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        HideInHierarchy = 1,
        NotEditable = 8,
        DontSave = 52,
        HideAndDontSave = 61,
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message)
        {
        }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message)
        {
        }
    }

    public class Object
    {
        private static int s_nextInstanceId;
        [NonSerialized] private int _instanceId;
        [NonSerialized] internal bool _destroyed;
        [NonSerialized] internal bool _destroyScheduled;
        [NonSerialized] private string _name = string.Empty;

        public Object()
        {
            _instanceId = -Interlocked.Increment(ref s_nextInstanceId);
        }

        public string name { get => GetName(); set => SetName(value); }

        public HideFlags hideFlags { get; set; }
        internal virtual string GetName() => _name;
        internal virtual void SetName(string value) => _name = value ?? string.Empty;
        internal static bool IsNullOrDead(Object o) => o is null || o._destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNullOrDead(x);
            bool yNull = IsNullOrDead(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !IsNullOrDead(exists);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && _destroyed;
        public override int GetHashCode() => _instanceId;
        public override string ToString() => _destroyed ? "null" : $"{name} ({GetType().FullName})";

        /// <summary>Destroys at the end of the current frame (or after t seconds).</summary>
        public static void Destroy(Object obj, float t)
        {
            if (IsNullOrDead(obj) || obj._destroyScheduled)
            {
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
                return;
            }
            obj._destroyScheduled = true;
            Lifecycle.ScheduleDestroy(obj, Time.time + Math.Max(0f, t));
        }

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNullOrDead(obj))
            {
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the Transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            obj.DestroyNow();
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>Marks this object dead; GameObject and Component extend it with their messages.</summary>
        internal virtual void DestroyNow()
        {
            _destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?._gameObject;
            if (IsNullOrDead(go))
            {
                return;
            }
            if (go._transform._parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            go._sceneHandle = SceneManager.DontDestroyOnLoadHandle;
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] found = FindObjectsOfType(type);
            return found.Length > 0 ? found[0] : null;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            var result = new List<Object>();
            foreach (GameObject go in Lifecycle.AllGameObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    result.Add(go);
                }
                foreach (Component c in go._components)
                {
                    if (!c._destroyed && type.IsInstanceOfType(c))
                    {
                        result.Add(c);
                    }
                }
            }
            return result.ToArray();
        }

        public static Object Instantiate(Object original) => ObjectCloner.Clone(original, null, false);
        public static T Instantiate<T>(T original) where T : Object => (T)ObjectCloner.Clone(original, null, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)ObjectCloner.Clone(original, parent, worldPositionStays);

        internal Object CloneAsset()
        {
            // MemberwiseClone leaves every reference-typed field shared between the original and
            // the copy. When Unity instantiates an asset, it copies the asset's serialized data
            // instead.
            var copy = (Object)MemberwiseClone();
            copy._instanceId = -Interlocked.Increment(ref s_nextInstanceId);
            copy._destroyScheduled = false;
            copy._name = _name + "(Clone)";
            return copy;
        }
    }

    /// <summary>
    /// Instantiate: copies a GameObject hierarchy with its components, copying the fields Unity
    /// would serialize and remapping references to objects inside the copied hierarchy onto the copy.
    /// </summary>
    internal static class ObjectCloner
    {
        /// <summary>
        /// This stub stops copying nested serializable values at this depth, which is earlier than
        /// Unity, whose serializer goes ten levels deep.
        /// </summary>
        private const int MaxDepth = 7;

        public static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (Object.IsNullOrDead(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?._gameObject;
            if (source == null)
            {
                return original.CloneAsset();
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneTree(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component c && !(c is Transform))
                {
                    CopyFields(pair.Key, pair.Value, map, pair.Key.GetType(), 0);
                }
            }
            root.name = source.name + "(Clone)";
            if (parent != null)
            {
                root._transform.SetParentCore(parent, worldPositionStays, false);
            }
            Lifecycle.RegisterTree(root);
            if (root.activeInHierarchy)
            {
                Lifecycle.OnHierarchyActivated(root);
            }
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            copy._activeSelf = source._activeSelf;
            copy.layer = source.layer;
            copy.tag = source.tag;
            copy.hideFlags = source.hideFlags;
            if (source._transform is RectTransform)
            {
                copy.ReplaceTransformWithRect();
            }
            source._transform.CopyLocalStateTo(copy._transform);
            map[source] = copy;
            map[source._transform] = copy._transform;

            foreach (Component c in source._components)
            {
                if (c is Transform || c._destroyed)
                {
                    continue;
                }
                Component clone = Component.Create(c.GetType(), copy);
                copy._components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in source._transform._children.ToArray())
            {
                GameObject childCopy = CloneTree(child._gameObject, map);
                childCopy._transform._parent = copy._transform;
                copy._transform._children.Add(childCopy._transform);
            }
            return copy;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map, Type type, int depth)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsLiteral || typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    if (!engineType && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))))
                    {
                        continue;
                    }
                    object value = f.GetValue(source);
                    if (TryConvert(value, map, depth, out object converted))
                    {
                        f.SetValue(target, converted);
                    }
                }
            }
        }

        /// <summary>Converts one serialized value for the copy; false leaves the copy's own value.</summary>
        private static bool TryConvert(object value, Dictionary<Object, Object> map, int depth, out object converted)
        {
            converted = value;
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return true;
            }
            if (value is Object obj)
            {
                converted = map.TryGetValue(obj, out Object mapped) ? mapped : obj;
                return true;
            }
            // A UnityEvent field keeps whatever the newly created component already holds, so
            // listeners saved on the original are not carried over. Unity copies persistent
            // listeners on Instantiate.
            if (value is UnityEventBase || value is Delegate || depth >= MaxDepth)
            {
                return false;
            }
            Type type = value.GetType();
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    if (TryConvert(array.GetValue(i), map, depth + 1, out object element))
                    {
                        copy.SetValue(element, i);
                    }
                }
                converted = copy;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    list.Add(TryConvert(item, map, depth + 1, out object element) ? element : null);
                }
                converted = list;
                return true;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !type.IsGenericType && !type.IsAbstract && type.Namespace?.StartsWith("System") != true
                && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object copy = Activator.CreateInstance(type, true);
                CopyFields(value, copy, map, type, depth + 1);
                converted = copy;
                return true;
            }
            return false;
        }
    }
}
