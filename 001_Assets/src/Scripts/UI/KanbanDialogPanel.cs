/*
 * Shows the panel and keeps a coroutine waiting until any button is released, then hides the
 * panel. Callers yield on StartDialog to block until the dialog is dismissed.
 */
using UnityEngine;
using System.Collections;


public class KanbanDialogPanel : MenuPanel
{
	bool mIsYeild;

	// Use this for initialization
	protected override void Awake()
	{
		base.Awake();
	}
	void Start()
	{
	}

	public bool IsYield()
	{
		return this.mIsYeild;
	}

	public IEnumerator  StartDialog()
	{
		this.mIsYeild = true;
		this.SetVisible(true);
		while( this.mIsYeild ) {
			yield return new WaitForEndOfFrame();
		}
		SetVisible(false);
	}

	// Update is called once per frame
	void Update()
	{
	}

	public override void OnPress(GameObject button, bool isPress)
	{
		// Acts on release only, and every button dismisses the dialog.
		if( !isPress ) {
			AudioManager.gi().PlayCancelSE();
			this.mIsYeild = false;
		}
	}

	public void SetupAsKanban()
	{
		this.transform.Find("Message").gameObject.SetActive(true);
	}
}
