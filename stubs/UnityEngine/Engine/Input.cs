// Stand-in for UnityEngine.Input and KeyCode (Unity engine): a settable keyboard/axis state, all released by default. The host or a
// test presses keys with Input.SetKey and axes with Input.SetAxis; a press or release counts as Down/Up until the frame's update ends.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Space = 32,
        A = 97,
        D = 100,
        S = 115,
        W = 119
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        private static bool s_Hooked;

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);
        public static float GetAxis(string axisName) => s_Axes.TryGetValue(axisName, out float v) ? v : 0f;

        public static void SetKey(KeyCode key, bool pressed)
        {
            Hook();
            if (pressed && s_Held.Add(key))
            {
                s_Down.Add(key);
            }
            else if (!pressed && s_Held.Remove(key))
            {
                s_Up.Add(key);
            }
        }

        public static void SetAxis(string axisName, float value)
        {
            s_Axes[axisName] = value;
        }

        private static void Hook()
        {
            if (s_Hooked)
            {
                return;
            }
            s_Hooked = true;
            PlayerLoopDriver.FrameUpdate += () =>
            {
                s_Down.Clear();
                s_Up.Clear();
            };
            PlayerLoopDriver.SceneReset += () =>
            {
                s_Held.Clear();
                s_Axes.Clear();
            };
        }
    }
}
