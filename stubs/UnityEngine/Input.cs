// Stand-in for the Unity engine's Input, KeyCode and Screen (1920x1080). The host sets the input; the
// setters are host API, not Unity names: mousePosition and SetAxis persist until changed;
// SetMouseButton and SetKeyDown hold until the end of the next frame (set during a frame: the one after).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Return = 13, KeypadEnter = 271
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly Dictionary<string, int> oneFrame = new Dictionary<string, int>(); // event -> frame count when set

        public static Vector3 mousePosition { get; set; }
        public static void SetMouseButton(int button, bool down) => oneFrame[(down ? "down" : "up") + button] = EngineLoop.frame;
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;
        public static void SetKeyDown(KeyCode key) => oneFrame["key" + key] = EngineLoop.frame;

        public static bool GetMouseButtonDown(int button) => oneFrame.ContainsKey("down" + button);
        public static bool GetMouseButtonUp(int button) => oneFrame.ContainsKey("up" + button);
        public static bool GetKeyDown(KeyCode key) => oneFrame.ContainsKey("key" + key);
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;

        internal static void Clear()
        {
            axes.Clear();
            oneFrame.Clear();
            mousePosition = Vector3.zero;
        }

        internal static void EndFrame(int frame)
        {
            foreach (var key in new List<string>(oneFrame.Keys)) if (oneFrame[key] < frame) oneFrame.Remove(key);
        }
    }
}
