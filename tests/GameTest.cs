// The tests' base: a fresh world and save folder for each test, driven through the engine stand-in's host hook.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets a fresh world and save folder. Tests run one at a time because they share the
/// static host state.
/// </summary>
public abstract class GameTest : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance per test, so every test gets its own folder.
	/// </summary>
	protected readonly string mSaveDir = Path.Combine(Path.GetTempPath(), "pyth-test-" + Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		HostHook.Reset(Path.Combine(AppContext.BaseDirectory, "Resources"), mSaveDir);
	}

	public virtual void Dispose()
	{
		HostHook.Reset(Path.Combine(AppContext.BaseDirectory, "Resources"), mSaveDir);
		if (Directory.Exists(mSaveDir)) Directory.Delete(mSaveDir, true);
	}

	// What was logged as an error or an exception
	protected static string[] Errors()
	{
		// Only lines starting with Error or Exception count; warnings pass.
		return HostHook.LogLines.Where(l => l.StartsWith("Error") || l.StartsWith("Exception")).ToArray();
	}

	protected static void Frames(int count)
	{
		HostHook.RunFrames(count);
	}

	// A tap on a button, as NGUI sends it
	protected static void Press(GameObject button)
	{
		button.SendMessage("OnPress", true);
		button.SendMessage("OnPress", false);
	}

	// The object at `path` under `root` (made, with its parents, where missing), holding a T
	protected static T Add<T>(Transform root, string path) where T : Component
	{
		Transform t = root;
		foreach (string name in path.Split('/'))
		{
			// A plain name finds only direct children, so the path is walked one segment at a
			// time, making each missing parent.
			Transform child = t.Find(name);
			if (child == null)
			{
				child = new GameObject(name).transform;
				// Passing false keeps the new child at its parent's origin.
				child.SetParent(t, false);
			}
			t = child;
		}
		// An existing component is returned, so adding the same path twice does not duplicate it.
		return t.GetComponent<T>() ?? t.gameObject.AddComponent<T>();
	}

	// An inactive root, as a scene holds its objects before its load
	protected static GameObject Root(string name)
	{
		var go = new GameObject(name);
		// While the root is inactive, its children's Awake waits until it is activated.
		go.SetActive(false);
		return go;
	}
}
