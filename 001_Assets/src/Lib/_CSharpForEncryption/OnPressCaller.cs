/*
 * Forwards press, hover and tooltip events from an NGUI widget to mpReceiver, and lets a shortcut
 * key stand in for a press and hover. With mIsUseHold set, the press state is kept and OnHold is
 * sent every frame while it is held.
 */
using UnityEngine;

public class OnPressCaller : NGUIComponent
{
	public KeyCode	mShortCutKey;
	public IOnGUIReceiver mpReceiver;
	public bool mIsUseHold = false;
	private bool mIsHold = false;

	void Update()
	{
		if( mShortCutKey != KeyCode.None) {
			if( Input.GetKeyDown( mShortCutKey)) {
				OnPress( true);
				OnHover( true);
			} else if( Input.GetKeyUp( mShortCutKey)) {
				OnPress( false);
				OnHover( false);
			}
		}
		if( mIsUseHold && mIsHold && mpReceiver != null) {
			mpReceiver.OnHold( gameObject);
		}
	}

	void OnPress(bool isPressed)
	{
		if (enabled)
		{
			bool	is_used = false;
			if( mIsUseHold)
			{
				mIsHold = isPressed;
				is_used = true;
			}
			if( mpReceiver)
			{
				mpReceiver.OnPress(gameObject, isPressed);
				is_used = true;
			}
			// A press taken by hold tracking or by the receiver calls SetTouchDownUsed; otherwise
			// only a warning is logged.
			if(is_used)
			{
				MyInput.gi().SetTouchDownUsed();			
			}else{
				Debug.LogWarning( "OnPress:" + isPressed + " is not used.", this);
			}
		}
	}

	public  override void  OnHover(bool isHovered)
	{
		if (enabled)
		{
			base.OnHover(isHovered);
			if( mpReceiver != null)
			{
				mpReceiver.OnHover(gameObject, isHovered);
			}
		}
	}

	void OnTooltip(bool show)
	{
		if (enabled && mpReceiver != null)
		{
			mpReceiver.OnTooltip(gameObject, show);
		}
	}
}
