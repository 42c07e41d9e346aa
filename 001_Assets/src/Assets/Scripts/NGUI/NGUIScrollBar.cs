/*
 * Maps a UIScrollBar's barSize, from 0 to 1, onto the range from mMinValue to mMaxValue. Holding
 * the horizontal axis nudges the bar with growing speed, and the value is mirrored into a child
 * "Label".
 */
using UnityEngine;

public class NGUIScrollBar : NGUIComponent
{
	public float mMinValue;

	public float mMaxValue = 1f;

	private int mHold;

	public float mSize
	{
		get
		{
			return this.mMaxValue - this.mMinValue;
		}
	}

	public float mValue
	{
		get
		{
			if (base.GetComponent<UIScrollBar>())
			{
				// For example, with min 10 and max 20, a barSize of 0.25 reads as 12.5.
				return this.mMinValue + base.GetComponent<UIScrollBar>().barSize * (this.mMaxValue - this.mMinValue);
			}
			return 0f;
		}
		set
		{
			if (base.GetComponent<UIScrollBar>())
			{
				base.GetComponent<UIScrollBar>().barSize = (value - this.mMinValue) / this.mSize;
			}
		}
	}

	public void InitValue(float initValue)
	{
		this.mValue = initValue;
		this.RedrawLabel();
	}

	protected override void Start()
	{
		// This keeps mSize positive, so the value setter never divides by zero or by a negative
		// range.
		if (this.mMaxValue <= this.mMinValue)
		{
			this.mMaxValue = this.mMinValue + 1f;
		}
		this.RedrawLabel();
	}

	public override void OnControll()
	{
		base.OnControll();
		if (Input.GetButton("Horizontal"))
		{
			this.mHold++;
			// The step grows by 0.005 of barSize for each held frame: on the third held frame,
			// with the axis at 1, the step is 0.015.
			float delta = Input.GetAxisRaw("Horizontal") * this.mHold * 0.005f;
			base.GetComponent<UIScrollBar>().barSize += delta;
			// The parent receives OnChange with this object after every nudge.
			base.transform.parent.SendMessage("OnChange", base.gameObject, SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			this.mHold = 0;
		}
		this.RedrawLabel();
	}

	private void RedrawLabel()
	{
		Transform label = base.transform.FindChild("Label");
		if (label && label.gameObject.GetComponent<UILabel>())
		{
			label.gameObject.GetComponent<UILabel>().text = this.mValue.ToString();
		}
	}
}
