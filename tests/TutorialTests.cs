/*
 * Checks the tutorial panel inside stages built by PauseTests.PauseStage. Items show one after
 * another: each is saved as viewed when it appears and as succeeded when its action is done, and a
 * succeeded item is skipped later. Gestures come from taps and from touches fed through
 * HostHook.SetTouches. The how-to list opened from the pause menu shows only viewed items.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TutorialTests : GameTest
{
	static GameObject Play(string scene)
	{
		// PauseStage builds the stage inactive; activating it and running two frames lets the
		// panel show its first item.
		GameObject root = PauseTests.PauseStage(scene);
		root.SetActive(true);
		Frames(2);
		return root;
	}

	static string Header(GameObject root)
	{
		return root.transform.Find("UI/TutorialPanel/Header").GetComponent<UILabel>().text;
	}

	static bool Shown(GameObject root)
	{
		return root.transform.Find("UI/TutorialPanel").GetComponent<NGUIPanelManager>().IsVisible();
	}

	[Fact]
	public void TheStagesTutorialsShowInOrderEachCheckedAndSavedOnSuccess()
	{
		GameObject root = Play("IntroElevator");
		Assert.True(Shown(root));
		Assert.Equal(LC.Label("CameraOverLook_Header"), Header(root));
		// The focus button does not complete the over-look item; only the look button checks it
		// and saves its success.
		PauseTests.Tap(root, "GameUIPanel/FocusButton");
		Assert.False(root.transform.Find("UI/TutorialPanel/CheckMark").GetComponent<NGUIComponent>().IsVisible());
		PauseTests.Tap(root, "GameUIPanel/LookButton");
		Assert.True(root.transform.Find("UI/TutorialPanel/CheckMark").GetComponent<NGUIComponent>().IsVisible());
		Assert.True(Global.gi().saveData.IsTutorialSuccess(TutorialItem.CameraOverLook));
		// After a success the header stays for at least 75 frames, and by frame 90 the next item
		// shows and is saved as viewed.
		Frames(75);
		Assert.Equal(LC.Label("CameraOverLook_Header"), Header(root));
		Frames(15);
		Assert.True(Shown(root));
		Assert.Equal(LC.Label("CameraFocus_Header"), Header(root));
		Assert.True(Global.gi().saveData.IsTutorialView(TutorialItem.CameraFocus));
		Assert.Empty(Errors());
	}

	// Two fingers put down, moved up by `up` pixels and apart by `apart`, then lifted
	static void TwoFingers(float up, float apart)
	{
		// The fingers start 80 px apart. Moving both up keeps that distance, while moving them
		// apart by `apart` each widens it by 2 × apart.
		HostHook.SetTouches(new Vector2(600, 360), new Vector2(680, 360));
		Frames(1);
		HostHook.SetTouches(new Vector2(600 - apart, 360 + up), new Vector2(680 + apart, 360 + up));
		Frames(1);
		HostHook.SetTouches();
		Frames(1);
	}

	[Fact]
	public void ATwoFingerDragAndAPinchCompleteThePanAndZoomTutorialsWhichDoNotComeBack()
	{
		// Every item before CameraPan is marked succeeded, so the stage opens on CameraPan.
		for (var item = TutorialItem.Walk; item < TutorialItem.CameraPan; item++) Global.gi().saveData.SuccessTutorial(item);
		GameObject root = Play("IntroBurstBar");
		Assert.Equal(LC.Label("CameraPan_Header"), Header(root));
		TwoFingers(72, 0);
		Assert.True(Global.gi().saveData.IsTutorialSuccess(TutorialItem.CameraPan));
		Frames(100);
		Assert.Equal(LC.Label("CameraZoom_Header"), Header(root));
		// A plain drag does not complete the zoom item; the spread that widens the gap by 80 px
		// does.
		TwoFingers(72, 0);
		Assert.False(Global.gi().saveData.IsTutorialSuccess(TutorialItem.CameraZoom));
		TwoFingers(0, 40);
		Assert.True(Global.gi().saveData.IsTutorialSuccess(TutorialItem.CameraZoom));
		Assert.Empty(Errors());
		// After the reboot the saved successes keep the panel hidden in Stage3.
		HostHook.Reset(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources"), mSaveDir);
		Assert.False(Shown(Play("Stage3")));
	}

	[Fact]
	public void LearnedTutorialsAreSkippedUnlearnedOnesOfEarlierStagesComeBackAndUnknownButtonsHide()
	{
		Global.gi().saveData.SuccessTutorial(TutorialItem.Pause);
		Global.gi().saveData.SuccessTutorial(TutorialItem.Walk);
		GameObject root = Play("IntroBox");
		// With Pause and Walk learned, IntroBox shows Gate. The earlier stage's CameraFocus has
		// been viewed again, and Kanban has not been viewed.
		Assert.Equal(LC.Label("Gate_Header"), Header(root));
		Assert.True(Global.gi().saveData.IsTutorialView(TutorialItem.CameraFocus));
		Assert.False(Global.gi().saveData.IsTutorialView(TutorialItem.Kanban));
		Transform game = root.transform.Find("UI/GameUIPanel");
		// Buttons the shown items use stay active, while the others are hidden.
		Assert.True(game.Find("MenuButton").gameObject.activeSelf && game.Find("LookButton").gameObject.activeSelf);
		Assert.False(game.Find("PitchUp").gameObject.activeSelf || game.Find("RetryButton").gameObject.activeSelf);
		Assert.False(root.transform.Find("UI/ShutterUIPanel/ModeButton").gameObject.activeSelf);
	}

	[Fact]
	public void HowToListsViewedTutorialsAndOpensTheirDetailFromThePause()
	{
		Global.gi().saveData.ViewTutorial(TutorialItem.Curve);
		GameObject root = Play("IntroBox");
		PauseTests.Tap(root, "GameUIPanel/MenuButton");
		PauseTests.Tap(root, "PausePanel/HowToButton");
		Transform list = root.transform.Find("UI/HowToPanel/ScrollView/UIGrid");
		Assert.True(list.parent.parent.GetComponent<NGUIPanelManager>().IsVisible());
		// Curve was viewed, so Tutorial3 shows its header and CurveMini icon. Tutorial9 was never
		// viewed and shows ??? with QIcon and no detail button.
		Assert.Equal(LC.Label("Curve_Header"), list.Find("Tutorial3/Label").GetComponent<UILabel>().text);
		Assert.Equal("CurveMini", list.Find("Tutorial3/Icon").GetComponent<UISprite>().spriteName);
		Assert.Equal(("???", "QIcon", false), (list.Find("Tutorial9/Label").GetComponent<UILabel>().text, list.Find("Tutorial9/Icon").GetComponent<UISprite>().spriteName, list.Find("Tutorial9/Detail").gameObject.activeSelf));

		// The detail shows the item's text. Closing it and then the list leaves the pause panel
		// visible again.
		PauseTests.Tap(root, "HowToPanel/ScrollView/UIGrid/Tutorial3/Detail");
		Transform detail = root.transform.Find("UI/HowToDetailPanel");
		Assert.True(detail.gameObject.activeSelf && detail.GetComponent<NGUIPanelManager>().IsVisible());
		Assert.Equal(LC.Label("Curve_Label"), detail.Find("Label").GetComponent<UILabel>().text);
		PauseTests.Tap(root, "HowToDetailPanel/Close");
		Assert.False(detail.gameObject.activeSelf);
		PauseTests.Tap(root, "HowToPanel/Close");
		Assert.False(list.parent.parent.gameObject.activeSelf);
		Assert.True(root.transform.Find("UI/PausePanel").GetComponent<NGUIPanelManager>().IsVisible());
		Assert.Empty(Errors());
	}
}
