// Stand-in for the engine's Input (UnityEngine): touches, mouse and keys as the host or a test sets them; none by default.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static Touch[] currentTouches = new Touch[0];
        private static readonly Dictionary<int, bool> buttons = new Dictionary<int, bool>();
        private static readonly Dictionary<int, int> buttonChangeFrame = new Dictionary<int, int>();

        public static bool touchSupported { get; set; }
        public static Vector3 mousePosition { get; set; }
        public static Gyroscope gyro { get; } = new Gyroscope();

        public static int touchCount => currentTouches.Length;
        public static Touch[] touches => (Touch[])currentTouches.Clone();

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= currentTouches.Length)
            {
                throw new ArgumentException("Index out of bounds.");
            }
            return currentTouches[index];
        }

        // Host side: the touches of the current frame.
        public static void SetTouches(params Touch[] touches)
        {
            currentTouches = touches ?? new Touch[0];
        }

        // Host side: moves the mouse and presses or releases a button (0 left, 1 right, 2 middle).
        public static void SetMouse(Vector3 position, bool down, int button = 0)
        {
            mousePosition = position;
            SetState(button, down);
        }

        // Host side: presses or releases a key.
        public static void SetKey(KeyCode key, bool down)
        {
            SetState(1000 + (int)key, down);
        }

        public static bool GetMouseButton(int button) => IsDown(button);
        public static bool GetMouseButtonDown(int button) => IsDown(button) && ChangedThisFrame(button);
        public static bool GetMouseButtonUp(int button) => !IsDown(button) && ChangedThisFrame(button);
        public static bool GetKeyDown(KeyCode key) => IsDown(1000 + (int)key) && ChangedThisFrame(1000 + (int)key);

        // For EngineHost.Reset: no touches, buttons or keys, the mouse at the origin.
        internal static void Reset()
        {
            currentTouches = new Touch[0];
            buttons.Clear();
            buttonChangeFrame.Clear();
            mousePosition = Vector3.zero;
            touchSupported = false;
            gyro.enabled = false;
            gyro.attitude = Quaternion.identity;
        }

        private static void SetState(int id, bool down)
        {
            if (IsDown(id) != down)
            {
                buttons[id] = down;
                // The host sets input between frames: the change is seen by the next frame.
                buttonChangeFrame[id] = Time.frameCount + 1;
            }
        }

        private static bool IsDown(int id) => buttons.TryGetValue(id, out bool down) && down;

        private static bool ChangedThisFrame(int id) => buttonChangeFrame.TryGetValue(id, out int frame) && frame == Time.frameCount;
    }
}
