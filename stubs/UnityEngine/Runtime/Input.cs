// Stand-in for the Unity engine (UnityEngine): Input, the legacy input manager. There is no input device here, so
// nothing is pressed, the mouse rests at (0, 0), the wheel is still and no joystick is connected; tests and the start
// may set key (joystick buttons included), mouse-button, mouse-position, wheel, joystick and axis states with the
// SetKeyForTest / SetMouseButtonForTest / SetMousePositionForTest / SetMouseScrollDeltaForTest /
// SetJoystickNamesForTest / SetAxisForTest methods.
// A key counts as "down" (or "up") during the frame (Time.frameCount) in which its state was changed, or during the
// next frame when it was changed between frames.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public static class Input
    {
        private struct KeyState
        {
            public bool pressed;
            public int changedFrame;
        }

        private static readonly Dictionary<KeyCode, KeyState> s_Keys = new Dictionary<KeyCode, KeyState>();
        private static Vector3 s_MousePosition = Vector3.zero;
        private static bool s_MultiTouchEnabled = true;
        private static Vector2 s_MouseScrollDelta = Vector2.zero;
        private static string[] s_JoystickNames = new string[0];
        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get { return s_MousePosition; } }

        /// <summary>A desktop has a mouse: true (its position and buttons are the test-set ones).</summary>
        public static bool mousePresent { get { return true; } }

        public static bool multiTouchEnabled { get { return s_MultiTouchEnabled; } set { s_MultiTouchEnabled = value; } }

        /// <summary>The test-set scroll, (0, 0) when none.</summary>
        public static Vector2 mouseScrollDelta { get { return s_MouseScrollDelta; } }

        /// <summary>No touch screen here: no touches.</summary>
        public static int touchCount { get { return 0; } }

        public static Touch GetTouch(int index)
        {
            throw new ArgumentException("Index out of bounds.");
        }

        /// <summary>The test-set value of the axis; an axis never set rests at 0.</summary>
        public static float GetAxisRaw(string axisName)
        {
            float value;
            return s_Axes.TryGetValue(axisName, out value) ? value : 0f;
        }

        /// <summary>The test-set joysticks, one name a slot; none when none is connected.</summary>
        public static string[] GetJoystickNames() { return (string[])s_JoystickNames.Clone(); }

        public static bool GetKey(KeyCode key)
        {
            KeyState s;
            return s_Keys.TryGetValue(key, out s) && s.pressed;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            KeyState s;
            return s_Keys.TryGetValue(key, out s) && s.pressed && s.changedFrame == Time.frameCount;
        }

        public static bool GetKeyUp(KeyCode key)
        {
            KeyState s;
            return s_Keys.TryGetValue(key, out s) && !s.pressed && s.changedFrame == Time.frameCount;
        }

        public static bool GetMouseButton(int button) { return GetKey(MouseKey(button)); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(MouseKey(button)); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(MouseKey(button)); }

        public static bool anyKey
        {
            get
            {
                foreach (KeyValuePair<KeyCode, KeyState> kv in s_Keys) if (kv.Value.pressed) return true;
                return false;
            }
        }

        public static bool anyKeyDown
        {
            get
            {
                int frame = Time.frameCount;
                foreach (KeyValuePair<KeyCode, KeyState> kv in s_Keys) if (kv.Value.pressed && kv.Value.changedFrame == frame) return true;
                return false;
            }
        }

        private static KeyCode MouseKey(int button) { return (KeyCode)((int)KeyCode.Mouse0 + button); }

        // ---- the stand-in's own control for tests ----

        /// <summary>Presses (true) or releases (false) a key in the current frame; between frames, in the next one,
        /// as Unity reads the devices at the start of a frame.</summary>
        public static void SetKeyForTest(KeyCode key, bool pressed)
        {
            KeyState s;
            if (s_Keys.TryGetValue(key, out s) && s.pressed == pressed) return;
            s.pressed = pressed;
            s.changedFrame = StandIn.EngineLoop.InStep ? Time.frameCount : Time.frameCount + 1;
            s_Keys[key] = s;
        }

        /// <summary>Presses or releases mouse button 0 (left), 1 (right) or 2 (middle) in the current frame.</summary>
        public static void SetMouseButtonForTest(int button, bool pressed) { SetKeyForTest(MouseKey(button), pressed); }

        public static void SetMousePositionForTest(Vector3 position) { s_MousePosition = position; }

        /// <summary>The wheel's scroll of each frame from now on, until set back to (0, 0).</summary>
        public static void SetMouseScrollDeltaForTest(Vector2 delta) { s_MouseScrollDelta = delta; }

        /// <summary>Connects joysticks: one name a slot (joystick 1 first); an empty name is an unplugged pad.</summary>
        public static void SetJoystickNamesForTest(params string[] names) { s_JoystickNames = names ?? new string[0]; }

        /// <summary>Sets an input axis ("Joystick1Axis2" and the like) until set again.</summary>
        public static void SetAxisForTest(string axisName, float value) { s_Axes[axisName] = value; }

        /// <summary>Releases everything, puts the mouse back at (0, 0) without "up" events, stops the wheel,
        /// unplugs the joysticks and puts every axis back at 0.</summary>
        public static void ResetForTest()
        {
            s_Keys.Clear();
            s_MousePosition = Vector3.zero;
            s_MouseScrollDelta = Vector2.zero;
            s_JoystickNames = new string[0];
            s_Axes.Clear();
        }
    }
}
