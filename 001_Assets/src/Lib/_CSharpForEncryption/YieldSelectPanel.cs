/*
 * Shows the panel and waits frame by frame until a subclass calls EndSelect; ReleasePanel hides it
 * separately.
 */
using UnityEngine;
using System.Collections;

// コルーチンで待機用のメニューパネル
public class YieldSelectPanel : MenuPanel
{
    private bool mIsYield = false;

	public IEnumerator StartSelect()
	{
		mIsYield = true; 
		nguiPanelManager.SetVisible(true);
		while (mIsYield)
		{
			yield return new WaitForEndOfFrame();
		}
        mIsYield = false; // 予期せぬ解除 (Globalリセット等) 対策
	}

	protected void EndSelect() { mIsYield = false; }

	public virtual void ReleasePanel() { nguiPanelManager.SetVisible(false);}
}
