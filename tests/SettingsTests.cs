/*
 * Tests the settings sub-panel of the menu. Layout builds its children under the names the panel
 * looks up and binds their handlers by method name; StageMenuTests.Menu reuses it for the whole
 * Menu scene. Settings opens the panel through the menu's button. CloseAndReload closes it with
 * the tower button, then boots again, so its result is the settings read back from the save file.
 * The tests check that labels and music volume follow the save, the sliders and the defaults.
 */
using UnityEngine;
using Xunit;

public class SettingsTests : GameTest
{
	internal static SettingsPanel Layout(Transform parent)
	{
		var settings = UiPartsTests.Panel<SettingsPanel>(parent, "SettingsPanel", "CreditButton", "SetDefaultButton");
		// Handlers are found by name at runtime, so each slider calls On<Name>ValueChanged and the
		// toggle calls OnPlayAudioChanged.
		Add<UIToggle>(settings.transform, "PlayAudio").onChange.Add(new EventDelegate(settings, "OnPlayAudioChanged"));
		foreach (string n in new[] { "Se", "Bgm", "Quality" })
		{
			var slider = Add<UISlider>(settings.transform, n + "Slider");
			slider.onChange.Add(new EventDelegate(settings, "On" + n + "ValueChanged"));
			Add<UILabel>(slider.transform, "Label");
			// The thumb is assigned so that the panel can gray it together with the slider label.
			slider.thumb = Add<UISprite>(slider.transform, "Thumb").transform;
		}
		Add<UIPopupList>(settings.transform, "Language").onChange.Add(new EventDelegate(settings, "OnLanguageValueChanged"));
		Add<Transform>(settings.transform, "LanguageHeader");
		// The credit dialog starts inactive until the credit button shows it.
		UiPartsTests.Dialog(parent, "CreditDialogPanel").gameObject.SetActive(false);
		return settings;
	}

	// Settings opened from the menu, whose music plays
	static SettingsPanel Settings()
	{
		// Twenty frames let the sub-panel finish appearing after the press.
		Press(UiPartsTests.Find(StageMenuTests.Menu(), "SettingsButton"));
		Frames(20);
		return GameObject.Find("SettingsPanel").GetComponent<SettingsPanel>();
	}

	static T Part<T>(SettingsPanel settings, string path) where T : Component
	{
		return settings.transform.Find(path).GetComponent<T>();
	}

	static string Text(SettingsPanel settings, string slider)
	{
		return Part<UILabel>(settings, slider + "Slider/Label").text;
	}

	// The menu's tower button closes Settings, then the save is read back
	Settings CloseAndReload()
	{
		// The tower button closes Settings, and the tests expect that close to save. Errors are
		// checked before Reset discards the current run.
		Press(GameObject.Find("StageMenuPanel").transform.Find("TowerButton").gameObject);
		Frames(20);
		Assert.Empty(Errors());
		HostHook.Reset(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources"), mSaveDir);
		return Global.gi().saveData.mSettings;
	}

	[Fact]
	public void SettingsShowTheSaveApplyADragShowCreditsAndSaveOnClose()
	{
		var s = Global.gi().saveData.mSettings;
		s.seVolume_ = 35f;
		s.bgmVolume_ = 80f;
		s.SetQualityLevel(eQualityLevel.Low);
		var settings = Settings();
		var bgm = AudioManager.gi().GetComponent<AudioSource>();
		// The volume labels show the stored 0 to 100 values as whole numbers.
		Assert.Equal("35", Text(settings, "Se"));
		Assert.Equal("80", Text(settings, "Bgm"));
		Assert.Equal("画質：低", Text(settings, "Quality"));
		// Music volume is 0.4 times the BGM percentage: 80 gives 0.32.
		Assert.Equal(0.4f * 0.8f, bgm.volume, 4);

		// A slider value of 0.07 reads as 7 and gives 0.4 × 0.07 = 0.028.
		Part<UISlider>(settings, "BgmSlider").value = 0.07f;
		Assert.Equal("7", Text(settings, "Bgm"));
		Assert.Equal(0.4f * 0.07f, bgm.volume, 4);

		Press(UiPartsTests.Find(settings, "CreditButton"));
		var credit = GameObject.Find("CreditDialogPanel");
		Assert.StartsWith("ピタゴラスの永久機関", credit.transform.Find("MessageLabel").GetComponent<UILabel>().text);
		Press(credit.transform.Find("Close").gameObject);
		Frames(10);
		Assert.False(credit.activeSelf);
		// The dragged value, 7, must survive the close and the reboot.
		Assert.Equal(7f, CloseAndReload().bgmVolume_);
	}

	[Fact]
	public void ResetToDefaultsAsksFirstThenShowsAppliesAndSavesTheDefaults()
	{
		var s = Global.gi().saveData.mSettings;
		s.seVolume_ = 20f;
		s.bgmVolume_ = 10f;
		s.playAudio_ = false;
		s.SetQualityLevel(eQualityLevel.VeryLow);
		var settings = Settings();
		var yesNo = GameObject.Find("Menu").transform.Find("YesNoDialogPanel");
		var bgm = AudioManager.gi().GetComponent<AudioSource>();
		// With audio off, the BGM label starts gray and music is silent.
		Assert.Equal(Color.gray, Part<UILabel>(settings, "BgmSlider/Label").color);

		Press(UiPartsTests.Find(settings, "SetDefaultButton"));
		Assert.Equal("初期設定に戻しますけど、よろしいですか？", yesNo.Find("Message/Label").GetComponent<UILabel>().text);
		// Answering No changes nothing: the label still reads 10 and music stays at 0.
		Press(yesNo.Find("No").gameObject);
		Frames(10);
		Assert.False(yesNo.gameObject.activeSelf);
		Assert.Equal("10", Text(settings, "Bgm"));
		Assert.Equal(0f, bgm.volume);

		Press(UiPartsTests.Find(settings, "SetDefaultButton"));
		Press(yesNo.Find("Yes").gameObject);
		Frames(10);
		// Yes restores 50 and 50, Middle quality and audio on, turns the labels white and sets
		// music to 0.4 × 0.5 = 0.2.
		Assert.Equal("50", Text(settings, "Se"));
		Assert.Equal("50", Text(settings, "Bgm"));
		Assert.Equal("画質：中", Text(settings, "Quality"));
		Assert.Equal(Color.white, Part<UILabel>(settings, "BgmSlider/Label").color);
		Assert.Equal((int)eQualityLevel.Middle, QualitySettings.GetQualityLevel());
		Assert.Equal(0.4f * 0.5f, bgm.volume, 4);
		// The defaults must also come back from the save after the close.
		s = CloseAndReload();
		Assert.True(s.playAudio_);
		Assert.Equal(50f, s.bgmVolume_);
		Assert.Equal(eQualityLevel.Middle, s.GetQualityLevel());
	}

	[Fact]
	public void TurningAudioOffSavesItAndGraysTheVolumeSliders()
	{
		var settings = Settings();
		// The toggle writes playAudio_ at once and grays both the labels and the thumbs of the
		// volume sliders; turning it on again restores white.
		Part<UIToggle>(settings, "PlayAudio").value = false;
		Assert.False(Global.gi().saveData.mSettings.playAudio_);
		Assert.Equal(Color.gray, Part<UILabel>(settings, "SeSlider/Label").color);
		Assert.Equal(Color.gray, Part<UISprite>(settings, "BgmSlider/Thumb").color);
		Part<UIToggle>(settings, "PlayAudio").value = true;
		Assert.True(Global.gi().saveData.mSettings.playAudio_);
		Assert.Equal(Color.white, Part<UISprite>(settings, "BgmSlider/Thumb").color);
	}
}
