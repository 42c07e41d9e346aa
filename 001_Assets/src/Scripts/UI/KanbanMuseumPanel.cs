/*
 * Pages through kanban texts one at a time. A page shows "???" for its text until it has been
 * read, and for its stage name until that stage is cleared or skipped. Showing the panel resets it
 * to the first page. The arrow buttons start ChangePage, which fades the message out, clamps the
 * index, redraws through ApplyPage and fades back in. While that runs, mIsEase blocks further
 * presses. Cancel ends the selection.
 */
using UnityEngine;
using System.Collections;


public class KanbanMuseumPanel : YieldSelectPanel
{
	[SerializeField] NGUIComponent mMessageHolder;
	[SerializeField] NGUIComponent mLeft;
	[SerializeField] NGUIComponent mRight;
	[SerializeField] UILabel mCaptionLabel;
	[SerializeField] UILabel mMessageLabel;

	int mPageIdx;
	/// <summary>
	/// True while a page-change fade runs, and OnPress ignores input meanwhile.
	/// </summary>
	bool mIsEase;



	public override bool InitCacheField()
	{
		this.mMessageHolder = this.transform.Find( "Message" ).GetComponent<NGUIComponent>();
		this.mLeft	= this.transform.Find( "LeftButton" ).GetComponent<NGUIComponent>();
		this.mRight	= this.transform.Find( "RightButton" ).GetComponent<NGUIComponent>();
		this.mCaptionLabel	= this.transform.Find( "Caption/Label" ).GetComponent<UILabel>();
		this.mMessageLabel	= this.transform.Find( "Message/Label" ).GetComponent<UILabel>();
		return true;
	}

	public override void OnControllVisible(bool visible)
	{
		base.OnControllVisible(visible);
		if( visible ) {
			this.mPageIdx = 0;
			this.ApplyPage( this.mPageIdx );
			// Reset on both show and hide so input is not left blocked by an earlier page change.
			this.mIsEase = false;
		}
		else {
			this.mIsEase = false;
		}
	}
	public void ApplyPage(int idx)
	{
		bool isViewKanban = Global.gi().IsReadKanban( idx );
		string message;
		if( isViewKanban ) {
			message = Global.gi().LoadKanbanText( idx ).text;
		}
		else {
			message = "???";
		}
		this.mMessageLabel.text = message;

		string stageName = Global.gi().GetKanbanStageName( idx );
		int stageIdx = StageList.GetStageIdx( stageName );

		string stage;
		if( Global.gi().saveData.IsClearOrSkipped( stageName ) ) {
			stage = StageList.GetStageViewName(stageIdx);
		}
		else {
			stage = "???";
		}

		// For example, idx 0 with 5 pages reads "<name> 1/5".
		this.mCaptionLabel.text = "<" + stage + "> " + (idx+1) + "/" + this.GetPageSize();

		// The arrows hide at the ends, so on the first page only the right arrow shows and on the
		// last page only the left one.
		this.mLeft.gameObject.SetActive(  idx > 0 );
		this.mRight.gameObject.SetActive(  idx < this.GetPageSize()-1 );
	}

	void Start()
	{
	}
	void Update()
	{
	}

	public override void OnPress(GameObject button, bool isPress)
	{
		if( !isPress && this.nguiPanelManager.IsVisible() && !this.mIsEase ) {
			if( button.name == "Cancel" ) {
				AudioManager.gi().PlayCancelSE();
				this.EndSelect();
			}
			else if( button == this.mLeft.gameObject ) {
				AudioManager.gi().PlayDecideSE();
				StartCoroutine( this.ChangePage(false) );
			}
			else if( button == this.mRight.gameObject ) {
				AudioManager.gi().PlayDecideSE();
				StartCoroutine( this.ChangePage(true) );
			}
			else {
				Debug.LogWarning( "Unknown button:"+button.name,  this );
			}
		}
	}

	public int GetPageSize()
	{
		return Global.gi().GetKanbanNum();
	}

	IEnumerator ChangePage(bool isRight)
	{
		int next = isRight ? this.mPageIdx + 1 : this.mPageIdx - 1;

		this.mIsEase = true;
		yield return this.mMessageHolder.SetVisible_CR(false);
		// The clamp keeps the index within 0 to size-1 even if a press would step past an end.
		this.mPageIdx = Mathf.Clamp( next, 0, this.GetPageSize() - 1 );
		this.ApplyPage(this.mPageIdx);
		yield return this.mMessageHolder.SetVisible_CR(true);
		this.mIsEase = false;
		yield break;
	}
}
