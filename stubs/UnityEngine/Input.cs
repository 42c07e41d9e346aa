// Stand-in for Unity's Input, which cannot run here: answers from the state HostHook set for the frame; Down and Up hold for the frame that changed.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Touch
	{
		public Vector2 position { get; set; }
	}

	public static class Input
	{
		internal static HashSet<KeyCode> sKeys = new HashSet<KeyCode>();
		internal static HashSet<string> sButtons = new HashSet<string>();
		internal static Dictionary<string, float> sAxes = new Dictionary<string, float>();
		internal static Vector3 sMouse;
		internal static bool sMouseHeld;
		internal static Vector2[] sTouchPos = new Vector2[0];
		internal static string sString = "";
		static HashSet<KeyCode> sKeysNow = new HashSet<KeyCode>(), sKeysPrev = new HashSet<KeyCode>();
		static HashSet<string> sButtonsNow = new HashSet<string>(), sButtonsPrev = new HashSet<string>();
		static bool sMouseNow, sMousePrev;
		static string sStringNow = "";

		internal static void Set<T>(HashSet<T> set, T key, bool held)
		{
			if (held) set.Add(key);
			else set.Remove(key);
		}

		internal static void Clear()
		{
			sKeys.Clear(); sKeysNow.Clear(); sKeysPrev.Clear();
			sButtons.Clear(); sButtonsNow.Clear(); sButtonsPrev.Clear();
			sAxes.Clear();
			sMouse = new Vector3(0f, 0f, 0f);
			sMouseHeld = sMouseNow = sMousePrev = false;
			sTouchPos = new Vector2[0];
			sString = sStringNow = "";
		}

		internal static void NextFrame()
		{
			sKeysPrev = sKeysNow; sKeysNow = new HashSet<KeyCode>(sKeys);
			sButtonsPrev = sButtonsNow; sButtonsNow = new HashSet<string>(sButtons);
			sMousePrev = sMouseNow; sMouseNow = sMouseHeld;
			sStringNow = sString;
		}

		public static bool GetKey(KeyCode key) { return sKeysNow.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return sKeysNow.Contains(key) && !sKeysPrev.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !sKeysNow.Contains(key) && sKeysPrev.Contains(key); }
		/// <summary>
		/// A button or axis name that was never set reads as not held or as 0 here; Unity throws
		/// for a name not set up in its input settings.
		/// </summary>
		public static bool GetButton(string name) { return sButtonsNow.Contains(name); }
		public static bool GetButtonDown(string name) { return sButtonsNow.Contains(name) && !sButtonsPrev.Contains(name); }
		public static float GetAxisRaw(string name) { return sAxes.TryGetValue(name, out float v) ? v : 0f; }
		/// <summary>
		/// Only button 0 is ever reported here; Unity also reports the right and middle buttons.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && sMouseNow; }
		public static Vector3 mousePosition { get { return sMouse; } }
		public static int touchCount { get { return sTouchPos.Length; } }
		public static Touch GetTouch(int index) { return new Touch { position = sTouchPos[index] }; }
		public static string inputString { get { return sStringNow; } }
	}
}
