/*
 * Base class for UI button event receivers; the press, hold, hover and tooltip handlers do nothing
 * by default.
 */
using UnityEngine;

public abstract class IOnGUIReceiver : TransCacheBehaviour
{
	public virtual void OnPress(GameObject button, bool isPress)
	{
	}

	public virtual void OnHold(GameObject button)
	{
	}

	public virtual void OnHover(GameObject button, bool isOver)
	{
	}

	public virtual void OnTooltip(GameObject button, bool show)
	{
	}
}
