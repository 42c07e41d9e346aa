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

	private int mState;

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
		this.mState = 0;
		this.SetEaseTime(30, 30);
	}

	private void Update()
	{
		if (this.mState == 0)
		{
			int fadeFramesIn = this.mEaseTimeIn - 3;
			if (this.mCount <= this.mEaseTimeIn)
			{
				UnityEngine.Color color = base.GetComponent<UITexture>().color;
				color.a = Mathf.Clamp((float)(this.mCount + 1) / (float)fadeFramesIn, 0f, 1f);
				base.GetComponent<UITexture>().color = color;
			}
		}
		else if (this.mState == 1)
		{
			int fadeFramesOut = this.mEaseTimeOut - 3;
			if (this.mCount <= this.mEaseTimeOut)
			{
				UnityEngine.Color color2 = base.GetComponent<UITexture>().color;
				color2.a = Mathf.Clamp((float)(fadeFramesOut - this.mCount) / (float)fadeFramesOut, 0f, 1f);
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
		if (easeFrameIn > 3)
		{
			this.mEaseTimeIn = easeFrameIn;
		}
		else
		{
			this.mEaseTimeIn = 30;
		}
		if (easeFrameOut > 3)
		{
			this.mEaseTimeOut = easeFrameOut;
		}
		else
		{
			this.mEaseTimeOut = 30;
		}
	}

	public void LoadEnd()
	{
		this.mCount = 0;
		this.mState = 1;
	}

	public bool IsLoadViewReady()
	{
		return this.mState == 0 && this.mCount >= this.mEaseTimeIn;
	}
}
