/*
 * Shows one movie per page in a museum menu: the player steps through pages with left and right
 * buttons and can replay an unlocked movie after a yes/no confirmation. ApplyPage refreshes the
 * thumbnail, play button, arrows and caption from the unlock state in Global. Page changes and
 * playback run as coroutines that set mIsEase, and OnPress ignores input while that flag is set or
 * the dialog is active.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MovieMuseumPanel : YieldSelectPanel
{
	private int			mPageIdx;
	private	bool		mIsEase;

	[SerializeField]	private	UITexture		mThumbnail;
	[SerializeField]	private NGUIComponent	mThumbnailHolder;
	[SerializeField]	private NGUIComponent	mLeft;
	[SerializeField]	private NGUIComponent	mRight;
	[SerializeField]	private NGUIComponent	mPlayButton;
	[SerializeField]	private UILabel			mCaption;
	[SerializeField]	private YesNoDialogPanel	mYesNoDialogPanel;

	/// <summary>
	/// Indexed by page; an entry is read only for pages whose movie is unlocked.
	/// </summary>
	public	Texture2D[]	mThumbnails;

	public override bool InitCacheField()
	{
		mThumbnail = transform.Find("Thumbnail").GetComponent<UITexture>();
		mThumbnailHolder = transform.Find("Thumbnail").GetComponent<NGUIComponent>();
		mLeft  = transform.Find("LeftButton").GetComponent<NGUIComponent>();
		mRight = transform.Find("RightButton").GetComponent<NGUIComponent>();
		mPlayButton = transform.Find("PlayButton").GetComponent<NGUIComponent>();
		mCaption = transform.Find("Caption").GetComponent<UILabel>();
		// The dialog is found as a sibling under the parent transform, not as a child of this
		// panel.
		mYesNoDialogPanel = transform.parent.Find("YesNoDialogPanel").GetComponent<YesNoDialogPanel>();
		return true;
	}

	public override void OnControllVisible(bool visible)
	{
        base.OnControllVisible(visible);

		// Every visibility change resets to page 0, so reopening always starts at the first movie.
		mPageIdx = 0;
		if(visible)
		{
			ApplyPage(mPageIdx);
			mThumbnailHolder.SetVisible(true);
		}
		mIsEase = false;
	}

	public void ApplyPage(int idx)
	{
		// The page index doubles as the MovieItem value, so pages follow the enum order.
		bool is_open_movie = Global.gi().IsMovieOpen((MovieItem)idx);
		mPlayButton.gameObject.SetActive(is_open_movie);
		mThumbnail.mainTexture = is_open_movie ? mThumbnails[mPageIdx] : null;
		mLeft.gameObject.SetActive(idx > 0);
		// Arrows hide at the ends: with 3 movies, page 0 shows only Right and page 2 shows only
		// Left.
		mRight.gameObject.SetActive(idx < GetPageMax()-1);
		// The caption is one-based, so page index 1 of 3 shows "2/3".
		mCaption.text = string.Format("{0}/{1}", mPageIdx+1, GetPageMax());
	}

	void Start()
	{ }

	void Update()
	{}

	public override void OnPress(GameObject button, bool isPress)
	{
		if(!isPress)
		{
			// This also blocks clicks behind the open yes/no dialog and keeps a second coroutine
			// from starting mid-transition.
			if(nguiPanelManager.IsVisible() && !mIsEase && !mYesNoDialogPanel.gameObject.activeInHierarchy)
			{
				if(button.name == "Cancel")
				{
					AudioManager.gi().PlayCancelSE();
					EndSelect();
				}
				else if(button == mLeft.gameObject)
				{
					AudioManager.gi().PlayDecideSE();
					StartCoroutine(ChangePage(false));
				}
				else if(button == mRight.gameObject)
				{
					AudioManager.gi().PlayDecideSE();
					StartCoroutine(ChangePage(true));
				}
				else if(button == mPlayButton.gameObject)
				{
					AudioManager.gi().PlayDecideSE();
					StartCoroutine(DialogAndPlayMovie_IE());
				}
				else
				{
					Debug.LogWarning("Unknown button:" + button.name, this);
				}
			}
		}
	}

	public int GetPageMax()
	{
		return Global.gi().GetMovieNum();
	}

	IEnumerator ChangePage(bool isRight)
	{
		mIsEase = true;
		// A step past either end leaves the page unchanged and only replays the fade.
		int next = isRight? mPageIdx + 1 : mPageIdx - 1;
		mPageIdx = Mathf.Clamp(next, 0, GetPageMax()-1);

		yield return mThumbnailHolder.SetVisible_CR(false);
		ApplyPage(mPageIdx);		
		yield return mThumbnailHolder.SetVisible_CR(true);

		mIsEase = false;
	}
	IEnumerator DialogAndPlayMovie_IE()
	{
		mYesNoDialogPanel.gameObject.SetActive(true);
		yield return mYesNoDialogPanel.StartDialog(LC.Label("Museum_MoviePlayConfirm"));

		if(mYesNoDialogPanel.IsYes())
		{
			yield return StartCoroutine(PlayMovie_IE());
		}
		else
		{
			// On no, the dialog fades out and is deactivated so OnPress accepts input again.
			yield return mYesNoDialogPanel.SetVisible_CR(false);
			mYesNoDialogPanel.gameObject.SetActive(false);
		}
	}

	IEnumerator PlayMovie_IE()
	{
		MovieItem movie_item = (MovieItem)mPageIdx;

		// mIsEase is never cleared in this coroutine, so the panel stays locked to input
		// afterwards.
		mIsEase = true;
		Global.gi().mIsMovieMode = true;
		// Only the three listed items load a level; any other value just sets the flags.
		switch(movie_item)
		{
		case MovieItem.Opening:
			Global.gi().MyLoadLevel("Opening");
			break;

		case MovieItem.Ending:
			Global.gi().MyLoadLevel("EndingLevel");
			break;

		case MovieItem.EndingAfter:
			Global.gi().MyLoadLevel("EndingAft", -1, 120);
			break;
		}
		yield break;
	}
}
