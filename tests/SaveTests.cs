/*
 * Checks that progress recorded through SaveData and Global is written to disk, comes back intact
 * after a simulated restart, and is dropped when the save file cannot be read. Reboot is that
 * restart: it boots the game again over the same save directory, so anything read after it came
 * from the file. The in-memory tests use a fresh SaveData. They pin that marking calls report
 * whether a mark was new, and that index overloads agree with the stage list. The last test pins
 * StageList's stage count, view names, skins and next levels.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

public class SaveTests : GameTest
{
	/// <summary>
	/// Boots again against the mSaveDir the test already wrote into, so the returned SaveData holds
	/// what the boot read back from disk, not the object the test changed.
	/// </summary>
	SaveData Reboot()
	{
		HostHook.Reset(Path.Combine(AppContext.BaseDirectory, "Resources"), mSaveDir);
		return Global.gi().saveData;
	}

	[Fact]
	public void ProgressSurvivesSaveAndANewBoot()
	{
		// The file is read right after these calls with no explicit save step, so the test expects
		// each of them to have written save.dat already.
		var sd = Global.gi().saveData;
		sd.ClearLevel("IntroCurve");
		sd.AddSkipUsed("IntroBox");
		sd.OpenHint("Stage3");
		sd.AddKanbanReadCount("flipflop");
		sd.AddKanbanReadCount("flipflop");
		sd.AddHasPapyrus(ePapyrusName.Papyrus3, 2);
		sd.ViewTutorial(TutorialItem.Walk);
		sd.SuccessTutorial(TutorialItem.Kanban);
		sd.EnableItem(eStoreItem.NoAd);
		sd.mSettings.SetQualityLevel(eQualityLevel.High);
		Global.gi().SetNovelPathReadCounts("EndingScr", 3);

		var file = File.ReadAllBytes(Path.Combine(mSaveDir, "save", "save.dat"));
		// The raw bytes must not show the kanban name in plain text. XOR-ing every byte with 107
		// must reveal it, which pins the on-disk encoding to that single-byte XOR.
		Assert.False(Encoding.UTF8.GetString(file).Contains("flipflop"));
		Assert.Contains("flipflop", Encoding.UTF8.GetString(file.Select(b => (byte)(b ^ 107)).ToArray()));

		var back = Reboot();
		Assert.True(back.IsClearLevel("IntroCurve"));
		// IntroBox was only skipped, so it is not cleared, yet it still counts for
		// IsClearOrSkipped.
		Assert.False(back.IsClearLevel("IntroBox"));
		Assert.True(back.IsClearOrSkipped("IntroBox"));
		Assert.True(back.IsHintOpen("Stage3"));
		// The two AddKanbanReadCount calls on the same name add up to 2 rather than being merged.
		Assert.Equal(2, back.mKanbanReadCounts["flipflop"]);
		Assert.True(back.IsHasPapyrus(ePapyrusName.Papyrus3, 2));
		// Papyrus ownership is kept per name and number: holding Papyrus3 number 2 says nothing
		// about number 1.
		Assert.False(back.IsHasPapyrus(ePapyrusName.Papyrus3, 1));
		Assert.True(back.IsTutorialView(TutorialItem.Walk));
		// Viewing a tutorial does not mark it as succeeded.
		Assert.False(back.IsTutorialSuccess(TutorialItem.Walk));
		Assert.True(back.IsTutorialSuccess(TutorialItem.Kanban));
		Assert.True(back.HasItem(eStoreItem.NoAd));
		Assert.False(back.HasItem(eStoreItem.ExtraStage));
		Assert.Equal(eQualityLevel.High, back.mSettings.GetQualityLevel());
		Assert.Equal(3, Global.gi().GetNovelPathReadCounts("EndingScr"));
		Assert.Empty(Errors());

		// a broken save is left unread: the boot goes on with a new one
		File.WriteAllBytes(Path.Combine(mSaveDir, "save", "save.dat"), new byte[] { 1, 2, 3 });
		// The three bytes cannot be decoded, so after this boot the earlier clear must be gone.
		back = Reboot();
		Assert.False(back.IsClearLevel("IntroCurve"));
		Assert.Equal(5, Global.gi().GetKanbanNum());
	}

	[Fact]
	public void MarkingTwiceChangesNothingAndIndexesReadTheStageList()
	{
		// A fresh SaveData, not the booted one, so every mark starts unset.
		var sd = new SaveData();
		// Marking calls return true only when the mark is new; a repeat with the same name returns
		// false.
		Assert.True(sd.ClearLevel("IntroElevator"));
		Assert.False(sd.ClearLevel("IntroElevator"));
		// The index overloads go through the stage list: marking IntroElevator by name is visible
		// at index 1, and skipping IntroBox at index 2.
		Assert.True(sd.IsClearLevel(1));
		Assert.True(sd.IsClearOrSkipped(1));
		Assert.True(sd.AddSkipUsed("IntroBox"));
		Assert.False(sd.AddSkipUsed("IntroBox"));
		Assert.False(sd.IsClearLevel(2));
		Assert.True(sd.IsClearOrSkipped(2));
		Assert.True(sd.OpenHint("IntroBox"));
		Assert.False(sd.OpenHint("IntroBox"));
		Assert.False(sd.IsKanbanRead("IntroCurve"));
		sd.AddKanbanReadCount("IntroCurve");
		Assert.True(sd.IsKanbanRead("IntroCurve"));
		Assert.True(sd.EnableItem(eStoreItem.ExtraStage));
		Assert.False(sd.EnableItem(eStoreItem.ExtraStage));
		// After DisableItem, EnableItem reports the item as newly added again.
		sd.DisableItem(eStoreItem.ExtraStage);
		Assert.False(sd.HasItem(eStoreItem.ExtraStage));
		Assert.True(sd.EnableItem(eStoreItem.ExtraStage));
	}

	[Fact]
	public void ATutorialSuccessIsNeverTurnedBackToViewed()
	{
		var sd = new SaveData();
		Assert.False(sd.IsTutorialView(TutorialItem.Curve));
		sd.ViewTutorial(TutorialItem.Curve);
		Assert.True(sd.IsTutorialView(TutorialItem.Curve));
		Assert.False(sd.IsTutorialSuccess(TutorialItem.Curve));
		sd.SuccessTutorial(TutorialItem.Curve);
		// ViewTutorial after SuccessTutorial must not clear the success, and a succeeded item also
		// reads as viewed.
		sd.ViewTutorial(TutorialItem.Curve);
		Assert.True(sd.IsTutorialSuccess(TutorialItem.Curve));
		Assert.True(sd.IsTutorialView(TutorialItem.Curve));
	}

	[Fact]
	public void StageListMapsIndexesNamesSkinsAndTheNextLevel()
	{
		Assert.Equal(47, StageList.GetProductStageNum());
		// Every index from 0 to 46 round-trips through its stage ID.
		for (int i = 0; i < StageList.GetProductStageNum(); i++)
			Assert.Equal(i, StageList.GetStageIdx(StageList.GetStageID(i)));
		// An unknown ID gives -1 and logs a warning that names it.
		Assert.Equal(-1, StageList.GetStageIdx("NoSuchStage"));
		Assert.Contains(HostHook.LogLines, l => l.StartsWith("Warning") && l.Contains("NoSuchStage"));

		// The view-name counter restarts with each letter: 0 to 10 are A-1 to A-11, 11 starts B,
		// 22 to 31 are C-1 to C-10, 32 is Ex-1, 33 to 45 are D-1 to D-13, and 46 is Ex-2.
		Assert.Equal("A-1", StageList.GetStageViewName(0));
		Assert.Equal("A-11", StageList.GetStageViewName(10));
		Assert.Equal("B-1", StageList.GetStageViewName(11));
		Assert.Equal("C-1", StageList.GetStageViewName(22));
		Assert.Equal("C-10", StageList.GetStageViewName(31));
		Assert.Equal("Ex-1", StageList.GetStageViewName(32));
		Assert.Equal("D-1", StageList.GetStageViewName(33));
		Assert.Equal("D-13", StageList.GetStageViewName(45));
		Assert.Equal("Ex-2", StageList.GetStageViewName(46));
		// The skin changes at the block starts 11, 22 and 33.
		Assert.Equal(eStageSkin.eFirst, StageList.GetStageSkin(10));
		Assert.Equal(eStageSkin.eSecond, StageList.GetStageSkin(11));
		Assert.Equal(eStageSkin.eThird, StageList.GetStageSkin(22));
		Assert.Equal(eStageSkin.eForth, StageList.GetStageSkin(33));

		// Index 0 leads to the stage at index 1, and even the last index, 46, has a named next
		// level.
		Assert.Equal("IntroElevator", StageList.GetNextLevel(0));
		Assert.Equal("juggling_difficult", StageList.GetNextLevel(46));
		// The Title scene is loaded and one frame is run before the out-of-range cases, and both
		// -1 and 47 give Title.
		UnityEngine.SceneManagement.SceneManager.LoadScene("Title");
		Frames(1);
		Assert.Equal("Title", StageList.GetNextLevel(-1));
		Assert.Equal("Title", StageList.GetNextLevel(47));
	}
}
