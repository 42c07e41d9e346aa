/*
 * Tests the pause menu on a stage built by PauseStage. Panel gives each MenuPanel an
 * NGUIPanelManager and one OnPressCaller per button name. Ready caches the panel's fields and
 * hands the manager each OnPressCaller under it. Each test opens the menu with Open, which presses
 * MenuButton two frames after start, then uses Tap to press buttons by path. It checks panel
 * visibility, dialog messages, the Share and Ads log lines, save flags and the scene loaded.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class PauseTests : GameTest
{
	// FieldTests' stage with the pause menu, its yes/no dialog and the how-to panels (inactive, as the scene holds them)
	internal static GameObject PauseStage(string scene)
	{
		GameObject root = FieldTests.Stage(scene, Vector3.zero);
		FieldTests.Ground(root, 0, 1, 0, 1);
		Transform ui = root.transform.Find("UI");
		// Each listed name becomes one OnPressCaller child; the hint and skip buttons also get
		// Icon sprites.
		var pause = Panel<PausePanel>(ui, "PausePanel", "Continue", "Retry", "Exit", "HintButton", "SkipButton", "HowToButton", "ShareButton");
		Add<UISprite>(pause.transform, "HintButton/Icon");
		Add<UISprite>(pause.transform, "SkipButton/Icon");
		YesNo(ui);
		var howTo = Panel<HowToPanel>(ui, "HowToPanel", "Close");
		// Fifteen tutorial rows, Tutorial0 to Tutorial14, each with a label, an icon and a Detail
		// button.
		for (int i = 0; i < 15; i++)
		{
			Transform t = Add<UILabel>(howTo.transform, "ScrollView/UIGrid/Tutorial" + i + "/Label").transform.parent;
			Add<UISprite>(t, "Icon");
			Add<OnPressCaller>(t, "Detail");
		}
		var detail = Panel<HowToDetailPanel>(ui, "HowToDetailPanel", "Close");
		Add<UISprite>(detail.transform, "Sprite0");
		Add<UILabel>(detail.transform, "Label");
		Add<UILabel>(detail.transform, "Header");
		// Ready runs before the how-to panels are switched off, and GetComponentsInChildren(true)
		// in Ready also collects buttons under inactive objects.
		foreach (MenuPanel p in new MenuPanel[] { pause, howTo, detail }) Ready(p);
		howTo.gameObject.SetActive(false);
		detail.gameObject.SetActive(false);
		return root;
	}

	static T Panel<T>(Transform ui, string name, params string[] buttons) where T : MenuPanel
	{
		var p = Add<T>(ui, name);
		p.gameObject.AddComponent<NGUIPanelManager>();
		foreach (string b in buttons) Add<OnPressCaller>(p.transform, b);
		return p;
	}

	// Cached fields as the editor fills them, and the buttons the panel's manager holds
	static void Ready(MenuPanel p)
	{
		p.InitCacheField();
		p.nguiPanelManager.mPointControlls = p.GetComponentsInChildren<OnPressCaller>(true);
	}

	internal static YesNoDialogPanel YesNo(Transform ui)
	{
		var yesNo = Panel<YesNoDialogPanel>(ui, "YesNoDialogPanel", "Yes", "No");
		foreach (string n in new[] { "Message", "Yes", "No" }) Add<UILabel>(yesNo.transform, n + "/Label");
		Ready(yesNo);
		return yesNo;
	}

	// Taps `path` under the UI and lets the panels ease
	internal static void Tap(GameObject root, string path, int frames = 10)
	{
		Press(root.transform.Find("UI/" + path).gameObject);
		Frames(frames);
	}

	static PausePanel Pause(GameObject root)
	{
		// Including inactive objects in the search finds the panel whether or not it is shown.
		return root.GetComponentsInChildren<PausePanel>(true)[0];
	}

	static GameObject Open(string scene)
	{
		GameObject root = PauseStage(scene);
		root.SetActive(true);
		Frames(2);
		Tap(root, "GameUIPanel/MenuButton");
		return root;
	}

	[Fact]
	public void PauseOpensFromTheMenuButtonContinuesRetriesOnYesAndExitsToMenu()
	{
		GameObject root = Open("IntroBox");
		Assert.True(Pause(root).nguiPanelManager.IsVisible());
		// While the game is paused the game UI panel is disabled; Continue hides the pause panel
		// and enables the game UI again.
		Assert.False(GameUIPanel.gi().enabled);
		Tap(root, "PausePanel/Continue");
		Assert.False(Pause(root).nguiPanelManager.IsVisible());
		Assert.True(GameUIPanel.gi().enabled);

		Tap(root, "GameUIPanel/MenuButton");
		// Retry replaces the pause panel with a yes/no confirm; No brings the pause panel back.
		Tap(root, "PausePanel/Retry");
		Assert.False(Pause(root).nguiPanelManager.IsVisible());
		Assert.Equal(LC.Label("RetryRoomMsg"), root.transform.Find("UI/YesNoDialogPanel/Message/Label").GetComponent<UILabel>().text);
		Tap(root, "YesNoDialogPanel/No");
		Assert.True(Pause(root).nguiPanelManager.IsVisible());

		// Share writes its log line at once, so one frame is enough.
		Tap(root, "PausePanel/ShareButton", 1);
		Assert.Contains(HostHook.LogLines, l => l.StartsWith("Share: 今の階層:A-3. 0/1階層クリア"));
		Tap(root, "PausePanel/Exit");
		// Exit and then Yes load the Menu scene within 40 frames.
		Tap(root, "YesNoDialogPanel/Yes", 40);
		Assert.Equal("Menu", SceneManager.GetActiveScene().name);
		Assert.Empty(Errors());
	}

	[Fact]
	public void HintIsOpenedThroughTheRewardedAdOnceAndShownFreeAfter()
	{
		GameObject root = Open("IntroBox");
		Transform hintButton = root.transform.Find("UI/GameUIPanel/HintButton");
		Assert.False(hintButton.gameObject.activeSelf);
		// The first hint press asks to watch a rewarded ad. Yes logs one ad show, opens the hint
		// in the save, hides the pause icon, shows the game UI's hint button and closes the menu.
		Tap(root, "PausePanel/HintButton");
		Tap(root, "YesNoDialogPanel/Yes");
		Assert.Single(HostHook.LogLines, "Ads: show rewardedVideo");
		Assert.True(Global.gi().saveData.IsHintOpen("IntroBox"));
		Assert.False(root.transform.Find("UI/PausePanel/HintButton/Icon").GetComponent<UISprite>().enabled);
		Assert.True(hintButton.gameObject.activeSelf);
		Assert.False(Pause(root).nguiPanelManager.IsVisible());

		Tap(root, "GameUIPanel/MenuButton");
		Tap(root, "PausePanel/HintButton");
		// A second press shows no further ad: the log still holds a single ad line.
		Assert.Single(HostHook.LogLines, "Ads: show rewardedVideo");
		Assert.False(Pause(root).nguiPanelManager.IsVisible());
		Assert.Empty(Errors());
	}

	[Fact]
	public void SkipRunsThroughTheRewardToTheNextStageButNotOnTheKeyStage()
	{
		GameObject root = Open("IntroBox");
		Tap(root, "PausePanel/SkipButton");
		Assert.Equal(LC.Label("Pause_SkipAdConfirm"), root.transform.Find("UI/YesNoDialogPanel/Message/Label").GetComponent<UILabel>().text);
		Tap(root, "YesNoDialogPanel/Yes");
		Assert.Single(HostHook.LogLines, "Ads: show rewardedVideo");
		// Skipping puts the player straight into the goal state and marks the skip as used; 40
		// frames later the next scene is loaded.
		Assert.True(PlayerController.gi().IsPlayerState(PlayerController.ePlayerState.Goal));
		Assert.True(Global.gi().saveData.IsSkipUsed("IntroBox"));
		Frames(40);
		Assert.Equal("ballsupport", SceneManager.GetActiveScene().name);

		root = Open("flipflop");
		// On the key stage flipflop, skip is refused through the global dialog and nothing is
		// recorded.
		Tap(root, "PausePanel/SkipButton");
		Assert.Equal(LC.Label("Pause_SkipDisable"), Global.gi().GetDialogPanel().transform.Find("MessageLabel").GetComponent<UILabel>().text);
		Assert.False(Global.gi().saveData.IsSkipUsed("flipflop"));
		Assert.Empty(Errors());
	}
}
