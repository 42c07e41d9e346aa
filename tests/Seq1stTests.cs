/*
 * Drives the first-run setup panel through its steps: privilege code, quality, audio, then the
 * Opening scene. Seq1st loads the scene and builds the panel's children under fixed names. It
 * binds their change handlers by method name, and InitCacheField runs only once every child
 * exists. Other tests check that the popups write settings only while open, and that a privilege
 * code is checked for length before any answer.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class Seq1stTests : GameTest
{
	// The Seq1st scene's panel, as laid out in the editor, after its first frames
	static Seq1stPanel Seq1st()
	{
		Global.gi();
		SceneManager.LoadScene("Seq1st");
		Frames(1);
		var root = Root("Seq1stPanel");
		var t = root.transform;
		var panel = root.AddComponent<Seq1stPanel>();
		// NGUIComponent gives each named child the show or hide switch that Visible reads.
		foreach (var n in new[] { "Language", "LanguageHeader", "PlayAudio", "PlayAudioHeader", "Quality", "QualityHeader", "CanChange", "PrivilegeHeader", "PrivilegeInput" })
			Add<NGUIComponent>(t, n);
		// The input's change handler, bound by name, re-checks the code length as the text
		// changes.
		Add<UIInput>(t, "PrivilegeInput").onChange.Add(new EventDelegate(panel, "OnValueChangedPrivilege"));
		foreach (var n in new[] { "Language", "Quality", "PlayAudio" })
		{
			var popup = Add<UIPopupList>(t, n);
			Add<UILabel>(t, n + "/Label");
			// Each popup calls On<Name>Changed with the popup's own GameObject as its single
			// argument.
			var change = new EventDelegate(panel, "On" + n + "Changed");
			change.parameters[0] = new EventDelegate.Parameter(popup.gameObject, null);
			popup.onChange.Add(change);
		}
		var decide = Add<OnPressCaller>(t, "DecideButton");
		Add<UILabel>(t, "DecideButton/Label");
		var apply = Add<OnPressCaller>(t, "PrivilegeApply");
		Add<UISprite>(t, "PrivilegeApply/Back");
		Add<UILabel>(t, "PrivilegeApply/Label");
		// Only the decide and apply buttons are registered as press targets of the panel manager.
		root.AddComponent<NGUIPanelManager>().mPointControlls = new[] { decide, apply };
		// InitCacheField must come after all the children above exist. The panel is then
		// activated, and ten frames let it show its first step.
		panel.InitCacheField();
		root.SetActive(true);
		Frames(10);
		return panel;
	}

	static GameObject Button(Seq1stPanel panel, string name)
	{
		return panel.transform.Find(name).gameObject;
	}

	static bool Visible(Seq1stPanel panel, string name)
	{
		return panel.transform.Find(name).GetComponent<NGUIComponent>().IsVisible();
	}

	static string Text(Component c, string path)
	{
		return c.transform.Find(path).GetComponent<UILabel>().text;
	}

	[Fact]
	public void SetupGoesPrivilegeQualityAudioThenToTheOpening()
	{
		var panel = Seq1st();
		// The first step shows the privilege input, and the decide button carries its first-step
		// label.
		Assert.Equal("スキップ", Text(panel, "DecideButton/Label"));
		Assert.True(Visible(panel, "PrivilegeInput"));
		Press(Button(panel, "DecideButton"));
		Frames(10);
		Assert.Equal("OK", Text(panel, "DecideButton/Label"));
		Assert.False(Visible(panel, "PrivilegeInput"));
		Assert.True(Visible(panel, "Quality"));
		Press(Button(panel, "DecideButton"));
		Frames(10);
		Assert.False(Visible(panel, "Quality"));
		Assert.True(Visible(panel, "PlayAudio"));
		Press(Button(panel, "DecideButton"));
		Frames(10);
		// The third press marks setup as done in the save, and the Opening scene follows after the
		// fade.
		Assert.True(Global.gi().saveData.mIsSeq1stDone);
		Frames(60);
		Assert.Equal("Opening", SceneManager.GetActiveScene().name);
		Assert.Empty(Errors());
	}

	[Fact]
	public void PopupsWriteQualityAndAudioOnlyWhileOpen()
	{
		var panel = Seq1st();
		var settings = Global.gi().saveData.mSettings;
		var quality = Button(panel, "Quality").GetComponent<UIPopupList>();
		quality.items.AddRange(new[] { "L0", "L1", "L2", "L3", "L4" });
		// A value set while the popup is closed is ignored: quality stays Middle and the label
		// keeps its placeholder.
		quality.value = "L0";
		Assert.Equal(eQualityLevel.Middle, settings.GetQualityLevel());
		Assert.Equal(" ---- ", Text(quality, "Label"));
		quality.isOpen = true;
		// Once the popup is open, item L1 maps to Low and also sets Unity's QualitySettings level
		// to 1.
		quality.value = "L1";
		Assert.Equal(eQualityLevel.Low, settings.GetQualityLevel());
		Assert.Equal(1, QualitySettings.GetQualityLevel());

		var audio = Button(panel, "PlayAudio").GetComponent<UIPopupList>();
		audio.items.AddRange(new[] { "On", "Off" });
		audio.isOpen = true;
		audio.value = "Off";
		// The Off choice on the open audio popup clears playAudio_.
		Assert.False(settings.playAudio_);
	}

	[Fact]
	public void APrivilegeCodeOfWrongLengthIsRefusedBeforeTheBackend()
	{
		var panel = Seq1st();
		var input = panel.transform.Find("PrivilegeInput").GetComponent<UIInput>();
		var dialog = Global.gi().GetDialogPanel();
		// Eight characters color the apply label white; seven turn it gray.
		input.value = "ABCD1234";
		Assert.Equal(Color.white, panel.transform.Find("PrivilegeApply/Label").GetComponent<UILabel>().color);
		input.value = "ABCD123";
		Assert.Equal(Color.gray, panel.transform.Find("PrivilegeApply/Label").GetComponent<UILabel>().color);
		// A press with a seven-character code opens no dialog, writes no message and leaves the
		// panel on its first step.
		Press(Button(panel, "PrivilegeApply"));
		Frames(5);
		Assert.False(dialog.nguiPanelManager.IsVisible());
		Assert.Equal("", Text(dialog, "MessageLabel"));
		Assert.Equal("スキップ", Text(panel, "DecideButton/Label"));
	}

	[Fact]
	public void APrivilegeCodeOfRightLengthIsAnsweredAsUnknown()
	{
		var panel = Seq1st();
		var input = panel.transform.Find("PrivilegeInput").GetComponent<UIInput>();
		var dialog = Global.gi().GetDialogPanel();
		// An eight-character code reaches the check and is answered in the global dialog with an
		// invalid-ID message, and no store item is granted.
		input.value = "ABCD1234";
		Press(Button(panel, "PrivilegeApply"));
		Frames(5);
		Assert.True(dialog.nguiPanelManager.IsVisible());
		Assert.Equal("無効なIDです。", Text(dialog, "MessageLabel"));
		Assert.False(Global.gi().saveData.HasItem(eStoreItem.ExtraStage));
		Assert.False(Global.gi().saveData.HasItem(eStoreItem.NoAd));
		// Closing the dialog hides it and returns to the unchanged first step.
		Press(dialog.transform.Find("Close").gameObject);
		Frames(5);
		Assert.False(dialog.nguiPanelManager.IsVisible());
		Assert.Equal("スキップ", Text(panel, "DecideButton/Label"));
		Assert.Empty(Errors());
	}
}
