/*
 * Base class for menu panels that sit beside an NGUIPanelManager on the same GameObject and hand
 * visibility changes to it. When a MenuPanel is present, the manager defers its own setup, so
 * Awake here calls the manager's LateAwake. SetVisible_CR lets a coroutine wait until the
 * manager's ease has finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class MenuPanel : IOnGUIReceiver
{
	private NGUIPanelManager mSelfNGUIPanelManager;

	protected bool mIsUseSafeBlack = true;

	public NGUIPanelManager nguiPanelManager
	{
		get
		{
			if (this.mSelfNGUIPanelManager == null)
			{
				this.mSelfNGUIPanelManager = base.GetComponent<NGUIPanelManager>();
			}
			return this.mSelfNGUIPanelManager;
		}
	}

	protected virtual void Awake()
	{
		NGUIPanelManager component = base.GetComponent<NGUIPanelManager>();
		if (component)
		{
			component.LateAwake();
		}
	}

	public void SetIsControllable(bool controllable)
	{
		base.GetComponent<NGUIPanelManager>().mIsControllable = controllable;
	}

	public Coroutine SetVisible_CR(bool visible)
	{
		return base.StartCoroutine(this.SetVisible_IE(visible));
	}

	private IEnumerator SetVisible_IE(bool visible)
	{
		this.SetVisible(visible);
		// Checks once per frame until the manager's recorded ease end time has passed.
		while (this.nguiPanelManager.IsEasing())
		{
			yield return new WaitForEndOfFrame();
		}
		yield break;
	}

	public virtual void SetVisible(bool visible)
	{
		this.nguiPanelManager.SetVisible(visible);
	}

	public virtual void OnControllVisible(bool visible)
	{
	}

	public override void OnPress(GameObject button, bool isPress)
	{
	}

	public override void OnHover(GameObject button, bool isOver)
	{
	}

	public override void OnTooltip(GameObject button, bool show)
	{
	}
}
