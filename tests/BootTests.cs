/*
 * Starts the game from its entry scene on a fresh save folder and runs frames, checking where a
 * first launch ends up, that a saved Seq1st flag sends a later boot to the title, and that the
 * signboard and papyrus data read at boot answer queries.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BootTests : GameTest
{
	static void OpenFirstScene()
	{
		// One frame runs after LoadScene before the entry object is made, so the object is created
		// only after the scene switch has taken effect.
		SceneManager.LoadScene("AppEntry");
		Frames(1);
		new GameObject("AppEntry").AddComponent<AppEntry>();
	}

	[Fact]
	public void FirstLaunchGoesToSeq1stThroughTheFade()
	{
		OpenFirstScene();
		Frames(5);
		Assert.NotNull(GameObject.Find("UIRoot2DNovel"));
		// Five frames in, the novel UI exists and a level load is still running on AppEntry; by 60
		// frames later the fade has ended on Seq1st.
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

		// The flag was written to save.dat, and Reset then starts a new world on the same save
		// folder, so the second boot can learn the flag only by reading that file.
		HostHook.Reset(Path.Combine(System.AppContext.BaseDirectory, "Resources"), mSaveDir);
		OpenFirstScene();
		Frames(70);
		Assert.Equal("Title", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void BootReadsKanbanAndPapyrusInfoWithoutError()
	{
		OpenFirstScene();
		var g = Global.gi();
		Assert.Equal(5, g.GetKanbanNum());
		Assert.Equal("IntroCurve", g.GetKanbanStageName(0));
		Assert.Equal("flipflop", g.GetKanbanStageName(4));
		Assert.True(g.IsExistKanban("Layer2Lobby"));
		Assert.False(g.IsExistKanban("IntroBox"));
		var stages = Enumerable.Range(0, StageList.GetProductStageNum()).Select(StageList.GetStageID);
		Assert.Equal(24, stages.Count(g.IsExistPapyrus));
		// Piece 2 of the first papyrus set is enough for BoxHill to count as held, while Stage3
		// does not.
		g.saveData.AddHasPapyrus(ePapyrusName.Papyrus1, 2);
		Assert.True(g.IsHasPapyrus("BoxHill"));
		Assert.False(g.IsHasPapyrus("Stage3"));
		Frames(1);
		Assert.Empty(Errors());
		Assert.DoesNotContain(HostHook.LogLines, l => l.StartsWith("Warning"));
	}
}
