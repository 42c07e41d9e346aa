/*
 * Runs the title screen: Start seats the player model and plays background music, and releasing a
 * button starts a one-time coroutine that stands the model up, waits 1.5 seconds, then loads the
 * next scene based on saved progress. The audio toggle starts from the saved setting and writes
 * changes back.
 */
using UnityEngine;
using System.Collections;

public class TitlePanel : IOnGUIReceiver {
    public Transform mpPlayer;
    Animator mPlayerAnim;
    private bool mIsYield;

    [SerializeField] private UIToggle mPlayAudio;

    public override bool InitCacheField() {
        mPlayAudio = transform.Find("PlayAudio").GetComponent<UIToggle>();
        return true;
    }

    void Awake() {
        // Sets the toggle's initial state from the saved audio setting.
        mPlayAudio.startsActive = Global.gi().saveData.mSettings.playAudio_;
    }

	// Use this for initialization
	void Start () {
        mIsYield = false;
        mPlayerAnim = mpPlayer.Find("HumanModel").GetComponent<Animator>();
        mPlayerAnim.SetInteger("AnimIdx", (int)PlayerDefine.Idx.TitleSit);

        AudioManager.gi().PlayBGM("Audio/BGM/PerituneMaterial_Atmosphere_Dark_41611");
	}
	
	// Update is called once per frame
	void Update () {
	}

    public bool IsYield() {
        return mIsYield;
    }

    public override void OnPress(GameObject button, bool isPress) {
        // Acts on release only, and the mIsYield flag blocks any later release from starting a
        // second load.
        if (!IsYield() && !isPress) {
            StartCoroutine(LoadNextSceneIE());
        }
    }

    IEnumerator LoadNextSceneIE() {
        // Set before the wait so that presses during the 1.5 seconds are ignored.
        mIsYield = true;
        AudioManager.gi().PlayDecideSE();
        mPlayerAnim.SetInteger("AnimIdx", (int)PlayerDefine.Idx.TitleStand);
        mPlayerAnim.SetTrigger(10);
        yield return Global.gi().WaitForSeconds(1.5f);
        // use Opening if story is not cleared
        if (Global.gi().saveData.IsClearOrSkipped(0)) {
            Global.gi().MyLoadLevel("Menu");
        }
        else {
            Global.gi().MyLoadLevel("Opening", 45);
        }
        yield break;
    }

    public void OnPlayAudioChanged(bool isOn) {
        // Skips the mixer update and sound when the value has not changed.
        if (isOn != Global.gi().saveData.mSettings.playAudio_) {
            Global.gi().saveData.mSettings.playAudio_ = isOn;
            AudioManager.gi().ApplySettingsToMixer();
            if (isOn) {
                // Played after the mixer is reapplied, so the sound can be heard.
                AudioManager.gi().PlayDecideSE();
            }
        }
    }
}
