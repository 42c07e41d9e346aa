/*
 * Keeps one looping BGM source and a ring of SE sources on a scene-surviving object that is
 * created on first use. Callers pass a base volume; it is stored, and the source gets the base
 * multiplied by the settings rate, so ApplySettingsToMixer can recompute every source later. BGM
 * fades advance one step per Update toward the target set by FadeBGMVolume. SettingRate reads
 * Global.gi().saveData on every volume write, so save data must be loaded first.
 */
using UnityEngine;

// BGM と SE の再生。音量はセーブの Settings (playAudio_, bgmVolume_, seVolume_) に従う
public class AudioManager : MonoBehaviour
{
	private const int cSENum = 8;	// 同時に鳴らせる SE の数

	static AudioManager	instance;
	static GameObject	container;

	private AudioSource	mBGM;
	private string		mBGMPath;
	private float		mBGMVolume;		// 設定をかける前の音量
	private float		mFadeFrom;
	private float		mFadeTo;
	private int			mFadeFrames;
	private int			mFadeCount;

	private AudioSource[]	mSEs;
	private float[]			mSEVolumes;
	private int				mSEIdx;

	public static AudioManager gi()
	{
		// Unity's bool conversion also treats a destroyed instance as missing, so a new one is
		// built.
		if (!instance) {
			container = new GameObject();
			container.name = "AudioManager";
			// Awake runs inside AddComponent, so the BGM and SE sources exist before gi returns.
			instance = container.AddComponent<AudioManager>();
			DontDestroyOnLoad(container);
		}
		return instance;
	}

	void Awake()
	{
		mBGM = gameObject.AddComponent<AudioSource>();
		mBGM.loop = true;
		mSEs = new AudioSource[cSENum];
		mSEVolumes = new float[cSENum];
		for (int i = 0; i < cSENum; i++) {
			var go = new GameObject("SE" + i);
			go.transform.parent = transform;
			mSEs[i] = go.AddComponent<AudioSource>();
		}
	}

	// フェードは1フレームずつ進める
	void Update()
	{
		// Example: FadeBGMVolume(30, 1f) from 0 gives a base volume of 0.5 after 15 updates and 1
		// after 30. When mFadeFrames is 0, nothing steps.
		if (mFadeCount < mFadeFrames) {
			mFadeCount++;
			SetBGMVolume(Mathf.Lerp(mFadeFrom, mFadeTo, (float)mFadeCount / mFadeFrames));
		}
	}

	//---
	// BGM
	// isRestart が false なら、同じ曲が鳴っている時はそのまま続ける
	public void PlayBGM(string path, float fadeTime = -1f, float volume = 1f, bool isRestart = true)
	{
		// fadeTime 0.5 at a rate of 60 gives 30 frames; the default of -1 gives a negative count,
		// which FadeBGMVolume clamps to 0, an instant change.
		int frames = Mathf.RoundToInt(fadeTime * Global.FRAMERATE_DEFAULT);
		// The track keeps playing only when restart is off, the path matches and the track is
		// still playing; then only the volume is re-faded.
		if (!isRestart && path == mBGMPath && mBGM.isPlaying) {
			FadeBGMVolume(frames, volume);
			return;
		}
		FadeInBGM(path, 0, frames, volume);
	}

	// start (再生開始位置) は使わない
	public void FadeInBGM(string path, int start, int frames, float volume)
	{
		// Stopping first also cancels any running fade; if the clip fails to load, the BGM stays
		// silent.
		StopBGM();
		var clip = LoadClip(path);
		if (clip == null) {
			return;
		}
		mBGMPath = path;
		mBGM.clip = clip;
		// Starting at 0 makes FadeBGMVolume take 0 as the fade's start, so the new track fades in
		// from silence.
		SetBGMVolume(0f);
		mBGM.Play();
		FadeBGMVolume(frames, volume);
	}

	public void FadeBGMVolume(int frames, float volume)
	{
		mFadeFrom = mBGMVolume;
		mFadeTo = volume;
		mFadeFrames = Mathf.Max(frames, 0);
		mFadeCount = 0;
		if (mFadeFrames == 0) {
			SetBGMVolume(volume);
		}
	}

	public void StopBGM()
	{
		mBGM.Stop();
		mBGM.clip = null;
		mBGMPath = null;
		mFadeFrames = 0;
	}

	private void SetBGMVolume(float volume)
	{
		mBGMVolume = volume;
		mBGM.volume = volume * SettingRate(true);
	}

	//---
	// SE
	public void Play2DSE(string path, float volume, float delay = 0f)
	{
		var src = NextSE(path, volume);
		if (src != null) {
			// SE sources are shared between 2D and 3D sounds, so the blend must be reset on every
			// play.
			src.spatialBlend = 0f;
			src.PlayDelayed(delay);
		}
	}

	public void Play3DSE(string path, Vector3 position, float volume)
	{
		var src = NextSE(path, volume);
		if (src != null) {
			src.transform.position = position;
			src.spatialBlend = 1f;
			src.Play();
		}
	}

	public void PlayDecideSE()	{ Play2DSE("Audio/SE/System/decide", 0.5f); }
	public void PlayCancelSE()	{ Play2DSE("Audio/SE/System/cancel", 0.5f); }
	public void PlayDisableSE()	{ Play2DSE("Audio/SE/System/disable", 0.5f); }
	public void PlaySuccessSE()	{ Play2DSE("Audio/SE/System/success", 0.5f); }

	// 一番古い SE の音源を使いまわす
	private AudioSource NextSE(string path, float volume)
	{
		var clip = LoadClip(path);
		if (clip == null) {
			return null;
		}
		int i = mSEIdx;
		// The index wraps after cSENum calls, so the ninth sound stops and reuses the first source
		// even if it is still playing.
		mSEIdx = (mSEIdx + 1) % cSENum;
		mSEVolumes[i] = volume;
		mSEs[i].Stop();
		mSEs[i].clip = clip;
		mSEs[i].volume = volume * SettingRate(false);
		return mSEs[i];
	}

	//---
	// 設定の音量を鳴っている音に反映 (次に鳴る音には再生時にかける)
	public void ApplySettingsToMixer()
	{
		SetBGMVolume(mBGMVolume);
		float rate = SettingRate(false);
		for (int i = 0; i < cSENum; i++) {
			mSEs[i].volume = mSEVolumes[i] * rate;
		}
	}

	private float SettingRate(bool isBGM)
	{
		var s = Global.gi().saveData.mSettings;
		if (!s.playAudio_) {
			return 0f;
		}
		// Example: with sound enabled, a bgmVolume_ of half cVolumeMax gives a rate of 0.5.
		return (isBGM ? s.bgmVolume_ : s.seVolume_) / Settings.cVolumeMax;
	}

	private AudioClip LoadClip(string path)
	{
		var clip = Resources.Load<AudioClip>(path);
		if (clip == null) {
			Debug.LogWarning("AudioClip not found: " + path);
		}
		return clip;
	}
}
