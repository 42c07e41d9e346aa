/*
 * Covers signboards and papyrus pickups. Signboard builds a stage and gives a Kanban its text, its
 * source path and the cube it moves once read. It then runs two frames and touches the RB corner,
 * after which the tests expect the reading dialog to be open. Open asks FieldManager for a walking
 * route from the player's tile to (3, 0, 0), which is expected only after that cube has moved.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class KanbanPapyrusTests : GameTest
{
	// The player on (0, 0, 1) facing a signboard on (1, 1, 1); (2, 0, 0) of the row z = 0 is the cube the reading moves up
	static Kanban Signboard(string scene, bool extraKey = false)
	{
		var root = FieldTests.Stage(scene, new Vector3(0, 0, 1));
		FieldTests.Ground(root, 0, 1, 0, 1);
		FieldTests.Ground(root, 3, 3, 0, 0);
		var kanban = FieldTests.Cube<Kanban>(root, 1, 1, 1);
		// Euler (0, -90, 0) turns the sign's forward to -x, toward the player's column at x 0.
		kanban.transform.rotation = Quaternion.Euler(0f, -90f, 0f);
		kanban.mSourceText = Resources.Load<TextAsset>("Localization/Text/JpJa/Kanban/Layer2Lobby");
		// mSourcePath is non-public, so it is set through reflection.
		typeof(Kanban).GetField("mSourcePath", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(kanban, "Kanban/Layer2Lobby.txt");
		kanban.mMoveOnReadCube = FieldTests.Cube<Plane>(root, 2, 0, 0);
		kanban.mRelativeHiddenMove = new Vector3(0f, -2f, 0f);
		kanban.mIsUseAsExtraOpenKey = extraKey;
		root.SetActive(true);
		Frames(2);
		FieldTests.CornerTouch("RB", 0f);
		return kanban;
	}

	static string Message()
	{
		return GameObject.Find("KanbanDialogPanel").transform.Find("Message/Label").GetComponent<UILabel>().text;
	}

	static bool Open()
	{
		List<Plane> route;
		return FieldManager.gi().IsCanWalkTo(FieldTests.At(0, 0, 1), FieldTests.At(3, 0, 0), out route);
	}

	[Fact]
	public void ReadingASignboardShowsItsTextOpensItsPathAndCountsItInTheSave()
	{
		var kanban = Signboard("Layer2Lobby");
		Assert.False(Open());
		Assert.Equal(kanban.mSourceText.text, Message());
		Assert.False(GameUIPanel.gi().IsControllable());
		Press(GameObject.Find("KanbanDialogPanel").transform.Find("Close").gameObject);
		// After 130 frames, the cube's move is expected to be finished and control handed back.
		Frames(130);
		Assert.True(Open());
		Assert.True(GameUIPanel.gi().IsControllable());
		Assert.Equal(1, Global.gi().saveData.mKanbanReadCounts["Layer2Lobby"]);
		// The host is reset with the same save directory before the read mark is checked again.
		HostHook.Reset(Path.Combine(System.AppContext.BaseDirectory, "Resources"), mSaveDir);
		Assert.True(Global.gi().saveData.IsKanbanRead("Layer2Lobby"));
	}

	[Fact]
	public void TheKeyStagesSignboardStaysUnreadableWithoutTheExtraStageItem()
	{
		Signboard("flipflop", true);
		Assert.Equal(LC.Label("Kanban_NeedExtraItem"), Message());
		Press(GameObject.Find("KanbanDialogPanel").transform.Find("Close").gameObject);
		Frames(130);
		Assert.False(Open());
		Assert.False(Global.gi().saveData.IsKanbanRead("flipflop"));
		Assert.True(GameUIPanel.gi().IsControllable());
	}

	[Fact]
	public void WalkingOntoAPapyrusShowsItWithTheOnesHeldAndKeepsIt()
	{
		var save = Global.gi().saveData;
		// The save already holds pieces 0 to 2 of Papyrus2; the papyrus placed on (1, 1, 0) is
		// piece 3.
		for (int i = 0; i < 3; i++) save.AddHasPapyrus(ePapyrusName.Papyrus2, i);
		var root = FieldTests.Stage("ballblock_easy", Vector3.zero);
		FieldTests.Ground(root, 0, 1, 0, 1);
		var papyrus = FieldTests.Thing<Papyrus>(root, 1, 1, 0);
		papyrus.mPapyrusName = ePapyrusName.Papyrus2;
		papyrus.mPapyrusInIdx = 3;
		FieldTests.Thing<Papyrus>(root, 0, 1, 1).mPapyrusName = ePapyrusName.Papyrus2;
		root.SetActive(true);
		Frames(2);
		Assert.Null(GameObject.Find("Papyrus0_1_1"));
		FieldTests.Tap(1, 0);
		Frames(20);
		var dialog = GameObject.Find("PapyrusDialogPanel").transform;
		Assert.NotNull(dialog.Find("Textures/3").GetComponent<UITexture>().mainTexture);
		Assert.Equal(LC.Label("PapyrusCap2"), dialog.Find("TextureCaption/Label").GetComponent<UILabel>().text);
		// Piece 3 enters the save only once the dialog is closed.
		Assert.False(save.IsHasPapyrus(ePapyrusName.Papyrus2, 3));
		Press(dialog.Find("Close").gameObject);
		Frames(2);
		Assert.True(save.IsHasPapyrus(ePapyrusName.Papyrus2, 3));
		Assert.True(papyrus == null);
		Assert.True(GameUIPanel.gi().IsControllable());
		Assert.Empty(Errors());
	}
}
