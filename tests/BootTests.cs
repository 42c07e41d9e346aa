using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests : GameTest
{
	static void OpenFirstScene()
	{
		SceneManager.LoadScene("AppEntry");
		new GameObject("AppEntry").AddComponent<AppEntry>();
	}

	[Fact]
	public void FirstLaunchGoesToSeq1stThroughTheFade()
	{
		OpenFirstScene();
		Frames(5);
		Assert.NotNull(GameObject.Find("UIRoot2DNovel"));
		Assert.True(Global.gi().IsLoadingLevel());
		Assert.Equal("AppEntry", SceneManager.GetActiveScene().name);
		Frames(60);
		Assert.Equal("Seq1st", SceneManager.GetActiveScene().name);
		Assert.False(Global.gi().IsLoadingLevel());
		Assert.Empty(Errors());
	}

	[Fact]
	public void ASaveWithSeq1stDoneGoesToTitle()
	{
		OpenFirstScene();
		Frames(1);
		Global.gi().saveData.mIsSeq1stDone = true;
		Global.gi().Save();
		Assert.True(File.Exists(Path.Combine(mSaveDir, "save", "save.dat")));

		HostHook.Reset(Path.Combine(System.AppContext.BaseDirectory, "Resources"), mSaveDir);
		OpenFirstScene();
		Frames(70);
		Assert.Equal("Title", SceneManager.GetActiveScene().name);
	}
}
