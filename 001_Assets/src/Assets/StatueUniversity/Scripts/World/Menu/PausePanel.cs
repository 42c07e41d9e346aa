/*
 * Runs the in-level pause menu: StartDialog shows the panel, and its coroutine waits until
 * mIsYeild is cleared before hiding it. Buttons lead to retry or exit confirmations, a hint, a
 * level skip, a how-to panel or sharing progress. A hint or skip can require a rewarded ad unless
 * the save holds NoAd or the feature is already open for the stage. Ad results arrive through
 * callbacks that update save data and clear mIsYeild to close the menu. Failed, skipped or unready
 * ads show a message and return to the menu.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Advertisements;

public class PausePanel : MenuPanel
{
	/// <summary>
	/// The same placement serves both the hint and skip ads and is checked with IsReady before
	/// asking and again before showing.
	/// </summary>
	const string 		cAdsPlacementId = "rewardedVideo";

	/// <summary>
	/// Cleared by Continue or by a granted hint or skip, which ends StartDialogCR.
	/// </summary>
	private bool		mIsYeild;

	[SerializeField]	private	UISprite			mHintIcon;
	[SerializeField]	private	UISprite			mSkipIcon;
	[SerializeField]	private HowToPanel			mHowToPanel;

	protected override void Awake()
	{
		base.Awake();
		// Icons are set here and again after a grant; each icon is hidden once its feature is open
		// for the current stage.
		ApplyIcon();
	}

	public override bool InitCacheField()
	{
		mHintIcon = transform.Find("HintButton/Icon").GetComponent<UISprite>();
		mSkipIcon = transform.Find("SkipButton/Icon").GetComponent<UISprite>();
		mHowToPanel = transform.parent.Find("HowToPanel").GetComponent<HowToPanel>();
		return true;
	}

	public bool IsYield()
	{
		return mIsYeild;
	}

	public Coroutine StartDialog()
	{
		return StartCoroutine(StartDialogCR());
	}

	private void ApplyIcon()
	{
		mHintIcon.enabled = !StageManager.gi().IsHintOpenOnCurrent();
		mSkipIcon.enabled = !StageManager.gi().IsSkipOpenOnCurrent();
	}

	private IEnumerator StartDialogCR()
	{
		SetVisible(true);
		mIsYeild = true;
		while(mIsYeild)
		{
			yield return new WaitForEndOfFrame();
		}
		SetVisible(false);
	}

	void Update()
	{}

	IEnumerator DialogAndExitLevelIE()
	{
		SetVisible(false);
        var yesNo = transform.parent.Find("YesNoDialogPanel").GetComponent<YesNoDialogPanel>();
        // The pause panel stays hidden during the confirmation; on no it reappears, and on yes the
        // Menu load is requested without clearing mIsYeild.
        yield return yesNo.StartDialog(LC.Label("LeaveRoomMsg"));
		if(yesNo.IsYes())
		{
			Global.gi().MyLoadLevel("Menu");
		}
		else
		{
			yield return yesNo.SetVisible_CR(false);
			SetVisible(true);
		}
	}

	IEnumerator DialogAndRetryIE()
	{
		SetVisible(false);
        var yesNo = transform.parent.Find("YesNoDialogPanel").GetComponent<YesNoDialogPanel>();
        yield return yesNo.StartDialog(LC.Label("RetryRoomMsg"));
		if(yesNo.IsYes())
		{
			StageManager.gi().RetryLevel();
		}
		else
		{
			yield return yesNo.SetVisible_CR(false);
			SetVisible(true);
		}
	}

	IEnumerator DialogAndShowHint_IE()
	{
		// A hint already opened for the stage is shown immediately with no dialog, and the menu
		// closes.
		if(StageManager.gi().IsHintOpenOnCurrent())
		{
			SetVisible(false);
			StageManager.gi().ActivateHint();
			mIsYeild = false;
		}
		else
		{
			SetVisible(false);
			var yesNo = transform.parent.Find("YesNoDialogPanel").GetComponent<YesNoDialogPanel>();
			
			string confirm_label = "Pause_HintConfirm";
			bool use_ad = true;
			// NoAd owners get a confirmation without an ad, and the hint is granted as if an ad
			// had finished.
			if(Global.gi().saveData.HasItem(eStoreItem.NoAd))
			{
				use_ad = false;
				confirm_label = "Pause_HintConfirmNoAd";
			}
			// Readiness is checked before asking so no ad is offered that cannot play, and again
			// after yes because the state can change while the dialog is open.
			if(use_ad && !Advertisement.IsReady(cAdsPlacementId))
			{
				yield return StartCoroutine(ShowDialogAndVisibleTrue("Pause_AdsNotReady"));
				yield break;		
			}
			yield return yesNo.StartDialog(LC.Label(confirm_label));
			// The dialog fades out whatever the answer; the no branch fades it once more before
			// showing the pause panel.
			yield return yesNo.SetVisible_CR(false);
			if(yesNo.IsYes())
			{
				if(use_ad)
				{
					if(Advertisement.IsReady(cAdsPlacementId))
					{
						ShowOptions option = new ShowOptions();
						option.resultCallback = HandleShowResultHint;
						Advertisement.Show(cAdsPlacementId, option);
					}
					else
					{
						yield return StartCoroutine(ShowDialogAndVisibleTrue("Pause_AdsNotReady"));
						yield break;		
					}
				}
				else
				{
					HandleShowResultHint(ShowResult.Finished);
				}
			}
			else
			{
				yield return yesNo.SetVisible_CR(false);
				SetVisible(true);
			}
		}
	}

	IEnumerator DialogAndSkipLevel_IE()
	{
		Debug.Log(Advertisement.isInitialized);
		SetVisible(false);
		var dialog = Global.gi().GetDialogPanel();
		// Stages that forbid clearing only show a message and return to the menu.
		if(StageManager.gi().IsClearForbidden())
		{
			yield return StartCoroutine(ShowDialogAndVisibleTrue("Pause_SkipDisable"));
			yield break;		
		}

		var yesNo = transform.parent.Find("YesNoDialogPanel").GetComponent<YesNoDialogPanel>();
		
		string confirm_label = "Pause_SkipConfirm";
		bool use_ad = false;
		// An ad is needed only when skip is not yet open for this stage and NoAd is not owned;
		// otherwise the confirmation is free.
		if(!StageManager.gi().IsSkipOpenOnCurrent()
		&& !Global.gi().saveData.HasItem(eStoreItem.NoAd))
		{
			confirm_label = "Pause_SkipAdConfirm";
			use_ad = true;
		}
		if(use_ad && !Advertisement.IsReady(cAdsPlacementId))
		{
			yield return StartCoroutine(ShowDialogAndVisibleTrue("Pause_AdsNotReady"));
			yield break;		
		}
		yield return yesNo.StartDialog(LC.Label(confirm_label));
		yield return yesNo.SetVisible_CR(false);
		if(yesNo.IsYes())
		{
			if(use_ad)
			{
				if(Advertisement.IsReady(cAdsPlacementId))
				{
					ShowOptions option = new ShowOptions();
					option.resultCallback = HandleShowResultSkipLevel;
					Advertisement.Show(cAdsPlacementId, option);
				}
				else
				{
					yield return StartCoroutine(ShowDialogAndVisibleTrue("Pause_AdsNotReady"));
					yield break;		
				}
			}
			else
			{
				HandleShowResultSkipLevel(ShowResult.Finished);
			}
		}
		else
		{
			SetVisible(true);
		}
	}

	IEnumerator ShowDialogAndVisibleTrue(string label)
	{
		DialogPanel dialog = Global.gi().GetDialogPanel();
		yield return dialog.StartDialog(LC.Label(label));
		yield return SetVisible_CR(true);
	}

	private void HandleShowResultHint(ShowResult result)
	{
		// Failed and Skipped show a message and bring the menu back without granting; Finished and
		// any other value grant the hint.
		switch (result)
		{
		case ShowResult.Failed:
			StartCoroutine(ShowDialogAndVisibleTrue("Pause_AdsFailed"));
			break;
		case ShowResult.Skipped:
			StartCoroutine(ShowDialogAndVisibleTrue("Pause_AdsSkipped"));
			break;
		case ShowResult.Finished:
		default:
			AudioManager.gi().PlaySuccessSE();
			StageManager.gi().ActivateHint();
			// The hint is recorded under the stage name and saved, so ApplyIcon then hides its ad
			// icon and later opens need no ad.
			Global.gi().saveData.OpenHint(Global.gi().GetStageName());
			Global.gi().Save();
			ApplyIcon();
			GameUIPanel.gi().ApplyHintEnable();
			mIsYeild = false;
			break;
		}
	}

	private void HandleShowResultSkipLevel(ShowResult result)
	{
		switch (result)
		{
		case ShowResult.Failed:
			StartCoroutine(ShowDialogAndVisibleTrue("Pause_AdsFailed"));
			break;
		case ShowResult.Skipped:
			StartCoroutine(ShowDialogAndVisibleTrue("Pause_AdsSkipped"));
			break;
		case ShowResult.Finished:
		default:
			AudioManager.gi().PlaySuccessSE();
			// A skip loads the next level, puts the game UI into demo mode and sets the player to
			// the goal state, then counts the use in save data.
			StageManager.gi().LoadNextLevel();
			GameUIPanel.gi().StartDemoMode();
			ShutterUIPanel.gi().SetAllActive(false);
			PlayerController.gi().SetGoalState();
			Global.gi().saveData.AddSkipUsed(Global.gi().GetStageName());
			Global.gi().Save();
			ApplyIcon();
			mIsYeild = false;
			break;
		}
	}

	private IEnumerator ShowHowTo_IE()
	{
		// The pause panel fades out before the how-to panel opens and fades back after it closes;
		// the how-to object stays inactive between uses.
		yield return SetVisible_CR(false);
		var panel = mHowToPanel;
		panel.gameObject.SetActive(true);
		yield return panel.StartDialog();
		yield return panel.SetVisible_CR(false);
		panel.gameObject.SetActive(false);
        yield return SetVisible_CR(true);
	}

	public override void OnPress(GameObject button, bool isPress)
	{
		if(!isPress)
		{
			if(nguiPanelManager.IsVisible())
			{
				// Continue only clears the flag; StartDialogCR then hides the panel.
				if(button.name == "Continue")
				{
					mIsYeild = false;
					AudioManager.gi().PlayCancelSE();
				}
				else if(button.name == "Retry")
				{
					StartCoroutine(DialogAndRetryIE());
					AudioManager.gi().PlayDecideSE();
				}
				else if(button.name == "Exit")
				{
					StartCoroutine(DialogAndExitLevelIE());
					AudioManager.gi().PlayDecideSE();
				}
				else if(button.name == "HintButton")
				{
					AudioManager.gi().PlayDecideSE();
					StartCoroutine(DialogAndShowHint_IE());
				}
				else if(button.name == "SkipButton")
				{
					AudioManager.gi().PlayDecideSE();
					StartCoroutine(DialogAndSkipLevel_IE());
				}
				else if(button.name == "HowToButton")
				{
					AudioManager.gi().PlayDecideSE();
					StartCoroutine(ShowHowTo_IE());
				}
				else if(button.name == "ShareButton")
				{
					AudioManager.gi().PlayDecideSE();
					Share();
				}
			}
		}
	}

	private void Share()
	{
		// The level id minus one is used as the stage-list index for the view name.
		int current_level = StageManager.gi().GetLevelId()-1;
		int first_max_level = Global.gi().CalcOpenMaxLevelIdx();
		// The text pairs the current stage's view name with the CalcClearLevelInRange count over
		// first_max_level+1 levels, out of that same total.
		string label = string.Format(
			"今の階層:{0}. {1}/{2}階層クリア",
			StageList.GetStageViewName(current_level),
			Global.gi().CalcClearLevelInRange(first_max_level+1),
			first_max_level+1
		);
		Global.gi().Share(label);
	}
}
