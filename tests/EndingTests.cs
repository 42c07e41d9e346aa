/*
 * Plays the ending stage and the after-ending scene on hand-built objects, stepping input frame by
 * frame until a condition holds. EndingStage builds on PauseTests.PauseStage, puts the EndingLevel
 * component, looked up by name in the game's assembly, on a trigger box beside the player, and
 * taps that tile so the player walks into it. AftScene builds EndingAftPanel with its pictures,
 * skip button, dialog and gray back, and fills its private picture and wait fields by reflection
 * before activating the root. The tests follow the demo to the next layer or back to the menu and
 * check texts, camera, animation, music and clear state.
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class EndingTests : GameTest
{
	// What the scene holds in a component's serialized fields (EndingLevel is internal to the game, its fields private in EndingAftPanel)
	static void Set(Component c, string field, object value)
	{
		// GetField returns null when no field has that name, so a renamed field shows up here as a
		// NullReferenceException.
		c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(c, value);
	}

	// The ending stage: EndingLevel with its camera places, materials and trigger (the tile beside the player); the player walks into it
	static GameObject EndingStage()
	{
		GameObject root = PauseTests.PauseStage("EndingLevel");
		// The component is added by its Type and used through TransCacheBehaviour, its base type
		// that the test can name.
		var ending = (TransCacheBehaviour)Add<Transform>(root.transform, "EndingLevel").gameObject.AddComponent(typeof(Global).Assembly.GetType("EndingLevel"));
		ending.transform.position = new Vector3(10f, 10f, 0f);
		var trigger = ending.gameObject.AddComponent<BoxCollider>();
		trigger.isTrigger = true;
		// A 10-unit trigger at (10, 10, 0) spans y 5 to 15 above tile (1, 0, 0), the height the
		// player stands at, so walking onto that tile enters it.
		trigger.size = Vector3.one * 10f;
		Transform places = Add<Transform>(ending.transform, "CameraPos");
		Add<Transform>(places, "Goal").position = new Vector3(0, 50, -50);
		Add<Transform>(places, "Gate").position = new Vector3(50, 50, -50);
		// Goal and Gate are the camera places the demo moves to; the demo test finds the camera at
		// the Goal position (0, 50, -50).
		Set(ending, "mpCameraPosParent", places);
		foreach (string m in new[] { "mpSharedCubeMat", "mpSharedCubeBottomMat", "mpSharedCurveMat", "mpSharedTerrainMat" }) Set(ending, m, new Material());
		root.SetActive(true);
		Frames(2);
		FieldTests.Tap(1, 0);
		return root;
	}

	static void HoldDecideUntil(System.Func<bool> done, int max)
	{
		HostHook.SetButton("Decide", true);
		// Decide stays held while frames run, so the text keeps advancing; max bounds the wait, so
		// a condition that never holds ends the loop and the following assertion fails rather than
		// the test hanging.
		for (int i = 0; i < max && !done(); i++) Frames(1);
		HostHook.SetButton("Decide", false);
	}

	[Fact]
	public void TheEndingDemoPlaysEndingScrThroughItsCallbacksToTheNextLayer()
	{
		EndingStage();
		Frames(60);
		Assert.False(GameUIPanel.gi().enabled);
		// Sixty frames after entering the trigger the game UI is disabled and the player's
		// animator runs AnimIdx 3.
		Assert.True(PlayerController.gi().GetAnimator().GetInteger("AnimIdx") == 3);
		Frames(30);
		UILabel label = Global.gi().GetNovelPanel().Find("MessagePanel/Label").GetComponent<UILabel>();
		// The label's "\n\r" pairs are removed before comparing with the first line.
		Assert.Equal("ついに、ゴールの上に立った。", label.text.Replace("\n\r", ""));
		Assert.Equal(new Vector3(0, 50, -50), MainCamera.gi().transform.position);
		HoldDecideUntil(() => Global.gi().GetNovelPanel().Find("MessagePanel/WhiteBack").GetComponent<NGUIComponent>().IsVisible(), 600);
		Assert.Equal(PlayerDefine.KeyToIdx["idle"], PlayerController.gi().GetAnimator().GetInteger("AnimIdx"));
		// Holding Decide to the end loads Layer4Lobby and marks EndingLevel cleared.
		HoldDecideUntil(() => SceneManager.GetActiveScene().name == "Layer4Lobby", 900);
		Assert.Equal("Layer4Lobby", SceneManager.GetActiveScene().name);
		Assert.True(Global.gi().saveData.IsClearLevel("EndingLevel"));
		Assert.Empty(Errors());
	}

	[Fact]
	public void FromTheMovieMuseumTheEndingGoesBackToTheMenuUncleared()
	{
		// In movie mode the same demo ends at Menu, turns the flag off and leaves EndingLevel
		// uncleared.
		Global.gi().mIsMovieMode = true;
		EndingStage();
		HoldDecideUntil(() => SceneManager.GetActiveScene().name == "Menu", 1500);
		Assert.Equal("Menu", SceneManager.GetActiveScene().name);
		Assert.False(Global.gi().mIsMovieMode);
		Assert.False(Global.gi().saveData.IsClearLevel("EndingLevel"));
	}

	// The after-ending scene: two pictures shown 10 frames each, then the end picture
	static EndingAftPanel AftScene()
	{
		Global.gi();
		SceneManager.LoadScene("EndingAft");
		Frames(1);
		Transform ui = Add<Transform>(Root("EndingAft").transform, "UI");
		var panel = Add<EndingAftPanel>(ui, "EndingAftPanel");
		foreach (string n in new[] { "Picture0", "Picture1", "Fin" }) Add<UITexture>(panel.transform, "Pictures/" + n);
		var skip = Add<OnPressCaller>(panel.transform, "SkipPanel/SkipButton");
		skip.mpReceiver = panel;
		// mFirstVisible false keeps the skip button hidden until a touch shows it.
		skip.mFirstVisible = false;
		PauseTests.YesNo(ui);
		Add<UISprite>(ui, "GrayPanel/GrayBack").enabled = false;
		// InitCacheField runs while the root is still inactive, before the private fields are
		// filled and the root is activated.
		panel.InitCacheField();
		// Picture0 is meant to get "TheEnd" and Picture1 the first papyrus piece, each waited on
		// for 10 frames.
		Set(panel, "mEndingTextures", new[] { Resources.Load<Texture2D>("Texture/Novel/TheEnd"), Resources.Load<Texture2D>("Texture/Papyrus/Papyrus1_0") });
		Set(panel, "mWaitForPics", new[] { 10, 10 });
		ui.parent.gameObject.SetActive(true);
		Frames(1);
		return panel;
	}

	static UITexture Pic(EndingAftPanel panel, string name)
	{
		return panel.transform.Find("Pictures/" + name).GetComponent<UITexture>();
	}

	static void Touch()
	{
		// One frame with a touch at (1, 1) and one with none make a press and a release.
		HostHook.SetTouches(new Vector2(1, 1));
		Frames(1);
		HostHook.SetTouches();
		Frames(1);
	}

	static void FramesUntil(System.Func<bool> done, int max)
	{
		// Runs single frames until done holds or max frames have passed, with no input held.
		for (int i = 0; i < max && !done(); i++) Frames(1);
	}

	[Fact]
	public void AfterTheEndingThePicturesFollowEachOtherAndATouchAtTheEndGoesToTheMenu()
	{
		EndingAftPanel panel = AftScene();
		FramesUntil(() => Pic(panel, "Picture0").enabled, 400);
		Assert.Equal("TheEnd", Pic(panel, "Picture0").mainTexture.name);
		Assert.False(Pic(panel, "Picture1").enabled);
		// While the first picture shows, the audio source plays the clip the test names.
		Assert.Equal("PerituneMaterial_Whisper_1061", AudioManager.gi().GetComponent<AudioSource>().clip.name);
		FramesUntil(() => Pic(panel, "Picture1").enabled, 100);
		Assert.Equal(("TheEnd", "Papyrus1_0"), (Pic(panel, "Picture0").mainTexture.name, Pic(panel, "Picture1").mainTexture.name));
		// The touch is given only after Fin is enabled at full alpha, plus three frames; a hundred
		// frames later the menu is active.
		FramesUntil(() => Pic(panel, "Fin").enabled && Pic(panel, "Fin").alpha == 1f, 400);
		Frames(3);
		Touch();
		Frames(100);
		Assert.Equal("Menu", SceneManager.GetActiveScene().name);
		Assert.Empty(Errors());
	}

	[Fact]
	public void ATouchShowsTheSkipButtonWhoseDialogHoldsTheDemoAndSkipsOnYes()
	{
		EndingAftPanel panel = AftScene();
		var skip = panel.transform.Find("SkipPanel/SkipButton").GetComponent<OnPressCaller>();
		Assert.False(skip.IsVisible());
		Touch();
		Assert.True(skip.IsVisible());
		PauseTests.Tap(panel.transform.parent.parent.gameObject, "EndingAftPanel/SkipPanel/SkipButton");
		Assert.True(panel.transform.parent.Find("GrayPanel/GrayBack").GetComponent<UISprite>().enabled);
		Assert.Equal("スキップしますか？", panel.transform.parent.Find("YesNoDialogPanel/Message/Label").GetComponent<UILabel>().text);
		// With the dialog up, 300 frames pass and Picture0 stays hidden, so the demo is held; No
		// hides the gray back and the pictures resume.
		Frames(300);
		Assert.False(Pic(panel, "Picture0").enabled);
		PauseTests.Tap(panel.transform.parent.parent.gameObject, "YesNoDialogPanel/No");
		Assert.False(panel.transform.parent.Find("GrayPanel/GrayBack").GetComponent<UISprite>().enabled);
		FramesUntil(() => Pic(panel, "Picture0").enabled, 400);
		Assert.True(Pic(panel, "Picture0").enabled);

		Touch();
		PauseTests.Tap(panel.transform.parent.parent.gameObject, "EndingAftPanel/SkipPanel/SkipButton");
		// Yes on the skip dialog goes straight to the Menu scene.
		PauseTests.Tap(panel.transform.parent.parent.gameObject, "YesNoDialogPanel/Yes", 100);
		Assert.Equal("Menu", SceneManager.GetActiveScene().name);
		Assert.Empty(Errors());
	}
}
