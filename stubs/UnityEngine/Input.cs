// Unity stand-in: Input read by the game, fed by the host through a queue applied frame by frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Escape = 27,
        Space = 32,
        Minus = 45,
        Equals = 61,
        Home = 278,
        PageUp = 280,
        PageDown = 281,
        F2 = 283,
        F3 = 284,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4,
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        public Vector3 rotationRate { get; set; }
    }

    /// <summary>
    /// The host queues key, mouse, touch and axis events with the Queue* calls. Each frame takes
    /// queued events in order until one would change a key, button, touch set or axis that already
    /// changed in that frame; so a press and its release land in consecutive frames.
    /// </summary>
    public sealed class Input
    {
        private enum Kind
        {
            Key,
            Mouse,
            Move,
            Touches,
            Axis,
        }

        private struct Event
        {
            public Kind kind;
            public KeyCode key;
            public bool down;
            public Vector2 position;
            public Touch[] touches;
            public string axis;
            public float value;
        }

        private static readonly Queue<Event> s_queue = new Queue<Event>();
        private static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        private static Touch[] s_touches = new Touch[0];

        private Input()
        {
        }

        public static void QueueKey(KeyCode key, bool down) => s_queue.Enqueue(new Event { kind = Kind.Key, key = key, down = down });
        /// <summary>Button 0 is the left button; the press happens at the current mouse position.</summary>
        public static void QueueMouseButton(int button, bool down) => s_queue.Enqueue(new Event { kind = Kind.Mouse, key = KeyCode.Mouse0 + button, down = down });
        public static void QueueMousePosition(Vector2 position) => s_queue.Enqueue(new Event { kind = Kind.Move, position = position });
        /// <summary>The touches of one frame; frames without queued touches have none.</summary>
        public static void QueueTouches(params Touch[] touches) => s_queue.Enqueue(new Event { kind = Kind.Touches, touches = touches });

        /// <summary>An axis value (e.g. "Mouse ScrollWheel") for one frame.</summary>
        public static void QueueAxis(string axisName, float value) => s_queue.Enqueue(new Event { kind = Kind.Axis, axis = axisName, value = value });

        internal static void BeginFrame()
        {
            s_down.Clear();
            s_up.Clear();
            s_axes.Clear();
            s_touches = new Touch[0];
            bool touchesSet = false;
            while (s_queue.Count > 0)
            {
                Event e = s_queue.Peek();
                switch (e.kind)
                {
                    case Kind.Key:
                    case Kind.Mouse:
                        if (s_down.Contains(e.key) || s_up.Contains(e.key))
                        {
                            return;
                        }
                        if (e.down && s_held.Add(e.key))
                        {
                            s_down.Add(e.key);
                        }
                        else if (!e.down && s_held.Remove(e.key))
                        {
                            s_up.Add(e.key);
                        }
                        break;
                    case Kind.Move:
                        mousePosition = e.position;
                        break;
                    case Kind.Touches:
                        if (touchesSet)
                        {
                            return;
                        }
                        touchesSet = true;
                        s_touches = e.touches ?? new Touch[0];
                        break;
                    case Kind.Axis:
                        if (s_axes.ContainsKey(e.axis))
                        {
                            return;
                        }
                        s_axes[e.axis] = e.value;
                        break;
                }
                s_queue.Dequeue();
            }
        }

        internal static void Reset()
        {
            s_queue.Clear();
            s_held.Clear();
            s_down.Clear();
            s_up.Clear();
            s_axes.Clear();
            s_touches = new Touch[0];
            mousePosition = Vector3.zero;
        }

        public static Vector3 mousePosition { get; private set; }
        public static bool GetKey(KeyCode key) => s_held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_down.Contains(key);
        public static bool GetMouseButton(int button) => s_held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => s_down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => s_up.Contains(KeyCode.Mouse0 + button);
        public static float GetAxis(string axisName) => s_axes.TryGetValue(axisName, out float value) ? value : 0f;
        public static Touch[] touches => (Touch[])s_touches.Clone();
        public static int touchCount => s_touches.Length;
        public static Gyroscope gyro { get; } = new Gyroscope();
    }
}
