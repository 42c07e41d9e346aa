/*
 * Steps a label through the mLabels strings with the horizontal axis, sliding and cross-fading the
 * old and new text. OnControll counts the frames the axis is held and, when
 * Util.IsUIControllButtonCount accepts the count, moves the index one step, stopping at the ends
 * unless mIsLoop wraps it, and sends OnChange to the parent. RedrawLabel shows each arrow only
 * while a step that way is possible.
 */
using UnityEngine;

public class NGUIToggleLabel : NGUIComponent
{
	public bool		mIsLoop;
	public string[]		mLabels;
	public int mCurIndex { get; set; }

	/// <summary>
	/// Counts frames in a row with a nonzero horizontal axis and drops to zero once the axis is
	/// released.
	/// </summary>
	int		mCount;
	int		mLastToggleIndex;
	/// <summary>
	/// Start calls InitIndex only when this is zero or more, so any such value must be a valid
	/// mLabels index.
	/// </summary>
	public int		mFirstIndex = -1;

	public void InitIndex(int index)
	{
		mCurIndex = mLastToggleIndex = index;
		transform.Find( "Label").gameObject.GetComponent<UILabel>().text = mLabels[ mCurIndex];
	}

	public override void Awake()
	{
		base.Awake();
	}

	protected override void Start () {
		if( mFirstIndex >= 0) {
			InitIndex( mFirstIndex);
		}
	}

	public override void SetVisible(bool visible)
	{
		base.SetVisible(visible);
		if(visible)
		{
			transform.Find("LeftArrow").SendMessage("SetVisible", false);
			transform.Find("RightArrow").SendMessage("SetVisible", false);
		}
	}

	public int  GetToggleIndex()
	{
		return	mCurIndex;
	}

	public override void  OnControll()
	{
		base.OnControll();
		float	axis = Input.GetAxisRaw( "Horizontal");
		if( Mathf.Abs( axis) > Mathf.Epsilon) {
			mCount++;
		} else {
			mCount = 0;
		}
		if( Util.IsUIControllButtonCount( mCount)) {
			if( axis > 0) {
				if( mCurIndex + 1 < mLabels.Length || mIsLoop) {
					CursorMove( true);
					transform.parent.SendMessage( "OnChange", gameObject, SendMessageOptions.DontRequireReceiver);
				}
			} else {
				if( mCurIndex > 0 || mIsLoop) {
					CursorMove( false);
					transform.parent.SendMessage( "OnChange", gameObject, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}
	void CursorMove(bool isRight)
	{
		// Wraps at both ends: with 3 labels, stepping left from 0 gives 2 and stepping right from
		// 2 gives 0.
		int	i = mCurIndex + ( isRight ? 1 : -1);
		if( i < 0) { i += mLabels.Length;}
		if( i > mLabels.Length - 1) { i -= mLabels.Length;}
		GameObject	goFadeout = transform.Find( "FadeoutLabel").gameObject;
		GameObject	goLabel   = transform.Find( "Label").gameObject;
		goLabel.GetComponent<UILabel>().text = mLabels[ i];
		goFadeout.GetComponent<UILabel>().text = mLabels[ mCurIndex];

		goLabel.GetComponent<UILabel>().alpha = 0;
		goFadeout.GetComponent<UILabel>().alpha = 1;
		TweenAlpha.Begin( goLabel, 0.15f, 1.0f);
		TweenAlpha.Begin( goFadeout, 0.15f, 0.0f);

		// 位置、移動
		goLabel.transform.localPosition   = new Vector3( isRight ? -120 : 120, 0, 0);
		goFadeout.transform.localPosition = new Vector3(        0, 0, 0);
		SoldanexAnim.SetNextPos( goFadeout, new Vector3( isRight ? 120 : -120, 0, 0), 0.15f, 0);
		SoldanexAnim.SetNextPos( goLabel,   new Vector3(        0, 0, 0), 0.15f, 0);
		mLastToggleIndex = mCurIndex;
		mCurIndex = i;
		RedrawLabel();
	}
	public override void  OnHover(bool hover)
	{
		base.OnHover( hover);
		if(hover)
		{
			RedrawLabel();
		}
		else
		{
			transform.Find("LeftArrow").SendMessage("SetVisible", false);
			transform.Find("RightArrow").SendMessage("SetVisible", false);
		}
	}
	void RedrawLabel()
	{
		if(mCurIndex == 0 && !mIsLoop)
		{
			transform.Find("LeftArrow").SendMessage("SetVisible", false);
		}
		else
		{
			transform.Find("LeftArrow").SendMessage("SetVisible", true);
		}
		
		if(mCurIndex == mLabels.Length - 1 && !mIsLoop)
		{
			transform.Find("RightArrow").SendMessage("SetVisible", false);
		}
		else
		{
			transform.Find("RightArrow").SendMessage("SetVisible", true);
		}
	}

	public int GetLastToggleIndex()
	{
		return	mLastToggleIndex;
	}
}
