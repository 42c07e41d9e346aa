// The start: does the Unity player's part and no more. It opens the first scene as the built game would
// (a GameObject "AppEntry" holding AppEntry), runs frames through the engine stand-in's host hook and quits.
// Arguments: [save folder] [frame count]; what the game and the stand-in log is printed.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		string saveDir = args.Length > 0 ? args[0]
			: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".pythagoras-perpetual");
		int frames = args.Length > 1 ? int.Parse(args[1]) : 150;

		HostHook.Reset(Path.Combine(AppContext.BaseDirectory, "Resources"), saveDir);
		Console.WriteLine("save folder: " + saveDir + (File.Exists(Path.Combine(saveDir, "save", "save.dat")) ? "" : " (no save yet)"));
		UnityEngine.SceneManagement.SceneManager.LoadScene("AppEntry");
		HostHook.RunFrame();	// the load takes effect at the end of the frame
		new GameObject("AppEntry").AddComponent<AppEntry>();
		HostHook.RunFrames(frames);
		HostHook.Quit();
		return 0;
	}
}
