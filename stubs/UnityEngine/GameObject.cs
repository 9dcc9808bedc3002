// Unity stand-in: GameObject with its components, activation, Find and messaging by method name.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each object's components in a list that starts with its Transform, and walks the
    /// Transform parent and child links to work out activity and scene, to search for components,
    /// to find objects by path and to deliver messages. AddComponent, SetActive and DestroyNow
    /// change the object's own state and report it to Lifecycle. Messaging finds receiving methods
    /// by reflection and logs an error for a missing receiver only under RequireReceiver.
    /// </summary>
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1,
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> _components = new List<Component>();
        [NonSerialized] internal Transform _transform;
        [NonSerialized] internal bool _activeSelf = true;
        [NonSerialized] internal int _sceneHandle;
        [NonSerialized] private string _goName;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            _goName = name ?? string.Empty;
            _transform = (Transform)Component.Create(typeof(Transform), this);
            _components.Add(_transform);
            _sceneHandle = SceneManager.ActiveHandle;
            Lifecycle.RegisterGameObject(this);
        }

        internal override string GetName() => _goName;
        internal override void SetName(string value) => _goName = value ?? string.Empty;

        /// <summary>
        /// Any int is stored here, while Unity logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted here, while Unity throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;

        public Transform transform
        {
            get
            {
                CheckAlive();
                return _transform;
            }
        }

        public Scene scene
        {
            get
            {
                Transform t = _transform;
                while (t._parent != null)
                {
                    t = t._parent;
                }
                return new Scene(t._gameObject._sceneHandle);
            }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = _transform; t != null; t = t._parent)
                {
                    if (!t._gameObject._activeSelf || t._gameObject._destroyed)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        internal void CheckAlive()
        {
            if (_destroyed)
            {
                throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            }
        }

        public void SetActive(bool value)
        {
            CheckAlive();
            if (_activeSelf == value)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            Lifecycle.OnActiveChanged(this, wasActive);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            CheckAlive();
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type '" + componentType + "'");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType == typeof(RectTransform) && !(_transform is RectTransform))
                {
                    ReplaceTransformWithRect();
                    return _transform;
                }
                Debug.LogError("Can't add component '" + componentType.Name + "' to " + name + " because such a component is already added to the game object!");
                return null;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (require.m_Type0 != null && GetComponent(require.m_Type0) == null)
                {
                    AddComponent(require.m_Type0);
                }
            }
            Component component = Component.Create(componentType, this);
            _components.Add(component);
            Lifecycle.RegisterComponent(component);
            if (component is Behaviour behaviour && activeInHierarchy)
            {
                Lifecycle.Awaken(behaviour);
            }
            return component;
        }

        /// <summary>Unity swaps the Transform for a RectTransform in place when one is added.</summary>
        internal void ReplaceTransformWithRect()
        {
            Transform old = _transform;
            var rect = (RectTransform)Component.Create(typeof(RectTransform), this);
            rect._parent = old._parent;
            if (old._parent != null)
            {
                old._parent._children[old._parent._children.IndexOf(old)] = rect;
            }
            rect._children.AddRange(old._children);
            foreach (Transform child in rect._children)
            {
                child._parent = rect;
            }
            old._children.Clear();
            old.CopyLocalStateTo(rect);
            _components[_components.IndexOf(old)] = rect;
            _transform = rect;
            old._destroyed = true;
        }

        public T GetComponent<T>()
        {
            CheckAlive();
            foreach (Component c in _components)
            {
                if (c is T found && !c._destroyed)
                {
                    return found;
                }
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            CheckAlive();
            foreach (Component c in _components)
            {
                if (type.IsInstanceOfType(c) && !c._destroyed)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            var result = new List<T>();
            foreach (Component c in _components)
            {
                if (c is T found && !c._destroyed)
                {
                    result.Add(found);
                }
            }
            return result.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            CollectInChildren(this, includeInactive, found, true);
            return found.Count > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            CollectInChildren(this, includeInactive, found, false);
            return found.ToArray();
        }

        private static bool CollectInChildren<T>(GameObject go, bool includeInactive, List<T> found, bool firstOnly)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return false;
            }
            foreach (Component c in go._components)
            {
                if (c is T t && !c._destroyed)
                {
                    found.Add(t);
                    if (firstOnly)
                    {
                        return true;
                    }
                }
            }
            foreach (Transform child in go._transform._children.ToArray())
            {
                if (CollectInChildren(child._gameObject, includeInactive, found, firstOnly) && firstOnly)
                {
                    return true;
                }
            }
            return false;
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t._parent)
            {
                if (!t._gameObject.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in t._gameObject._components)
                {
                    if (c is T found && !c._destroyed)
                    {
                        return found;
                    }
                }
            }
            return default;
        }

        /// <summary>Finds an active object by name, or by a path such as "Parent/Child" ("/Root" = a root only).</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            bool rootOnly = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in Lifecycle.AllGameObjects())
            {
                if (go.activeInHierarchy && MatchesPath(go._transform, parts, rootOnly))
                {
                    return go;
                }
            }
            return null;
        }

        private static bool MatchesPath(Transform t, string[] parts, bool rootOnly)
        {
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (t == null || t._gameObject._goName != parts[i])
                {
                    return false;
                }
                t = t._parent;
            }
            return !rootOnly || t == null;
        }

        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            for (Transform t = transform; t != null; t = t._parent)
            {
                if (t._gameObject.activeInHierarchy)
                {
                    received |= Messaging.Deliver(t._gameObject, methodName, value);
                }
            }
            Messaging.Check(received, methodName, options);
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool received = false;
            foreach (Transform t in Messaging.ActiveSubtree(transform))
            {
                received |= Messaging.Deliver(t._gameObject, methodName, parameter);
            }
            Messaging.Check(received, methodName, options);
        }

        /// <summary>Destroys children and components first, sending OnDisable/OnDestroy as Unity does.</summary>
        internal override void DestroyNow()
        {
            if (_destroyed)
            {
                return;
            }
            if (activeInHierarchy)
            {
                Lifecycle.OnHierarchyDeactivated(this);
            }
            foreach (Component c in _components.ToArray())
            {
                if (!(c is Transform))
                {
                    c.DestroyNow();
                }
            }
            foreach (Transform child in _transform._children.ToArray())
            {
                child._gameObject.DestroyNow();
            }
            if (_transform._parent != null)
            {
                _transform._parent._children.Remove(_transform);
            }
            _transform._destroyed = true;
            _destroyed = true;
        }
    }

    /// <summary>SendMessage family: calls public or private methods by name on the MonoBehaviours of an object.</summary>
    internal static class Messaging
    {
        public static bool Deliver(GameObject go, string methodName, object value)
        {
            bool received = false;
            foreach (Component c in go._components.ToArray())
            {
                if (!(c is MonoBehaviour) || c._destroyed)
                {
                    continue;
                }
                MethodInfo method = FindMethod(c.GetType(), methodName, value);
                if (method == null)
                {
                    continue;
                }
                received = true;
                object[] args = method.GetParameters().Length == 0 ? null : new[] { value };
                try
                {
                    object result = method.Invoke(c, args);
                    if (result is System.Collections.IEnumerator routine)
                    {
                        ((MonoBehaviour)c).StartCoroutine(routine);
                    }
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
            return received;
        }

        public static void Check(bool received, string methodName, SendMessageOptions options)
        {
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public static List<Transform> ActiveSubtree(Transform root)
        {
            var result = new List<Transform>();
            if (root._gameObject.activeInHierarchy)
            {
                Collect(root, result);
            }
            return result;
        }

        private static void Collect(Transform t, List<Transform> result)
        {
            result.Add(t);
            foreach (Transform child in t._children)
            {
                if (child._gameObject._activeSelf)
                {
                    Collect(child, result);
                }
            }
        }

        private static MethodInfo FindMethod(Type type, string name, object value)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name)
                    {
                        continue;
                    }
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0 || (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))))
                    {
                        return m;
                    }
                }
            }
            return null;
        }
    }
}
