/*
 * Browses six papyrus pages in a museum menu, each with four fragment slots filled from save data.
 * ApplyPage enables a slot only for an owned fragment and shows the caption only when all four are
 * owned, otherwise "???". The left and right buttons start ChangePage, which fades the holder out,
 * applies the new page and fades it back in, with mIsEase blocking input meanwhile.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PapyrusMuseumPanel : YieldSelectPanel
{
	private int							mPageIdx;
	private	bool						mIsEase;
	[SerializeField]	private	List<UITexture>		mPapyrusTexes;
	[SerializeField]	private NGUIComponent	mPapyrusHolder;
	[SerializeField]	private NGUIComponent	mLeft;
	[SerializeField]	private NGUIComponent	mRight;
	[SerializeField]	private UILabel		mLabel;

	public override bool InitCacheField()
	{
		mPapyrusTexes = new List<UITexture>();
        for (int i = 0; i < 4; i++)
        {
            // The slots are children named "0" to "3" under Textures and match the fragment
            // indices.
            UITexture tex = transform.Find("Textures/" + i).GetComponent<UITexture>();
			mPapyrusTexes.Add(tex);
		}
		mPapyrusHolder = transform.Find("Textures").GetComponent<NGUIComponent>();
		mLeft  = transform.Find("LeftButton").GetComponent<NGUIComponent>();
		mRight = transform.Find("RightButton").GetComponent<NGUIComponent>();
		mLabel = transform.Find("TextureCaption/Label").GetComponent<UILabel>();
		return true;
	}

	public override void OnControllVisible(bool visible)
	{
        base.OnControllVisible(visible);

		// Any visibility change resets the view to the first papyrus.
		mPageIdx = 0;
		if (visible)
		{
			ApplyPage(mPageIdx);
		}
		mIsEase = false;
	}

	public void ApplyPage(int idx)
	{
		bool has_all_papyrus = true;
		for(int i = 0; i < 4; i++)
		{
			// The page index is cast to ePapyrusName, so pages follow that enum order.
			bool has_papyrus = Global.gi().saveData.IsHasPapyrus((ePapyrusName)idx, i);
			if(has_papyrus)
			{
				Texture2D texture = Papyrus.LoadPapyrusTexture((ePapyrusName)idx, i);
				mPapyrusTexes[i].mainTexture = texture;
				mPapyrusTexes[i].enabled = true;
			}
			else
			{
				mPapyrusTexes[i].enabled = false;
				has_all_papyrus = false;
			}
		}
		if(has_all_papyrus)
		{
			mLabel.text = Papyrus.GetPapyrusCaption((ePapyrusName)idx);
		}
		else
		{
			mLabel.text = "???";
		}

		mLeft.gameObject.SetActive(idx > 0);
		// Right is hidden on page 5, the last page that the clamp in ChangePage allows.
		mRight.gameObject.SetActive(idx < 5);
	}

	void Start()
	{ }

	void Update()
	{}

	public override void OnPress(GameObject button, bool isPress)
	{
		if(!isPress)
		{
			if(nguiPanelManager.IsVisible() && !mIsEase)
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
				else
				{
					Debug.LogWarning("Unknown button:" + button.name, this);
				}
			}
		}
	}

	IEnumerator ChangePage(bool isRight)
	{
		mIsEase = true;
		int next = isRight? mPageIdx + 1 : mPageIdx - 1;
		// A step past either end leaves the page unchanged and only replays the fade.
		mPageIdx = Mathf.Clamp(next, 0, 5);

		yield return mPapyrusHolder.SetVisible_CR(false);
		ApplyPage(mPageIdx);		
		yield return mPapyrusHolder.SetVisible_CR(true);

		mIsEase = false;
	}
}
