/*
 * Builds the Menu scene in code and checks the stage list and the menu buttons. Menu gives the
 * scroll panel one stage button per product stage, routes each press to StageMenuPanel, and adds
 * the dialog and the three sub-panels. The tests check that a tap asks before entering and a drag
 * does not. They check which stages open after clears or skips, which ones carry the completion
 * icon, and that the sub-panels switch one at a time.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StageMenuTests : GameTest
{
	// The Menu scene: the stage list in its scroll panel, the menu buttons, the dialog and the three sub-panels
	internal static StageMenuPanel Menu()
	{
		var root = Root("Menu");
		var menu = UiPartsTests.Panel<StageMenuPanel>(root.transform, "StageMenuPanel", "CollectionButton", "StoreButton", "SettingsButton", "TowerButton");
		var scroll = Add<NGUIPanelManager>(root.transform, "ScrollPanel");
		Add<UIScrollBar>(scroll.transform, "ScrollBar");
		for (int i = 0; i < 4; i++) Add<UIDragScrollView>(scroll.transform, "ScrollView/UIGrid/Back" + i);
		// Stage0 to Stage46, one per product stage, become the scroll panel's press targets, each
		// with a label and an icon.
		scroll.mPointControlls = Enumerable.Range(0, StageList.GetProductStageNum()).Select(i =>
		{
			var stage = Add<OnPressCaller>(scroll.transform, "ScrollView/UIGrid/Stage" + i);
			stage.mpReceiver = menu;
			Add<UILabel>(stage.transform, "Label");
			Add<UISprite>(stage.transform, "Icon");
			return stage;
		}).ToArray();
		Add<UISprite>(root.transform, "GrayPanel/GrayBack");
		UiPartsTests.YesNo<MenuYesNoDialogPanel>(root.transform).gameObject.SetActive(false);
		CollectionTests.Layout(root.transform);
		SettingsTests.Layout(root.transform);
		StoreTests.Layout(root.transform);
		UiPartsTests.Load(root);
		return menu;
	}

	static Transform Grid(string path)
	{
		return GameObject.Find("ScrollPanel").transform.Find("ScrollView/UIGrid/" + path);
	}

	static bool Icon(int stage)
	{
		return Grid("Stage" + stage + "/Icon").GetComponent<UISprite>().enabled;
	}

	[Fact]
	public void AStageTapAsksFirstAndEntersTheStageOnYesButADragIsNoTap()
	{
		Menu();
		var stage = Grid("Stage0").gameObject;
		var yesNo = GameObject.Find("Menu").transform.Find("YesNoDialogPanel");
		Assert.Equal(StageList.GetStageViewName(0), Grid("Stage0/Label").GetComponent<UILabel>().text);
		// On a fresh save only the first stage is active.
		Assert.False(Grid("Stage1").gameObject.activeSelf);

		stage.SendMessage("OnPress", true);
		GameObject.Find("ScrollBar").GetComponent<UIScrollBar>().value = 0.1f;
		Frames(1);
		// A press that is released after the scroll bar moved counts as a drag and opens no
		// dialog.
		stage.SendMessage("OnPress", false);
		Frames(1);
		Assert.False(yesNo.gameObject.activeSelf);

		Press(stage);
		// A real tap shows the view name with the confirm question, grays the background and
		// disables the stage button until an answer comes.
		Assert.Equal(StageList.GetStageViewName(0) + "\n\nこの階層に入りますか？", yesNo.Find("Message/Label").GetComponent<UILabel>().text);
		Assert.True(GameObject.Find("GrayBack").GetComponent<UISprite>().enabled);
		Assert.False(stage.GetComponent<OnPressCaller>().enabled);
		Press(yesNo.Find("No").gameObject);
		Frames(10);
		Assert.False(yesNo.gameObject.activeSelf);
		Assert.False(GameObject.Find("GrayBack").GetComponent<UISprite>().enabled);
		Assert.True(stage.GetComponent<OnPressCaller>().enabled);

		Press(stage);
		// Yes enters the stage at index 0, IntroCurve, after the fade.
		Press(yesNo.Find("Yes").gameObject);
		Frames(60);
		Assert.Equal("IntroCurve", SceneManager.GetActiveScene().name);
		Assert.Empty(Errors());
	}

	[Fact]
	public void AStageOpensOnceThePreviousIsClearedOrSkippedAndIsMarkedWhenAllItsFindsAreDone()
	{
		var save = Global.gi().saveData;
		// Stages 0 to 9 are cleared and 10 is skipped, so stage 11 opens behind the skip while 12
		// stays locked.
		for (int i = 0; i < 10; i++) save.ClearLevel(StageList.GetStageID(i));
		save.AddSkipUsed(StageList.GetStageID(10));
		save.AddKanbanReadCount("IntroCurve");
		save.AddHasPapyrus(ePapyrusName.Papyrus1, 1);
		Menu();
		Assert.True(Grid("Stage11").gameObject.activeSelf);
		Assert.False(Grid("Stage12").gameObject.activeSelf);
		// With stages 0 to 11 open, only Back0 and Back1 are active.
		Assert.Equal(new[] { true, true, false }, Enumerable.Range(0, 3).Select(i => Grid("Back" + i).gameObject.activeSelf));
		// Icons for indexes 0, 1, 3, 4, 10 and 11 read on, on, off, on, off, off.
		Assert.Equal(new[] { true, true, false, true, false, false }, new[] { 0, 1, 3, 4, 10, 11 }.Select(Icon));
	}

	[Fact]
	public void MenuButtonsShowOneSubPanelAtATimeAndTheTowerBringsTheStagesBack()
	{
		var menu = Menu();
		var collection = GameObject.Find("Menu").transform.Find("CollectionPanel").GetComponent<CollectionPanel>();
		var settings = GameObject.Find("Menu").transform.Find("SettingsPanel").GetComponent<SettingsPanel>();
		// Both sub-panels start inactive. Each button shows its own panel and deactivates the one
		// before, and the tower button brings the stage list back.
		Assert.False(collection.gameObject.activeSelf || settings.gameObject.activeSelf);

		Press(UiPartsTests.Find(menu, "CollectionButton"));
		Frames(10);
		Assert.True(collection.nguiPanelManager.IsVisible());
		Press(UiPartsTests.Find(menu, "SettingsButton"));
		Frames(20);
		Assert.False(collection.gameObject.activeSelf);
		Assert.True(settings.nguiPanelManager.IsVisible());

		Press(UiPartsTests.Find(menu, "TowerButton"));
		Frames(20);
		Assert.False(settings.gameObject.activeSelf);
		Assert.True(GameObject.Find("ScrollPanel").GetComponent<NGUIPanelManager>().IsVisible());
		Assert.Empty(Errors());
	}
}
