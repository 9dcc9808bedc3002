// Unity stand-in: Component, Behaviour and MonoBehaviour (coroutine API; the messages are called by Lifecycle).
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        [ThreadStatic] private static GameObject s_constructingFor;

        [NonSerialized] internal GameObject _gameObject;

        /// <summary>
        /// A component made with new outside Create gets no object and no warning in this stub,
        /// unlike Unity, which logs a warning when a MonoBehaviour is created with new and leaves
        /// it detached.
        /// </summary>
        public Component()
        {
            _gameObject = s_constructingFor;
            s_constructingFor = null;
        }

        /// <summary>Creates a component already attached to its object, so constructors can reach it.</summary>
        internal static Component Create(Type type, GameObject owner)
        {
            s_constructingFor = owner;
            try
            {
                var component = (Component)Activator.CreateInstance(type, true);
                component._gameObject = owner;
                return component;
            }
            finally
            {
                s_constructingFor = null;
            }
        }

        public GameObject gameObject
        {
            get
            {
                CheckAlive();
                return _gameObject;
            }
        }

        public Transform transform
        {
            get
            {
                CheckAlive();
                return _gameObject._transform;
            }
        }

        internal void CheckAlive()
        {
            if (_destroyed || _gameObject == null)
            {
                throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
            }
        }

        internal override string GetName() => _gameObject?.name ?? string.Empty;
        internal override void SetName(string value)
        {
            if (_gameObject != null)
            {
                _gameObject.name = value;
            }
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public void BroadcastMessage(string methodName, SendMessageOptions options) => gameObject.BroadcastMessage(methodName, null, options);

        internal override void DestroyNow()
        {
            if (_destroyed)
            {
                return;
            }
            if (this is Behaviour behaviour)
            {
                Lifecycle.OnBehaviourDestroyed(behaviour);
            }
            _gameObject?._components.Remove(this);
            _destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool _enabled = true;
        [NonSerialized] internal bool _awoken;
        [NonSerialized] internal bool _started;
        [NonSerialized] internal bool _enableSent;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (_destroyed || _gameObject == null || !_awoken || !_gameObject.activeInHierarchy)
                {
                    return;
                }
                if (value)
                {
                    Lifecycle.Enable(this);
                }
                else
                {
                    Lifecycle.Disable(this);
                }
            }
        }

        public bool isActiveAndEnabled => !_destroyed && _enabled && _gameObject != null && _gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            return StartCoroutineCore(routine, null);
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo method = null;
            for (Type t = GetType(); t != null && method == null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == methodName && m.GetParameters().Length == (value == null ? 0 : 1) && typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
                    {
                        method = m;
                        break;
                    }
                }
            }
            if (method == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)method.Invoke(this, value == null ? null : new[] { value });
            return StartCoroutineCore(routine, methodName);
        }

        private Coroutine StartCoroutineCore(IEnumerator routine, string methodName)
        {
            CheckAlive();
            if (!_gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine, methodName);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine._owner == this)
            {
                Coroutines.Stop(routine);
            }
        }

        public void StopAllCoroutines() => Coroutines.StopWhere(c => c._owner == this);
    }
}
