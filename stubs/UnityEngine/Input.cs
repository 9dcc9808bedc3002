// Unity stand-in: Input read by the game; no input device is attached.

namespace UnityEngine
{
    public enum KeyCode
    {
        Escape = 27,
        Minus = 45,
        Equals = 61,
        Home = 278,
        PageUp = 280,
        PageDown = 281,
        F2 = 283,
        F3 = 284,
    }

    public enum TouchPhase
    {
        Began = 0,
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        public Vector3 rotationRate { get; set; }
    }

    /// <summary>
    /// No input device is attached: no key or button is ever held, pressed or released, every axis
    /// reads 0, the mouse stays at the origin and there are no touches.
    /// </summary>
    public sealed class Input
    {
        private Input()
        {
        }

        public static Vector3 mousePosition => Vector3.zero;
        public static bool GetKey(KeyCode key) => false;
        public static bool GetKeyDown(KeyCode key) => false;
        public static bool GetMouseButton(int button) => false;
        public static bool GetMouseButtonDown(int button) => false;
        public static bool GetMouseButtonUp(int button) => false;
        public static float GetAxis(string axisName) => 0f;
        public static Touch[] touches => new Touch[0];
        public static Gyroscope gyro { get; } = new Gyroscope();
    }
}
