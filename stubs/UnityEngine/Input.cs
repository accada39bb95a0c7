// Stand-in for the Unity engine: Input (keys, axes, joystick names, tilt, mouse position) whose state the host sets, and KeyCode.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { Escape = 27, A = 97, C = 99, D = 100, I = 105, O = 111, Q = 113, S = 115, U = 117, W = 119, X = 120, Y = 121, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, LeftShift = 304, JoystickButton0 = 330, JoystickButton1 = 331, JoystickButton2 = 332, JoystickButton3 = 333, JoystickButton4 = 334, JoystickButton5 = 335, JoystickButton6 = 336, JoystickButton8 = 338 }

	// The host sets key, axis and sensor state before a frame; Down/Up edges last for that one frame.
	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static string[] joysticks = new string[0];

		public static Vector3 acceleration { get; set; } = new Vector3(0, 0, -1);

		public static void SetKey(KeyCode key, bool isHeld)
		{
			if (isHeld && held.Add(key)) down.Add(key);
			else if (!isHeld && held.Remove(key)) up.Add(key);
		}
		public static void SetAxis(string name, float value) => axes[name] = value;
		public static void SetJoystickNames(params string[] names) => joysticks = names ?? new string[0];

		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => up.Contains(key);
		public static float GetAxis(string name) => axes.TryGetValue(name, out float v) ? v : 0f;
		public static string[] GetJoystickNames() => (string[])joysticks.Clone();

		internal static void EndFrame() { down.Clear(); up.Clear(); }
		internal static void Reset()
		{
			held.Clear(); down.Clear(); up.Clear(); axes.Clear(); joysticks = new string[0];
			acceleration = new Vector3(0, 0, -1);
		}
	}
}
