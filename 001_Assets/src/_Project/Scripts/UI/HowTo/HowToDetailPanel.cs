/*
 * Shows a how-to entry as a waiting panel: StartDialog fills the header, body text and icon from a
 * tutorial item, then returns a coroutine that keeps running until a release on the Close button
 * clears the wait flag.
 */
using UnityEngine;
using System.Collections;


public class HowToDetailPanel : MenuPanel
{
	bool mIsYeild;
	[SerializeField] UILabel mLabel;
	[SerializeField] UILabel mHeader;
	[SerializeField] UISprite mSprite0;



	public override bool InitCacheField()
	{
		base.InitCacheField();
		this.mSprite0 = this.transform.Find( "Sprite0" ).GetComponent<UISprite>();
		this.mLabel		= this.transform.Find( "Label" ).GetComponent<UILabel>();
		this.mHeader	= this.transform.Find( "Header" ).GetComponent<UILabel>();
		
		return true;
	}



	public bool IsYield()
	{
		return this.mIsYeild;
	}

	public virtual Coroutine StartDialog(TutorialItem item )
	{
		string sprite	= TutorialPanel.gi().GetTutorialIcon(item);
		string name		= TutorialPanel.gi().GetTutorialName(item);

		string headerKey = name + "_Header";
		string labelKey = name + "_Label";

		this.mLabel.text = LC.Label( labelKey );
		this.mHeader.text = LC.Label( headerKey );

		this.mSprite0.spriteName = sprite;
		// Puts the icon just left of the header's half-width; e.g. header width 200 and sprite
		// width 40 give x = -100 - 20 - 3 = -123.
		this.mSprite0.transform.localPosition = new Vector3( -this.mHeader.width/2 - this.mSprite0.width/2 - 3 , this.mSprite0.transform.localPosition.y, this.mSprite0.transform.localPosition.z);

		return StartCoroutine( StartDialogCR() );
	}
	protected IEnumerator  StartDialogCR()
	{
		this.SetVisible(true);
		this.mIsYeild = true;
		while( this.mIsYeild ) {
			yield return new WaitForEndOfFrame();
		}
	}

	public override void OnPress(GameObject button, bool isPress)
	{
		// Acts only on release, and only while the panel manager reports the panel visible.
		if( !isPress && this.nguiPanelManager.IsVisible() ) {
			if( button.name == "Close" ) {
				AudioManager.gi().PlayCancelSE();
				this.mIsYeild = false;
			}
		}
	}
}
