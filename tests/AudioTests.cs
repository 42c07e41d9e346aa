/*
 * Drives the audio manager through its public calls and checks the sources it owns: the BGM source
 * on the manager's own object and the sound-effect sources on children named "SE" plus an index.
 * After stepping frames, the checks read clip names, volumes, spatial blend and position, and they
 * read the log lines for missing clips.
 */
using UnityEngine;
using Xunit;

public class AudioTests : GameTest
{
	const string cBgm = "Audio/BGM/sh_01_39340";

	static AudioSource Bgm()
	{
		return AudioManager.gi().GetComponent<AudioSource>();
	}

	static AudioSource SE(int i)
	{
		return AudioManager.gi().transform.Find("SE" + i).GetComponent<AudioSource>();
	}

	[Fact]
	public void BgmFadesInToItsVolumeAndSoundEffectsPlayAtTheSettingsRate()
	{
		AudioManager.gi().PlayBGM(cBgm, 1f, 0.4f);
		Assert.True(Bgm().isPlaying);
		Assert.Equal("sh_01_39340", Bgm().clip.name);
		// The fade starts from silence. The expected values fit a target of 0.2, half the 0.4
		// passed in, reached linearly: 0.1 after 15 frames and 0.2 after 35.
		Assert.Equal(0f, Bgm().volume);
		Frames(15);
		Assert.Equal(0.1f, Bgm().volume, 3);
		Frames(20);
		Assert.Equal(0.2f, Bgm().volume, 3);

		// With a fade of -1 the new volume is expected at once, and 0.8 becomes 0.4, the same
		// halving as above.
		AudioManager.gi().PlayBGM(cBgm, -1f, 0.8f, false);
		Assert.Equal(0.4f, Bgm().volume, 3);
		AudioManager.gi().StopBGM();
		Assert.False(Bgm().isPlaying);

		AudioManager.gi().PlayDecideSE();
		AudioManager.gi().Play3DSE("Audio/SE/Game/hit29", new Vector3(1, 2, 3), 0.2f);
		// Decide's 0.25 and hit29's 0.1 (passed as 0.2) follow the same halving. The 3D sound is
		// fully spatial and moved to the point given; the 2D one has no spatial blend.
		Assert.Equal(("decide", 0.25f, 0f), (SE(0).clip.name, SE(0).volume, SE(0).spatialBlend));
		Assert.Equal(("hit29", 0.1f, 1f), (SE(1).clip.name, SE(1).volume, SE(1).spatialBlend));
		Assert.Equal(new Vector3(1, 2, 3), SE(1).transform.position);
		// Seven cancel sounds in a row are expected to reach SE0 again and replace decide there.
		for (int i = 0; i < 7; i++) AudioManager.gi().PlayCancelSE();
		Assert.Equal("cancel", SE(0).clip.name);
		Assert.Empty(Errors());
	}

	[Fact]
	public void TheAudioSwitchAndVolumesChangeWhatPlayingSourcesGet()
	{
		// The settings are written on the saved data directly and take effect on sources already
		// playing once ApplySettingsToMixer is called.
		Settings s = Global.gi().saveData.mSettings;
		AudioManager.gi().PlayBGM(cBgm, -1f, 0.4f);
		AudioManager.gi().PlayDecideSE();
		s.bgmVolume_ = 100f;
		s.seVolume_ = 20f;
		AudioManager.gi().ApplySettingsToMixer();
		// These fit volume times the setting over 100: 0.4 × 100/100 = 0.4, and decide, 0.5 before
		// scaling, gives 0.5 × 20/100 = 0.1.
		Assert.Equal(0.4f, Bgm().volume, 3);
		Assert.Equal(0.1f, SE(0).volume, 3);

		s.playAudio_ = false;
		AudioManager.gi().ApplySettingsToMixer();
		AudioManager.gi().PlayCancelSE();
		// With the switch off, a sound started afterwards (cancel on SE1) is expected at 0 as
		// well.
		Assert.Equal(0f, Bgm().volume);
		Assert.Equal(0f, SE(0).volume);
		Assert.Equal(0f, SE(1).volume);
		s.playAudio_ = true;
		AudioManager.gi().ApplySettingsToMixer();
		Assert.Equal(0.4f, Bgm().volume, 3);
	}

	[Fact]
	public void AMissingClipIsLoggedAndTheCallerGoesOn()
	{
		AudioManager.gi().Play2DSE("Audio/SE/None", 1f);
		AudioManager.gi().PlayBGM("Audio/BGM/None");
		// Both misses are expected as warnings in call order; the BGM must not start, and a later
		// sound effect still plays with no error logged.
		Assert.Equal(new[] { "Warning: AudioClip not found: Audio/SE/None", "Warning: AudioClip not found: Audio/BGM/None" }, HostHook.LogLines.FindAll(l => l.StartsWith("Warning")));
		Assert.False(Bgm().isPlaying);
		AudioManager.gi().PlayDecideSE();
		Assert.Equal("decide", SE(0).clip.name);
		Assert.Empty(Errors());
	}
}
