/*
 * Plays an ending slideshow: after a wait it starts music, fades through the ending textures one
 * by one, fades in a final picture, and then lets a touch return to the Menu scene. Every timed
 * step advances one frame at a time through WaitOrYield, which stalls while mIsYield is set, so
 * the skip dialog freezes the show. A touch during the show reveals a skip button for 120 frames.
 * Releasing that button opens a yes/no dialog, and a yes answer ends the show early.
 */
using UnityEngine;
using System.Collections;

public class EndingAftPanel : IOnGUIReceiver {
	
	#region FIELD
	
	/// <summary>
	/// Frame counts: 140 frames before the music starts, 20 per picture fade, and 90 for the final
	/// fade, which End_IE also passes to the scene load.
	/// </summary>
	private const int cFirstWait = 140;
	private const int cEasePic = 20;
	private const int cEaseFin = 90;
	private bool mIsYield;
	private int mSkipButtonViewWait;
	private bool mIsEndDemo;
	
	[SerializeField]
	private Texture2D[] mEndingTextures;
	[SerializeField]
	private Texture2D mEdFin;
	[SerializeField]
	private UITexture mPic0;
	[SerializeField]
	private UITexture mPic1;
	[SerializeField]
	private UITexture mPicFin;
	/// <summary>
	/// Extra frames to hold each picture after its fade; it is indexed like mEndingTextures, so it
	/// needs at least as many entries.
	/// </summary>
	[SerializeField]
	private int[] mWaitForPics;
	[SerializeField]
	private YesNoDialogPanel mYesNoDialogPanel;
	[SerializeField]
	private OnPressCaller mSkipButton;
	[SerializeField]
	private UISprite mGrayBack;
	
	#endregion
	
	public override bool InitCacheField ()
	{
		mPic0 = transform.Find ("Pictures/Picture0").GetComponent<UITexture>();
		mPic1 = transform.Find ("Pictures/Picture1").GetComponent<UITexture>();
		mPicFin = transform.Find ("Pictures/Fin").GetComponent<UITexture>();
		mYesNoDialogPanel = transform.parent.Find ("YesNoDialogPanel").GetComponent<YesNoDialogPanel>();
		mSkipButton = transform.Find ("SkipPanel/SkipButton").GetComponent<OnPressCaller> ();
		mGrayBack = transform.parent.Find ("GrayPanel/GrayBack").GetComponent<UISprite> ();
		return true;
	}
	
	// Use this for initialization
	void Start () {
		mIsYield = false;
		mIsEndDemo = false;
		AudioManager.gi ().StopBGM ();
		Global.gi ().HideBanner ();
		StartCoroutine (AllDemo_IE ());
	}
	
	// Update is called once per frame
	void Update () {
		if (MyInput.gi().IsTouchDown()) {
			if (mIsEndDemo == true) {
				End();
			} else {
				if (mSkipButton.IsVisible() == false) {
					mSkipButton.SetVisible(true);
				}
				// Each touch restarts the 120-frame countdown that hides the skip button again.
				mSkipButtonViewWait = 120;
			}
		}

		if (0 < mSkipButtonViewWait) {
			--mSkipButtonViewWait;
			if (mSkipButtonViewWait <= 0) {
				mSkipButtonViewWait = 0;
				if (mSkipButton.IsVisible() == true) {
					mSkipButton.SetVisible(false);
				}
			}
		}
	}

	public override void OnPress (GameObject button, bool isPress)
	{
		if (isPress == false && button.name == "SkipButton") {
			StartCoroutine(SKipDialogIE());
			mSkipButton.SetVisible(false);
		}
	}

	private IEnumerator SKipDialogIE() {
		mGrayBack.enabled = true;
		mIsYield = true;
		// Waits here until the dialog returns; meanwhile mIsYield freezes every frame wait in the
		// slideshow.
		yield return mYesNoDialogPanel.StartDialog ("スキップしますか？");
		bool isYes = mYesNoDialogPanel.IsYes ();
		if (isYes) {
			End();
		} else {
			mIsYield = false;
			mGrayBack.enabled = false;
		}
		mYesNoDialogPanel.SetVisible (false);
	}
	
	private Coroutine WaitOrYield() {
		return StartCoroutine (WaitOrYield_IE ());
	}
	
	/// <summary>
	/// Waits num frames, each of which stretches while mIsYield is set, so 140 means at least 140
	/// frames.
	/// </summary>
	private IEnumerator WaitOrYield_IE(int num) {
		for (int i = 0; i < num; ++i) {
			yield return StartCoroutine(WaitOrYield_IE ());
		}
	}
	
	/// <summary>
	/// Waits a single end of frame when not paused; when paused, it keeps waiting frame by frame
	/// until mIsYield clears.
	/// </summary>
	private IEnumerator WaitOrYield_IE() {
		if (mIsYield) {
			while (mIsYield) {
				yield return new WaitForEndOfFrame ();
			}
		} else {
			yield return new WaitForEndOfFrame ();
		}
	}
	
	private IEnumerator AllDemo_IE() {
		mPic0.enabled = false;
		mPic1.enabled = false;
		mPicFin.enabled = false;
		yield return StartCoroutine (WaitOrYield_IE(cFirstWait));
		AudioManager.gi ().PlayBGM ("Audio/BGM/PerituneMaterial_Whisper_1061", -1f, 0.4f, false);
		for (int i = 0; i < mEndingTextures.Length; ++i) {
			yield return StartCoroutine (ViewPic_IE (i));
		}

		mPicFin.enabled = true;
		for (int i = 0; i < cEaseFin; ++i) {
			// (i+1)/cEaseFin reaches exactly 1 on the last step: i=89 gives 90/90.
			mPicFin.alpha = Mathf.Lerp(0f, 1f, (i + 1) / (float)cEaseFin);
			yield return WaitOrYield();
		}
		mSkipButton.SetVisible(false);
		// From here on, a touch in Update calls End instead of showing the skip button.
		mIsEndDemo = true;
	}
	
	/// <summary>
	/// The first picture fades in alone; later ones fade Picture0, holding the previous texture,
	/// from 1 to 0 while Picture1 shows the current one.
	/// </summary>
	private IEnumerator ViewPic_IE(int idx) {
		if (idx == 0) {
			mPic0.enabled = true;
			mPic1.enabled = false;
			mPic0.mainTexture = mEndingTextures[idx];
			mPic0.alpha = 0f;
			for(int i = 0; i < cEasePic; ++i) {
				mPic0.alpha = Mathf.Lerp (0f, 1f, (i+1)/(float)cEasePic);
				yield return WaitOrYield();
			}
		} else {
			mPic0.enabled = true;
			mPic1.enabled = true;
			mPic0.mainTexture = mEndingTextures [idx - 1];
			mPic1.mainTexture = mEndingTextures [idx];
			mPic0.alpha = 1f;
			for (int i = 0; i < cEasePic; ++i) {
				mPic0.alpha = Mathf.Lerp (1f, 0f, (i+1)/(float)cEasePic);
				yield return WaitOrYield ();
			}
		}
		for (int i = 0; i < mWaitForPics[idx]; ++i) {
			yield return WaitOrYield();
		}
	}

	private void End() {
		// Skipped while a level load is already running, so repeated touches or a yes answer don't
		// start a second load.
		if (Global.gi ().IsLoadingLevel () == false) {
			StartCoroutine(End_IE());
		}
	}
	
	private IEnumerator End_IE() {
		// Movie mode is cleared and the load gets -1 as its last argument instead of 45.
		if(Global.gi().mIsMovieMode) {
			Global.gi().mIsMovieMode = false;
			Global.gi().MyLoadLevel ("Menu", cEaseFin, -1);
		} else {
			Global.gi ().MyLoadLevel ("Menu", cEaseFin, 45);
		}
		yield break;
	}
}
