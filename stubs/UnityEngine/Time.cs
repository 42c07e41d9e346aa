// Stand-in for Unity's Time, Application, QualitySettings and Screen, which cannot run here: game time (real time too) moves by one frame per HostHook.RunFrame.
namespace UnityEngine
{
	public static class Time
	{
		public static float time { get { return World.sInFixed ? (float)World.sFixedTime : (float)World.sTime; } }
		public static float deltaTime { get { return World.sInFixed ? fixedDeltaTime : World.FrameDelta; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static int frameCount { get { return World.sFrame; } }
		public static float realtimeSinceStartup { get { return (float)World.sTime; } }
	}

	public static class Application
	{
		public static int targetFrameRate { get; set; } = 30;
		public static string persistentDataPath { get; internal set; } = "";
	}

	public static class QualitySettings
	{
		static int sLevel;
		public static int GetQualityLevel() { return sLevel; }
		public static void SetQualityLevel(int index) { sLevel = index; }
	}

	public static class Screen
	{
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
	}
}
