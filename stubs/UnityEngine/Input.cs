// Stand-in for the Unity engine's Input: keys, mouse and location as the host presses and moves
// them (Simulate*); a press or release shows as Down/Up during the next frame the host runs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { Space = 32, K = 107, R = 114, UpArrow = 273, DownArrow = 274, Mouse0 = 323 }

    public struct LocationInfo
    {
        public float latitude { get; internal set; }
        public float longitude { get; internal set; }
    }

    /// <summary>No location service runs on this machine: it stays off unless a stand-in turns it on.</summary>
    public class LocationService
    {
        public bool isEnabledByUser { get; internal set; }
        public LocationInfo lastData { get; internal set; }
    }

    public static class Input
    {
        private static readonly Dictionary<KeyCode, (bool held, int frame)> Keys = new Dictionary<KeyCode, (bool, int)>();

        public static Vector3 mousePosition { get; private set; }
        public static LocationService location { get; private set; } = new LocationService();

        public static bool GetKey(KeyCode key) => Keys.TryGetValue(key, out var k) && k.held;
        public static bool GetKeyDown(KeyCode key) => Keys.TryGetValue(key, out var k) && k.held && k.frame == World.Frame;
        public static bool GetKeyDown(string name) => GetKeyDown(KeyNamed(name));
        public static bool GetKeyUp(KeyCode key) => Keys.TryGetValue(key, out var k) && !k.held && k.frame == World.Frame;
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        private static KeyCode KeyNamed(string name) =>
            Enum.TryParse(name, true, out KeyCode key) && !int.TryParse(name, out _) ? key : throw new ArgumentException($"Input Key named: {name} is unknown");

        /// <summary>Host side: presses (true) or releases (false) a key or mouse button (KeyCode.Mouse0 + button) from the next frame on.</summary>
        public static void SimulateKey(KeyCode key, bool pressed)
        {
            if (GetKey(key) != pressed) Keys[key] = (pressed, World.Frame + 1);
        }

        /// <summary>Host side: moves the mouse to a screen position in pixels.</summary>
        public static void SimulateMouse(Vector3 position) => mousePosition = position;

        internal static void Reset()
        {
            Keys.Clear();
            mousePosition = Vector3.zero;
            location = new LocationService();
        }
    }
}
