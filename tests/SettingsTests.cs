using UnityEngine;
using Xunit;

public class SettingsTests : GameTest
{
	internal static SettingsPanel Layout(Transform parent)
	{
		var settings = UiPartsTests.Panel<SettingsPanel>(parent, "SettingsPanel", "CreditButton", "SetDefaultButton");
		Add<UIToggle>(settings.transform, "PlayAudio");
		foreach (string n in new[] { "Se", "Bgm", "Quality" })
		{
			var slider = Add<UISlider>(settings.transform, n + "Slider");
			Add<UILabel>(slider.transform, "Label");
			slider.thumb = Add<UISprite>(slider.transform, "Thumb").transform;
		}
		Add<UIPopupList>(settings.transform, "Language");
		Add<Transform>(settings.transform, "LanguageHeader");
		UiPartsTests.Dialog(parent, "CreditDialogPanel").gameObject.SetActive(false);
		return settings;
	}

	static SettingsPanel Settings()
	{
		var root = Root("Menu");
		var settings = Layout(root.transform);
		UiPartsTests.YesNo<MenuYesNoDialogPanel>(root.transform).gameObject.SetActive(false);
		UiPartsTests.Load(root);
		settings.SetVisible(true);
		Frames(5);
		return settings;
	}

	static T Part<T>(SettingsPanel settings, string path) where T : Component
	{
		return settings.transform.Find(path).GetComponent<T>();
	}

	[Fact]
	public void SettingsShowTheSaveWriteChangesShowCreditsAndSaveOnClose()
	{
		var s = Global.gi().saveData.mSettings;
		s.seVolume_ = 70f;
		s.SetQualityLevel(eQualityLevel.High);
		var settings = Settings();
		Assert.Equal(0.7f, Part<UISlider>(settings, "SeSlider").value);
		Assert.Equal(0.5f, Part<UISlider>(settings, "BgmSlider").value);
		Assert.Equal(0.75f, Part<UISlider>(settings, "QualitySlider").value);
		Assert.True(Part<UIToggle>(settings, "PlayAudio").value);

		Part<UISlider>(settings, "SeSlider").value = 0.2f;
		settings.OnSeValueChanged();
		Part<UISlider>(settings, "QualitySlider").value = 1f;
		settings.OnQualityValueChanged();
		Assert.Equal("20", Part<UILabel>(settings, "SeSlider/Label").text);
		Assert.Equal("画質：最高", Part<UILabel>(settings, "QualitySlider/Label").text);
		Assert.Equal(4, QualitySettings.GetQualityLevel());

		Press(UiPartsTests.Find(settings, "CreditButton"));
		var credit = GameObject.Find("CreditDialogPanel");
		Assert.StartsWith("ピタゴラスの永久機関", credit.transform.Find("MessageLabel").GetComponent<UILabel>().text);
		Press(credit.transform.Find("Close").gameObject);
		Frames(10);
		Assert.False(credit.activeSelf);

		settings.SetVisible(false);
		Assert.Empty(Errors());
		HostHook.Reset(System.IO.Path.Combine(System.AppContext.BaseDirectory, "Resources"), mSaveDir);
		Assert.Equal(20f, Global.gi().saveData.mSettings.seVolume_);
		Assert.Equal(eQualityLevel.VeryHigh, Global.gi().saveData.mSettings.GetQualityLevel());
	}

	[Fact]
	public void ResetToDefaultsAsksFirstAndRestoresTheDefaultSettings()
	{
		var s = Global.gi().saveData.mSettings;
		s.bgmVolume_ = 10f;
		s.playAudio_ = false;
		s.SetQualityLevel(eQualityLevel.VeryLow);
		var settings = Settings();
		var yesNo = GameObject.Find("Menu").transform.Find("YesNoDialogPanel");

		Press(UiPartsTests.Find(settings, "SetDefaultButton"));
		Assert.Equal("初期設定に戻しますけど、よろしいですか？", yesNo.Find("Message/Label").GetComponent<UILabel>().text);
		Press(yesNo.Find("No").gameObject);
		Frames(10);
		Assert.False(yesNo.gameObject.activeSelf);
		Assert.Equal(10f, Global.gi().saveData.mSettings.bgmVolume_);

		Press(UiPartsTests.Find(settings, "SetDefaultButton"));
		Press(yesNo.Find("Yes").gameObject);
		Frames(10);
		s = Global.gi().saveData.mSettings;
		Assert.True(s.playAudio_);
		Assert.Equal(50f, s.bgmVolume_);
		Assert.Equal(eQualityLevel.Middle, s.GetQualityLevel());
		Assert.Equal(0.5f, Part<UISlider>(settings, "BgmSlider").value);
		Assert.Equal(0.5f, Part<UISlider>(settings, "QualitySlider").value);
		Assert.True(Part<UIToggle>(settings, "PlayAudio").value);
	}

	[Fact]
	public void TurningAudioOffSavesItAndGraysTheVolumeSliders()
	{
		var settings = Settings();
		Part<UIToggle>(settings, "PlayAudio").value = false;
		settings.OnPlayAudioChanged();
		Assert.False(Global.gi().saveData.mSettings.playAudio_);
		Assert.Equal(Color.gray, Part<UILabel>(settings, "SeSlider/Label").color);
		Assert.Equal(Color.gray, Part<UISprite>(settings, "BgmSlider/Thumb").color);
		Part<UIToggle>(settings, "PlayAudio").value = true;
		settings.OnPlayAudioChanged();
		Assert.True(Global.gi().saveData.mSettings.playAudio_);
		Assert.Equal(Color.white, Part<UISprite>(settings, "BgmSlider/Thumb").color);
	}
}
