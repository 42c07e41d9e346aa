/*
 * Shows a message panel and keeps a coroutine running until the Close button is released, so a
 * caller can yield on StartDialog to wait for dismissal.
 */
using UnityEngine;
using System.Collections;

public class DialogPanel :MenuPanel
{
	/// <summary>
	/// Set when a dialog starts and cleared by Close; the coroutine polls it every frame.
	/// </summary>
	private bool  mIsYeild;
	[SerializeField]
	UILabel mMessageLabel;

	public override bool InitCacheField ()
	{
		mMessageLabel	= this.transform.Find( "MessageLabel" ).GetComponent<UILabel>();
		return true;
	}

	protected override void  Awake ()
	{
		base.Awake();
	}

	// Use this for initialization
	void Start ()
	{
	}

	public bool IsYield()
	{
		return mIsYeild;
	}

    /// <summary>
    /// ダイアログを開始する
    /// </summary>
    /// <returns>The dialog.</returns>
    /// <param name="msg">Message.</param>
	public Coroutine StartDialog(string msg)
	{
		// Returning the Coroutine lets callers write yield return StartDialog(msg) and resume
		// after the panel hides.
		return StartCoroutine(StartDialog_IE( msg));
	}

	public IEnumerator StartDialog_IE(string msg)
	{
		if ( !string.IsNullOrEmpty( msg)) {
				mMessageLabel.text	= msg;
		}else{
			// The dialog still opens, showing whatever text the label already held.
			Debug.LogError( "msg is NullOrEmpty.",this);
		}
		
		mIsYeild = true;
		SetVisible( true);
		//終わるのを待つ
		while ( mIsYeild) {
			yield return new WaitForEndOfFrame();			
		}
		SetVisible( false);
	}

	// Update is called once per frame
	void Update ()
	{
	}

	public override void OnPress( GameObject button ,bool isPress )
	{
		// Acts only on release, not on press-down.
		if (!isPress) {
			if( button.name == "Close") {
					AudioManager.gi().PlayCancelSE();
					//閉じる
					mIsYeild	= false;

			} else {
				Debug.LogWarning ( "Unexpected");
			}
		}
	}
}
