/*
 * Eases a UI element between its true pose and a hidden pose, which is given as a position offset,
 * a scale factor and an alpha. Awake records the true position and scale and snaps to the hidden
 * pose, and Start then shows the element if mFirstVisible is set. SetVisibleOwn plays legacy
 * Animation clips and a delayed alpha tween and reports the duration to Global. It also records
 * when the ease ends, so that IsEasing and WaitForEased can wait for it. Hover enlarges the "Back"
 * child and the listed transforms by 10% from scales captured in Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NGUIComponent : MonoBehaviour
{
	/// <summary>
	/// Added to the true position to get the hidden one. When this is zero and the hidden scale is
	/// one, no move or scale clip is played.
	/// </summary>
	public Vector3 mRelativeHiddenPosition = new Vector3(0f, 0f, 0f);

	public Vector3 mRelativeHiddenScale = new Vector3(1f, 1f, 1f);

	/// <summary>
	/// Delay in seconds before an ease starts; it is used both as the clip shift time and as the
	/// alpha tween delay.
	/// </summary>
	public float mShiftTime;

	/// <summary>
	/// Alpha while hidden. A value of 0.99 or more turns alpha fading off entirely.
	/// </summary>
	public float mHiddenAlpha = 1f;

	public float mEaseTime = 0.08f;

	public bool mFirstVisible = true;

	/// <summary>
	/// The widget or panel alpha saved by SetHiddenPosition before it fades the element; showing
	/// tweens back to it.
	/// </summary>
	private float mTrueAlpha = 1f;

	private Vector3 mBackTrueScale;

	/// <summary>
	/// Matched to mHoverTrueScales by index, so the array must keep the length it had in Awake.
	/// </summary>
	public Transform[] mHoverScaleBacks;

	private Vector3[] mHoverTrueScales;

	private bool mIsGrayOut;

	/// <summary>
	/// Time.time at which the current ease finishes.
	/// </summary>
	private float mEaseEndTime;

	protected bool mIsVisible;

	public Vector3 mTruePosition
	{
		get;
		protected set;
	}

	public Vector3 mTrueScale
	{
		get;
		protected set;
	}

	/// <summary>
	/// This always returns false, so Awake and Start always take the branches that handle this
	/// object's own pose.
	/// </summary>
	public bool IsOwnByParent()
	{
		return false;
	}

	public virtual void Awake()
	{
		// Every clip played by SetNextPos and SetVisibleOwn needs an Animation component.
		if (!base.GetComponent<Animation>())
		{
			base.gameObject.AddComponent(typeof(Animation));
		}
		if (!this.IsOwnByParent())
		{
			this.SaveTruePosition();
			this.SetHiddenPosition();
		}
		Transform back = base.transform.FindChild("Back");
		if (back)
		{
			this.mBackTrueScale = back.localScale;
		}
		else
		{
			this.mBackTrueScale = Vector3.one;
		}
		this.mHoverTrueScales = new Vector3[this.mHoverScaleBacks.Length];
		for (int i = 0; i < this.mHoverTrueScales.Length; i++)
		{
			this.mHoverTrueScales[i] = this.mHoverScaleBacks[i].localScale;
		}
	}

	protected virtual void Start()
	{
		if (!this.IsOwnByParent() && this.mFirstVisible)
		{
			this.SetVisible(true);
		}
	}

	public void SetNextPos(Vector3 position, float time, float shiftTime = 0f)
	{
		// The old "move" clip is removed before the new one is added, and the new one is played
		// with StopAll, so only the latest target runs.
		AnimationClip easePosClip = SoldanexAnim.GetEasePosClip(base.transform.localPosition, position, shiftTime, time);
		if (base.GetComponent<Animation>().GetClip("move"))
		{
			base.GetComponent<Animation>().RemoveClip("move");
		}
		base.GetComponent<Animation>().AddClip(easePosClip, "move");
		base.GetComponent<Animation>().clip = easePosClip;
		base.GetComponent<Animation>().Play("move", PlayMode.StopAll);
	}

	public bool IsVisible()
	{
		return this.mIsVisible;
	}

	public virtual void SetVisibleOwn(bool visible)
	{
		// The element hides only on a change from visible to hidden; repeating the current state
		// does nothing.
		if (this.mIsVisible && !visible)
		{
			Global.gi().NotifyUIEaseTime(this.mShiftTime + this.mEaseTime);
			if (this.mRelativeHiddenScale != Vector3.one || this.mRelativeHiddenPosition != Vector3.zero)
			{
				AnimationClip easeOutClip = SoldanexAnim.GetEasePosScaleClip(this.mTruePosition, this.mTruePosition + this.mRelativeHiddenPosition, this.mTrueScale, Vector3.Scale(this.mTrueScale, this.mRelativeHiddenScale), this.mShiftTime, this.mEaseTime);
				base.GetComponent<Animation>().AddClip(easeOutClip, "easeOut");
				base.GetComponent<Animation>().clip = easeOutClip;
				base.GetComponent<Animation>().Play("easeOut", PlayMode.StopAll);
			}
			if (this.mHiddenAlpha < 0.99f)
			{
				this.DelayTweenAlpha(base.gameObject, this.mEaseTime, this.mHiddenAlpha, this.mShiftTime);
			}
			this.mIsVisible = visible;
			this.mEaseEndTime = Time.time + this.mShiftTime + this.mEaseTime;
		}
		else if (!this.mIsVisible && visible)
		{
			// An ease shorter than one frame snaps straight to the true pose. For example, at 60
			// fps a total under about 0.0167 s snaps, and no ease time is reported.
			if (this.mShiftTime + this.mEaseTime < 1f / Application.targetFrameRate)
			{
				base.transform.localPosition = this.mTruePosition;
				base.transform.localScale = this.mTrueScale;
			}
			else
			{
				Global.gi().NotifyUIEaseTime(this.mShiftTime + this.mEaseTime);
				if (this.mRelativeHiddenScale != Vector3.one || this.mRelativeHiddenPosition != Vector3.zero)
				{
					AnimationClip easeInClip = SoldanexAnim.GetEasePosScaleClip(this.mTruePosition + this.mRelativeHiddenPosition, this.mTruePosition, Vector3.Scale(this.mTrueScale, this.mRelativeHiddenScale), this.mTrueScale, this.mShiftTime, this.mEaseTime);
					if (!base.gameObject.GetComponent<Animation>())
					{
						base.gameObject.AddComponent<Animation>();
					}
					base.GetComponent<Animation>().AddClip(easeInClip, "easeIn");
					base.GetComponent<Animation>().clip = easeInClip;
					base.GetComponent<Animation>().Play("easeIn", PlayMode.StopAll);
				}
			}
			// The alpha is restored in both branches, including the snap.
			if (this.mHiddenAlpha < 0.99f)
			{
				this.DelayTweenAlpha(base.gameObject, this.mEaseTime, this.mTrueAlpha, this.mShiftTime);
			}
			this.mIsVisible = visible;
			this.mEaseEndTime = Time.time + this.mShiftTime + this.mEaseTime;
		}
	}

	public virtual void SetVisible(bool visible)
	{
		this.SetVisibleOwn(visible);
	}

	/// <summary>
	/// SendMessage lets any child component that defines SaveTruePosition record its own pose too.
	/// </summary>
	public void SaveTruePosition()
	{
		this.mTruePosition = base.transform.localPosition;
		this.mTrueScale = base.transform.localScale;
		foreach (Transform child in base.transform)
		{
			child.gameObject.SendMessage("SaveTruePosition", SendMessageOptions.DontRequireReceiver);
		}
	}

	public virtual void SetHiddenPosition()
	{
		base.transform.localPosition = this.mTruePosition + this.mRelativeHiddenPosition;
		base.transform.localScale = Vector3.Scale(this.mTrueScale, this.mRelativeHiddenScale);
		this.mIsVisible = false;
		// Only a UIWidget or else a UIPanel is faded. With neither, mTrueAlpha keeps its default
		// of 1.
		if (this.mHiddenAlpha < 0.99f)
		{
			if (base.gameObject.GetComponent<UIWidget>())
			{
				this.mTrueAlpha = base.gameObject.GetComponent<UIWidget>().color.a;
				UIUtil.SetUIAlpha(base.gameObject, this.mHiddenAlpha);
			}
			else if (base.GetComponent<UIPanel>())
			{
				UIPanel component = base.GetComponent<UIPanel>();
				this.mTrueAlpha = component.alpha;
				component.alpha = this.mHiddenAlpha;
			}
		}
	}

	public virtual void OnHover(bool hover)
	{
		if (base.GetComponent<UIInput>())
		{
			base.gameObject.SendMessage("OnSelect", hover, SendMessageOptions.DontRequireReceiver);
			base.GetComponent<UIInput>().isSelected = hover;
		}
		Transform back = base.transform.FindChild("Back");
		if (back)
		{
			back.gameObject.SendMessage("MarkAsChanged", SendMessageOptions.DontRequireReceiver);
			// The hover scale is always taken from the scale saved in Awake, so repeated hovers
			// never compound.
			back.localScale = this.mBackTrueScale * ((!hover) ? 1f : 1.1f);
		}
		for (int i = 0; i < this.mHoverScaleBacks.Length; i++)
		{
			Transform hoverBack = this.mHoverScaleBacks[i];
			if (hoverBack)
			{
				hoverBack.gameObject.SendMessage("MarkAsChanged", SendMessageOptions.DontRequireReceiver);
				hoverBack.localScale = this.mHoverTrueScales[i] * ((!hover) ? 1f : 1.1f);
			}
		}
	}

	public virtual void OnControll()
	{
		if (base.GetComponent<UIInput>())
		{
			base.gameObject.SendMessage("OnInput", Input.inputString, SendMessageOptions.DontRequireReceiver);
		}
	}

	public void DelayTweenAlpha(GameObject go, float duration, float alpha, float delay)
	{
		// Stopping all coroutines cancels a pending delayed tween, so a fast hide-then-show cannot
		// apply the stale target. It also ends any WaitForEased loop running on this component.
		base.StopAllCoroutines();
		base.StartCoroutine(this.DelayTweenAlphaCoroutine(go, duration, alpha, delay));
	}

	public IEnumerator DelayTweenAlphaCoroutine(GameObject go, float duration, float alpha, float delay)
	{
		yield return new WaitForSeconds(delay);
		TweenAlpha.Begin(go, duration, alpha);
		yield break;
	}

	public void SetGrayOut(bool isGrayOut)
	{
		this.mIsGrayOut = isGrayOut;
	}

	public bool IsGrayOut()
	{
		return this.mIsGrayOut;
	}

	public void SetTrueScale(Vector3 scale)
	{
		this.mTrueScale = scale;
	}

	public bool IsEasing()
	{
		return Time.time < this.mEaseEndTime;
	}

	public Coroutine SetVisible_CR(bool isVisible)
	{
		// The ease is started first, so the returned coroutine waits against the new end time.
		this.SetVisible(isVisible);
		return this.WaitForEased();
	}

	public Coroutine WaitForEased()
	{
		return base.StartCoroutine(this.WaitForEased_IE());
	}

	private IEnumerator WaitForEased_IE()
	{
		while (this.IsEasing())
		{
			yield return new WaitForEndOfFrame();
		}
		yield break;
	}
}
