/*
 * Shows a dialog and lets a coroutine wait for a "Decide" press. After StartDialog resets the
 * counter, presses during the first mDialogWaitCount+1 frames are ignored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NGUIDialog : NGUIComponent
{
	private bool mEnteredFlag;

	private int mCount;

	public int mDialogWaitCount;

	public override void SetVisible(bool visible)
	{
		base.SetVisible(visible);
	}

	public IEnumerator StartDialog()
	{
		this.mEnteredFlag = false;
		this.mCount = 0;
		this.SetVisible(true);
		for (;;)
		{
			yield return new WaitForEndOfFrame();
			if (this.mEnteredFlag)
			{
				break;
			}
		}
		// The flag is cleared so that the next StartDialog does not finish at once.
		this.mEnteredFlag = false;
		yield break;
	}

	private void Update()
	{
		if (this.mCount > this.mDialogWaitCount && Input.GetButtonDown("Decide"))
		{
			this.mEnteredFlag = true;
		}
		this.mCount++;
	}
}
