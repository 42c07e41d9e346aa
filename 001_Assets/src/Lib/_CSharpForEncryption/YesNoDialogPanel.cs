/*
 * Shows a yes/no dialog: its message and button texts are set, then a coroutine makes the panel
 * visible and waits until a Yes or No button release is reported. Callers yield on the returned
 * Coroutine and then read IsYes, while IsYield stays true as long as the dialog awaits an answer.
 * The one-argument form uses the Common_Yes and Common_No labels.
 */
using UnityEngine;
using System.Collections;

public class YesNoDialogPanel : MenuPanel
{
	bool		mIsYeild = false;
	bool		mIsAnswerYes = false;
    
	[SerializeField]
	UILabel		mLabelMessage;
	[SerializeField]
	UILabel		mLabelYes;
	[SerializeField]
	UILabel		mLabelNo;

	protected override void Awake()
	{
		base.Awake();
	}
	
	// Use this for initialization
	void Start ()
	{
	}
	
	public bool IsYield() {return mIsYeild;}
	public bool IsYes() {return mIsAnswerYes;}

	public virtual Coroutine StartDialog(string message)
	{
		return StartDialogImpl( message);
	}

	public virtual Coroutine StartDialog(string message, string labelYes, string labelNo)
	{
		return StartDialogImpl( message, labelYes, labelNo);
	}

	protected Coroutine StartDialogImpl(string message)
	{
        return StartDialogImpl( message, LC.Label("Common_Yes"), LC.Label("Common_No"));
    }

	protected Coroutine StartDialogImpl(string message, string labelYes, string labelNo)
	{
		mLabelMessage.text = message;
		mLabelNo.text = labelNo;
		mLabelYes.text = labelYes;
		
		return	StartCoroutine( StartDialogCR());
	}
	protected  IEnumerator  StartDialogCR()
	{
		SetVisible( true);
		mIsYeild = true;
		// Polls once per frame; the wait ends only when OnPress clears mIsYeild.
		while( mIsYeild)
		{
			yield return	new WaitForEndOfFrame();
		}
	}
	public  override void  OnPress(GameObject button, bool isPress)
	{
		// Acts only on release while the panel is visible, and matches the buttons by GameObject
		// name.
		if(!isPress && nguiPanelManager.IsVisible())
		{
			if( button.name == "Yes")
			{
				AudioManager.gi().PlayDecideSE();
				mIsAnswerYes = true;
				mIsYeild = false;
			}else if( button.name == "No") {
				AudioManager.gi().PlayCancelSE();
				mIsAnswerYes = false;
				mIsYeild = false;
			}
		}
	}
    public override bool InitCacheField()
    {
        mLabelMessage = transform.Find( "Message/Label").GetComponent<UILabel>();
        mLabelYes     = transform.Find( "Yes/Label").GetComponent<UILabel>();
        mLabelNo      = transform.Find( "No/Label").GetComponent<UILabel>();
        return true;
    }
}
