/*
 * Exercises scene changes through Global: MyLoadLevel fades a Loading overlay in and switches the
 * scene when the fade-in ends. The overlay then fades out and removes itself, while Global
 * persists and records the previous level. InScene boots Global, loads a scene and leaves a marker
 * object, so a test can check that the old scene was unloaded.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SceneTests : GameTest
{
	// Global up, in `scene`, with one object of that scene
	static GameObject InScene(string scene)
	{
		Global.gi();
		SceneManager.LoadScene(scene);
		Frames(1);
		return new GameObject("SceneObject");
	}

	static float FadeAlpha()
	{
		return Object.FindObjectOfType<Loading>().GetComponent<UITexture>().color.a;
	}

	[Fact]
	public void LevelChangesBehindTheDefaultFadeAndGlobalSurvives()
	{
		var old = InScene("Title");
		Global.gi().MyLoadLevel("Menu");
		// With the default timing the switch lands on the 30th frame: after 29 frames Title is
		// still active and a load is still in progress.
		Frames(29);
		Assert.Equal("Title", SceneManager.GetActiveScene().name);
		Assert.True(Global.gi().IsLoadingLevel());
		Frames(1);
		Assert.Equal("Menu", SceneManager.GetActiveScene().name);
		Assert.False(Global.gi().IsLoadingLevel());
		Assert.Equal("Title", Global.gi().GetPreLevel());
		// Unity's bool conversion is false for a destroyed object, so the marker from the old
		// scene is gone.
		Assert.False(old);
		Assert.NotNull(GameObject.Find("UIRoot2DNovel"));
		// The default fade-out ends within 31 more frames, after which no Loading object remains.
		Frames(31);
		Assert.Null(Object.FindObjectOfType<Loading>());
		Assert.Empty(Errors());
	}

	[Fact]
	public void FadeCoversTheScreenBeforeTheSwitchAndClearsBeforeItGoes()
	{
		InScene("Title");
		// With 60 frames in and 120 out, alpha starts near 0 and reaches 1 just before the switch
		// at frame 60. It stays 1 right after the switch and is 0 after 120 more frames; the
		// overlay is removed one frame later.
		Global.gi().MyLoadLevel("Menu", 60, 120);
		Frames(1);
		Assert.True(FadeAlpha() < 0.05f);
		Frames(58);
		Assert.Equal("Title", SceneManager.GetActiveScene().name);
		Assert.Equal(1f, FadeAlpha());
		Frames(1);
		Assert.Equal("Menu", SceneManager.GetActiveScene().name);
		Assert.Equal(1f, FadeAlpha());
		Frames(120);
		Assert.Equal(0f, FadeAlpha());
		Frames(1);
		Assert.Null(Object.FindObjectOfType<Loading>());
	}

	[Fact]
	public void ALoadAskedDuringALoadIsIgnoredWithAWarning()
	{
		InScene("Title");
		Global.gi().MyLoadLevel("Menu");
		Frames(5);
		// A second request during a load is dropped with a warning that mentions IsLoadingLevel:
		// one overlay exists, and the first target, Menu, wins.
		Global.gi().MyLoadLevel("Opening");
		Assert.Contains(HostHook.LogLines, l => l.StartsWith("Warning") && l.Contains("IsLoadingLevel"));
		Assert.Single(Object.FindObjectsOfType<Loading>());
		Frames(100);
		Assert.Equal("Menu", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void ReloadCurrentSceneLoadsTheActiveSceneAfresh()
	{
		var old = InScene("Stage3");
		// Reloading the active scene records that same scene as the previous level and replaces
		// its objects.
		Assert.True(Global.gi().ReloadCurrentScene());
		Frames(30);
		Assert.Equal("Stage3", SceneManager.GetActiveScene().name);
		Assert.Equal("Stage3", Global.gi().GetPreLevel());
		Assert.False(old);
	}
}
