// Stand-in for UnityEngine (Unity 4.x): Input, whose state the host sets (keys, buttons, axes, touches, tilt,
// joysticks). A key or button set down reads as "down" for the frame that follows.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { None = 0, E = 101, F = 102, Q = 113, Escape = 27 }

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<string> _held = new HashSet<string>(), _down = new HashSet<string>(), _up = new HashSet<string>();
		static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
		static string[] _joysticks = new string[0];

		public static Vector3 acceleration { get; set; }
		public static Touch[] touches { get; set; }
		public static int touchCount { get { return touches == null ? 0 : touches.Length; } }

		public static bool GetKey(KeyCode key) { return _held.Contains(key.ToString()); }
		public static bool GetKeyDown(KeyCode key) { return _down.Contains(key.ToString()); }
		public static bool GetButtonDown(string buttonName) { return _down.Contains(buttonName); }
		public static bool GetButtonUp(string buttonName) { return _up.Contains(buttonName); }
		/// <summary>
		/// Gives the raw value with no smoothing, unlike Unity, which eases keyboard-driven axes
		/// toward their target.
		/// </summary>
		public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }

		/// <summary>
		/// An axis that was never set reads 0 here, unlike Unity, which throws for an axis that is
		/// not set up.
		/// </summary>
		public static float GetAxisRaw(string axisName)
		{
			float v;
			return _axes.TryGetValue(axisName, out v) ? v : 0f;
		}

		public static string[] GetJoystickNames() { return _joysticks; }

		public static void SetKey(string name, bool held)
		{
			if (held && _held.Add(name)) _down.Add(name);
			else if (!held && _held.Remove(name)) _up.Add(name);
		}

		public static void SetAxis(string axisName, float value) { _axes[axisName] = value; }
		public static void SetJoysticks(params string[] names) { _joysticks = names; }

		internal static void EndFrame()
		{
			_down.Clear();
			_up.Clear();
		}

		internal static void Reset()
		{
			_held.Clear();
			EndFrame();
			_axes.Clear();
			_joysticks = new string[0];
			acceleration = Vector3.zero;
			touches = null;
		}
	}
}
