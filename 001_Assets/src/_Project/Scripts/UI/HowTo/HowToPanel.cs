/*
 * Lists every tutorial item with its header and icon. Items not yet seen show "???", a placeholder
 * icon and no detail button. StartDialog shows the panel, and its coroutine loops until Close
 * clears mIsYeild, without hiding the panel itself. Pressing a row's Detail button parses the item
 * index from the number after "Tutorial" in the parent's name. It then hides this panel, runs the
 * detail dialog and shows this panel again.
 */
using UnityEngine;
using System.Collections;


public class HowToPanel : MenuPanel
{
	bool mIsYeild;
	[SerializeField] UILabel []mLabels;
	[SerializeField] UISprite []mIcons;
	[SerializeField] Transform[] mButtons;
	[SerializeField] HowToDetailPanel mHowToDetail;
	public override bool InitCacheField()
	{
		// The arrays are sized by TutorialItem.Count, and rows are found by index as Tutorial0,
		// Tutorial1 and so on, so the scene needs one row per item.
		this.mIcons = new UISprite[(int)TutorialItem.Count];
		this.mLabels = new UILabel[(int)TutorialItem.Count];
		this.mButtons = new Transform[(int)TutorialItem.Count];
		for( int i=0; i<this.mLabels.Length; i++ ) {
			this.mLabels[i] = this.transform.Find( "ScrollView/UIGrid/Tutorial"+i+"/Label" ).GetComponent<UILabel>();
			this.mIcons[i] = this.transform.Find( "ScrollView/UIGrid/Tutorial"+i+"/Icon" ).GetComponent<UISprite>();
			this.mButtons[i] = this.transform.Find( "ScrollView/UIGrid/Tutorial"+i+"/Detail" );
		}

		this.mHowToDetail = this.transform.parent.Find( "HowToDetailPanel" ).GetComponent<HowToDetailPanel>();
		

		return true;
	}

	protected override void Awake()
	{
		base.Awake();
		for( int i=0; i<this.mLabels.Length; i++ ) {
			var item = (TutorialItem)i;
			string name = TutorialPanel.gi().GetTutorialName(item);
			string got = LC.Label(name+"_Header");

			string icon = TutorialPanel.gi().GetTutorialIcon(item);

			if( !Global.gi().saveData.IsTutorialView(item) ) {
				got = "???";
				icon = "QIcon";
				this.mButtons[i].gameObject.SetActive(false);
			}
			this.mIcons[i].spriteName = icon;
			this.mLabels[i].text = got;
		}
	}
	
	public bool IsYield()
	{
		return this.mIsYeild;
	}

	public virtual Coroutine StartDialog()
	{
		return StartCoroutine( StartDialog_IE() );
	}
	protected IEnumerator  StartDialog_IE()
	{
		this.SetVisible(true);
		this.mIsYeild = true;
		while( this.mIsYeild ) {
			yield return new WaitForEndOfFrame();
		}
	}

	private IEnumerator ShowDetail_IE(int idx)
	{
		// Each step waits for the previous fade, so the two panels are never shown at once.
		yield return this.SetVisible_CR(false);
		this.mHowToDetail.gameObject.SetActive(true);

		yield return this.mHowToDetail.StartDialog((TutorialItem)idx);

		yield return this.mHowToDetail.SetVisible_CR(false);
		this.mHowToDetail.gameObject.SetActive(false);

		yield return this.SetVisible_CR(true);
	}

	public override void OnPress(GameObject button, bool isPress)
	{
		if( !isPress && this.nguiPanelManager.IsVisible() ) {
			if( button.name == "Close" ) {
				AudioManager.gi().PlayCancelSE();
				this.mIsYeild = false;
			}
			else {
				string suffix;
				if( SoldanexStr.TryGetSuffix( button.transform.parent.name, "Tutorial", out suffix ) ) {
					int idx;
					// If the suffix is not a number, TryParse leaves idx at 0 and the first item's
					// detail opens.
					int.TryParse( suffix, out idx);
					AudioManager.gi().PlayDecideSE();
					StartCoroutine( this.ShowDetail_IE(idx) );
				}
			}
		}
	}
}
