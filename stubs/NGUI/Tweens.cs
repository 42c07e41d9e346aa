// Stand-in for NGUI's tweens, which cannot run here: TweenAlpha / TweenColor move a widget's (or panel's) alpha or colour to the target over the duration, a step each frame, then stop.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	float mDuration;
	float mTime;

	protected abstract void Sample(float factor);

	protected void Restart(float duration)
	{
		mDuration = duration;
		mTime = 0f;
		enabled = duration > 0f;
		if (duration <= 0f)
		{
			Sample(1f);
		}
	}

	protected void Update()
	{
		mTime += Time.deltaTime;
		float f = Mathf.Clamp01(mTime / mDuration);
		Sample(f);
		if (f >= 1f)
		{
			enabled = false;
		}
	}
}

public class TweenAlpha : UITweener
{
	UIWidget mWidget;
	UIPanel mPanel;
	float mFrom;
	float mTo;

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha t = go.GetComponent<TweenAlpha>();
		if (t == null)
		{
			t = go.AddComponent<TweenAlpha>();
			t.mWidget = go.GetComponent<UIWidget>();
			t.mPanel = go.GetComponent<UIPanel>();
		}
		t.mFrom = t.mWidget != null ? t.mWidget.alpha : t.mPanel != null ? t.mPanel.alpha : 1f;
		t.mTo = alpha;
		t.Restart(duration);
		return t;
	}

	protected override void Sample(float factor)
	{
		float a = mFrom + (mTo - mFrom) * factor;
		if (mWidget != null)
		{
			mWidget.alpha = a;
		}
		else if (mPanel != null)
		{
			mPanel.alpha = a;
		}
	}
}

public class TweenColor : UITweener
{
	UIWidget mWidget;
	Color mFrom;
	Color mTo;

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor t = go.GetComponent<TweenColor>();
		if (t == null)
		{
			t = go.AddComponent<TweenColor>();
			t.mWidget = go.GetComponent<UIWidget>();
		}
		t.mFrom = t.mWidget != null ? t.mWidget.color : color;
		t.mTo = color;
		t.Restart(duration);
		return t;
	}

	protected override void Sample(float f)
	{
		if (mWidget != null)
		{
			mWidget.color = new Color(mFrom.r + (mTo.r - mFrom.r) * f, mFrom.g + (mTo.g - mFrom.g) * f,
				mFrom.b + (mTo.b - mFrom.b) * f, mFrom.a + (mTo.a - mFrom.a) * f);
		}
	}
}
