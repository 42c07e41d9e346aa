/*
 * Builds the Title scene in code and checks its audio toggle and tap area. A tap must start
 * exactly one scene load, to Opening or, once stage 0 is skipped, to Menu. Turning the toggle off
 * writes the setting and silences the music.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class TitleTests : GameTest
{
	// The Title scene: the panel with its audio toggle and tap area, the player model
	static GameObject Title()
	{
		var root = Root("Title");
		var panel = Add<TitlePanel>(root.transform, "TitlePanel");
		var toggle = Add<UIToggle>(panel.transform, "PlayAudio");
		var change = new EventDelegate(panel, "OnPlayAudioChanged");
		// The toggle's current value is passed as the handler's argument.
		change.parameters[0] = new EventDelegate.Parameter(toggle, "value");
		toggle.onChange.Add(change);
		panel.mpPlayer = Add<Animator>(root.transform, "Player/HumanModel").transform.parent;
		Add<OnPressCaller>(panel.transform, "TapArea").mpReceiver = panel;
		UiPartsTests.Load(root);
		return panel.transform.Find("TapArea").gameObject;
	}

	[Fact]
	public void TitleShowsTheSavedAudioSettingAndATapGoesOnceToTheOpening()
	{
		var tap = Title();
		Assert.True(GameObject.Find("PlayAudio").GetComponent<UIToggle>().value);
		Press(tap);
		// The second tap lands while the first load is running, and no log line may mention
		// another loading.
		Press(tap);
		Frames(100);
		Assert.Equal("Opening", SceneManager.GetActiveScene().name);
		Assert.DoesNotContain(HostHook.LogLines, l => l.Contains("other loading"));
		Assert.Empty(Errors());
	}

	[Fact]
	public void ATapGoesToTheMenuOnceTheFirstStageIsSkipped()
	{
		// With stage 0 skipped, a tap leads to Menu instead of Opening.
		Global.gi().saveData.AddSkipUsed(StageList.GetStageID(0));
		Press(Title());
		Frames(100);
		Assert.Equal("Menu", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void TheAudioToggleWritesTheSettingAndMutesTheMusic()
	{
		Title();
		var bgm = AudioManager.gi().GetComponent<AudioSource>();
		Assert.True(bgm.volume > 0f);
		// Turning the toggle off writes playAudio_ and sets music volume to 0 in the same call.
		GameObject.Find("PlayAudio").GetComponent<UIToggle>().value = false;
		Assert.False(Global.gi().saveData.mSettings.playAudio_);
		Assert.Equal(0f, bgm.volume);
	}
}
