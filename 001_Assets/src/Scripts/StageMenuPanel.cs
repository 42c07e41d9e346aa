/*
 * Runs the stage-select menu: it builds the list of unlocked stages, routes button releases to
 * stage selection or to one of the collection, store and settings sub-panels, and keeps one
 * sub-panel shown at a time. A release counts only if the scroll bar has not moved more than 0.02
 * since the matching press. Choosing a stage opens a yes/no dialog and loads the stage on yes.
 * Panel changes run as coroutines guarded by mIsChangingPanel.
 */
using UnityEngine;
using System.Collections;
using SoldanexE;

public partial class StageMenuPanel : MenuPanel
{
	/// <summary>
	/// null means the stage list itself is showing rather than a sub-panel.
	/// </summary>
	MenuPanel mCurrentPanel;

	[SerializeField, HideInInspector]
	UIScrollBar mScrollBar;
	[HideInInspector, SerializeField]
	MenuYesNoDialogPanel mYesNoDialogPanel;
	[SerializeField, HideInInspector]
	UIBasicSprite mGrayBack;
	[HideInInspector, SerializeField]
	NGUIPanelManager mScrollPanel;
	[SerializeField, HideInInspector]
	CollectionPanel mCollectionPanel;
	[SerializeField, HideInInspector]
	SettingsPanel mSettingsPanel;
	[SerializeField, HideInInspector]
	StorePanel mStorePanel;
	[SerializeField]
	UIDragScrollView[] mBacks;

	/// <summary>
	/// The scroll value at press time. Update compares against it to decide whether the gesture was
	/// a scroll.
	/// </summary>
	float mTapValue;
	bool mIsScrollCancel;
	bool mIsChangingPanel;	// パネル切り替え中は次の切り替えを受けない

	public override bool InitCacheField ()
	{
		mScrollBar = transform.parent.Find("ScrollPanel/ScrollBar").GetComponent<UIScrollBar>();
		mYesNoDialogPanel = transform.parent.Find("YesNoDialogPanel").GetComponent<MenuYesNoDialogPanel>();
		mGrayBack = transform.parent.Find("GrayPanel/GrayBack").GetComponent<UISprite>();
		mScrollPanel = transform.parent.Find("ScrollPanel").GetComponent<NGUIPanelManager>();
		mCollectionPanel = transform.parent.Find("CollectionPanel").GetComponent<CollectionPanel>();
		mSettingsPanel = transform.parent.Find("SettingsPanel").GetComponent<SettingsPanel>();
		mStorePanel = transform.parent.Find("StorePanel").GetComponent<StorePanel>();
		int count = 4;
		mBacks = new UIDragScrollView[count];
		for (int i = 0; i < count; i++)
		{
			mBacks[i] = transform.parent.Find("ScrollPanel/ScrollView/UIGrid/Back" + i.ToString()).GetComponent<UIDragScrollView>();
		}
		return true;
	}

	protected override void Awake ()
	{
		base.Awake ();

		mCollectionPanel.gameObject.SetActive(false);
		mSettingsPanel.gameObject.SetActive(false);
		mStorePanel.gameObject.SetActive(true);

		bool isFirstLock = false;
		int clearStageInd = 0;
		// Stage 0 is always unlocked, and stage i unlocks when stage i-1 is cleared or skipped.
		// clearStageInd ends at the highest unlocked index.
		for (int i = 0; i < StageList.GetProductStageNum(); i++)
		{
			string stageID = StageList.GetStageID(i);
			bool isUnlock = (i == 0);
			if (!isUnlock)
			{
				string prevStageID = StageList.GetStageID(i - 1);
				isUnlock |= Global.gi().saveData.IsClearOrSkipped(prevStageID);
			}
			isFirstLock |= !isUnlock;
			Transform stageLabel = transform.parent.Find("ScrollPanel/ScrollView/UIGrid/Stage" + i.ToString() + "/Label");
			if (!isUnlock)
			{
				stageLabel.parent.gameObject.SetActive(false);
			}
			else
			{
				clearStageInd = i;
				if (null == stageLabel)
				{
					continue;
				}
				else
				{
					stageLabel.GetComponent<UILabel>().text = StageList.GetStageViewName(i);
					UISprite icon = transform.parent.Find("ScrollPanel/ScrollView/UIGrid/Stage" + i.ToString() + "/Icon").GetComponent<UISprite>();
					icon.enabled = Global.gi().IsAllCompleteStage(stageID);
				}
			}
		}
		// Integer math: on a 1080×1920 screen, 320*1080/1920 = 180, minus 26 gives 154. Wider
		// screens are capped at 200.
		int colW = Mathf.Min(320 * Screen.width / Screen.height - 26, 200);
		SoldanexVec.localX(mScrollBar.transform, colW);

		eStageSkin skin = StageList.GetStageSkin(clearStageInd);
		for (int i = 0; i < mBacks.Length; i++)
		{
			// Backgrounds up to the skin of the last unlocked stage are shown; a skin value of 2
			// activates Back0 to Back2.
			mBacks[i].gameObject.SetActive(i <= (int)skin);
		}
	}

	void Start()
	{
		AudioManager.gi().PlayBGM("Audio/BGM/PerituneMaterial_Atmosphere_Dark_41611", 
			-1, 0.4f, false);
		RequestBanner();
		Global.gi().Save();
	}

	void Update()
	{
		if (Mathf.Abs(mScrollBar.value - mTapValue) > 0.02f)
		{
			mIsScrollCancel = true;
		}
	}

	void RequestBanner()
	{
		Global.gi().RequestBanner(GoogleMobileAds.Api.AdPosition.Top);
	}

	void OnDestroy()
	{
		Global.gi().HideBanner();
	}

	public override void OnPress(GameObject button, bool isPress)
	{
		if (isPress)
		{
			mIsScrollCancel = false;
			mTapValue = mScrollBar.value;
		}
		// Acts only on a release, with no level loading and no scroll since the press.
		if (!isPress
		&& !Global.gi().IsLoadingLevel() && !mIsScrollCancel)
		{
			if (button.name == "CollectionButton" && IsCanChangeTo(mCollectionPanel))
			{
				ChangeToPanel(mCollectionPanel);
			}
			else if (button.name == "StoreButton" && IsCanChangeTo(mStorePanel))
			{
				ChangeToPanel(mStorePanel);
			}
			else if (button.name == "SettingsButton" && IsCanChangeTo(mSettingsPanel))
			{
				ChangeToPanel(mSettingsPanel);
			}
			else if (button.name == "TowerButton" && IsCanChangeTo(null))
			{
				// Passing null returns from a sub-panel to the stage list.
				ChangeToPanel(null);
			}
			else
			{
				string suffix;
				if (SoldanexStr.TryGetSuffix(button.name, "Stage", out suffix))
				{
					StartCoroutine(SelectStageIE(button));
				}
			}
		}
	}

	IEnumerator SelectStageIE(GameObject button)
	{
		AudioManager.gi().PlayDecideSE();
		string suffix;
		if (!SoldanexStr.TryGetSuffix(button.name, "Stage", out suffix))
		{
			Debug.LogWarning(string.Format("{0} has no suffix.", button.ToString()));
			yield break;
		}
		// The part of the name after "Stage" must be an integer, or int.Parse throws.
		int stageIdx = int.Parse(suffix);
		string stageID = StageList.GetStageID(stageIdx);
		string stageViewName = StageList.GetStageViewName(stageIdx);
		// Both panels are locked and the gray back is shown while the dialog is open, and
		// everything is restored after it eases out.
		mScrollPanel.SetControllEnable(false);
		nguiPanelManager.SetControllEnable(false);
		mGrayBack.enabled = true;

		mYesNoDialogPanel.gameObject.SetActive(true);
		yield return mYesNoDialogPanel.StartDialogAsStage(stageID, stageViewName + "\n\n" + LC.Label("ConfirmStageIn"));
		if (mYesNoDialogPanel.IsYes())
		{
			Global.gi().MyLoadLevel(stageID);
		}
		yield return mYesNoDialogPanel.nguiPanelManager.WaitForEased();
		mYesNoDialogPanel.gameObject.SetActive(false);

		mScrollPanel.SetControllEnable(true);
		nguiPanelManager.SetControllEnable(true);
		mGrayBack.enabled = false;
	}

	bool IsCanChangeTo(MenuPanel panel)
	{
		// Pressing the panel already shown, or pressing any button mid-transition, does nothing.
		return panel != mCurrentPanel && !mIsChangingPanel;
	}

	void ChangeToPanel(MenuPanel panel)
	{
		StartCoroutine(ChangeToPanel_IE(panel));
	}

	IEnumerator ChangeToPanel_IE(MenuPanel panel)
	{
		mIsChangingPanel = true;
		AudioManager.gi().PlayDecideSE();
		// The stage list is hidden when leaving it; otherwise the old sub-panel animates out
		// before it is deactivated.
		bool isEnable = (mCurrentPanel == null);
		if (isEnable)
		{
			SetStagesEnable(false);
		}
		else
		{
			yield return mCurrentPanel.SetVisible_CR(false);
			mCurrentPanel.gameObject.SetActive(false);
		}

		isEnable = (panel == null);
		if (isEnable)
		{
			SetStagesEnable(true);
		}
		else
		{
			panel.gameObject.SetActive(true);
			yield return panel.SetVisible_CR(true);
		}

		// The panel is recorded only after its show animation finishes, which is also when
		// mIsChangingPanel clears.
		mCurrentPanel = panel;
		mIsChangingPanel = false;
	}
}
