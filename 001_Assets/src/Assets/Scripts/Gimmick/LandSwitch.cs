/*
 * A floor switch that sends ToggleSwitch to its receiver each time OnLandedStay is called. That
 * call also marks the next state as landed. Update compares it with the last state, squashing the
 * model to quarter height and playing the on or off clip only on change. It then clears the mark,
 * so the mark must be renewed before every Update.
 */
using UnityEngine;

public class LandSwitch : Gimmick
{
	public const eEventMessage mEventMessage = eEventMessage.ToggleSwitch;
	public Gimmick mEventReceiver;
	bool mIsLanded;
	bool mIsNextLanded;
	[SerializeField] private Transform mModel;
	[SerializeField] private AudioSource mAS;
	public AudioClip mLandOn;
	public AudioClip mLandOff;

	public override void Init()
	{
		base.Init();
		mIsLanded = false;
		mIsNextLanded = false;
	}
	protected override void Update()
	{
		base.Update();
		if(mIsNextLanded != mIsLanded) {
			mModel.localScale = new Vector3(1f, mIsNextLanded ? 0.25f : 1f, 1f);
			mAS.clip = mIsNextLanded ? mLandOn : mLandOff;
			mAS.Play ();
			mIsLanded = mIsNextLanded;
		}
		mIsNextLanded = false;
	}
	public override void OnLandedStay(GameObject landObject) {
		mEventReceiver.OnReceiveEventMessage(eEventMessage.ToggleSwitch);
		TutorialPanel.gi().TrySuccessTutorial(TutorialItem.Switch);
		mIsNextLanded = true;
	}

	public override bool InitCacheField()
	{
		// Fills the serialized fields from the child named model and this object's AudioSource.
		mModel = transform.Find("model");
		mAS = transform.GetComponent<AudioSource>();
		return true;
	}

	public override bool IsEmbedGimmick()
	{
		return true;
	}
}
