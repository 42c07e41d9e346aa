/*
 * Shows a full-screen loading overlay that fades in frame by frame, then, once LoadEnd is called,
 * fades out and destroys its own GameObject. Awake parents it under the novel panel and starts it
 * transparent. Update drives both fades from one frame counter that LoadEnd resets, and
 * IsLoadViewReady tells callers when the fade-in has finished.
 */
using System;
using UnityEngine;

public class Loading : MonoBehaviour
{
	public enum State
	{
		eLoading,
		eEndLoad
	}

	public const int cEaseMin = 3;

	public const int cEaseDefault = 30;

	private int mCount;

	private State mState;

	private int mEaseTimeOut;

	private int mEaseTimeIn;

	private void Awake()
	{
		base.transform.parent = Global.gi().GetNovelPanel();
		base.transform.localPosition = new UnityEngine.Vector3(0f, 0f, -10f);
		base.transform.localScale = new UnityEngine.Vector3(810f, 610f, 1f);
		UnityEngine.Color color = base.GetComponent<UITexture>().color;
		color.a = 0f;
		base.GetComponent<UITexture>().color = color;
		this.mCount = 0;
		this.mState = State.eLoading;
		this.SetEaseTime(cEaseDefault, cEaseDefault);
	}

	private void Update()
	{
		if (this.mState == State.eLoading)
		{
			// The divisor is three frames short of the window, so alpha reaches 1 early: with 30
			// frames, count 26 gives 27/27.
			int fadeFramesIn = this.mEaseTimeIn - cEaseMin;
			if (this.mCount <= this.mEaseTimeIn)
			{
				UnityEngine.Color color = base.GetComponent<UITexture>().color;
				color.a = Mathf.Clamp((float)(this.mCount + 1) / fadeFramesIn, 0f, 1f);
				base.GetComponent<UITexture>().color = color;
			}
		}
		else if (this.mState == State.eEndLoad)
		{
			int fadeFramesOut = this.mEaseTimeOut - cEaseMin;
			if (this.mCount <= this.mEaseTimeOut)
			{
				UnityEngine.Color color2 = base.GetComponent<UITexture>().color;
				color2.a = Mathf.Clamp((float)(fadeFramesOut - this.mCount) / fadeFramesOut, 0f, 1f);
				base.GetComponent<UITexture>().color = color2;
			}
			if (this.mCount == this.mEaseTimeOut)
			{
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}
		this.mCount++;
	}

	public void SetEaseTime(int easeFrameIn, int easeFrameOut)
	{
		// Values of cEaseMin or below fall back to the default, which keeps the fade divisors in
		// Update at 1 or more.
		if (easeFrameIn > cEaseMin)
		{
			this.mEaseTimeIn = easeFrameIn;
		}
		else
		{
			this.mEaseTimeIn = cEaseDefault;
		}
		if (easeFrameOut > cEaseMin)
		{
			this.mEaseTimeOut = easeFrameOut;
		}
		else
		{
			this.mEaseTimeOut = cEaseDefault;
		}
	}

	public void LoadEnd()
	{
		this.mCount = 0;
		this.mState = State.eEndLoad;
	}

	public bool IsLoadViewReady()
	{
		return this.mState == State.eLoading && this.mCount >= this.mEaseTimeIn;
	}
}
