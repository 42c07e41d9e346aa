// Stand-in for the Unity player that drives the engine, which cannot run here: the host's own hook (not Unity's) for a fresh world, frames, input, quit and the log.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class HostHook
	{
		public static List<string> LogLines = new List<string>();

		public static bool IsDebugBuild { get; set; }

		public static void Reset(string resourcesPath, string persistentDataPath)
		{
			World.Reset();
			Input.Clear();
			SceneManagement.SceneManager.sActive = "";
			LogLines.Clear();
			IsDebugBuild = false;
			Application.persistentDataPath = persistentDataPath;
			Application.targetFrameRate = 30;
			QualitySettings.SetQualityLevel(0);
			Resources.sRoot = resourcesPath;
			Resources.sCache.Clear();
		}

		public static void RunFrame() { World.RunFrame(); }

		public static void RunFrames(int count)
		{
			for (int i = 0; i < count; i++) World.RunFrame();
		}

		public static void SetKey(KeyCode key, bool held) { Input.Set(Input.sKeys, key, held); }
		public static void SetButton(string name, bool held) { Input.Set(Input.sButtons, name, held); }
		public static void SetAxis(string name, float value) { Input.sAxes[name] = value; }

		public static void SetMouse(Vector3 position, bool leftHeld)
		{
			Input.sMouse = position;
			Input.sMouseHeld = leftHeld;
		}

		public static void SetTouches(params Vector2[] positions) { Input.sTouchPos = positions ?? new Vector2[0]; }
		public static void SetInputString(string s) { Input.sString = s ?? ""; }

		public static void Quit()
		{
			foreach (GameObject go in World.sObjects.ToArray())
				foreach (Component c in go.mComps.ToArray())
					if (c is MonoBehaviour mb && !mb.mDestroyed) Messages.Call(mb, "OnApplicationQuit");
		}
	}
}
