/*
 * Collection menu panel that shows owned/total counts for three museum categories, each with a
 * completion icon, and opens the matching museum panel when its button is released. Opening a
 * museum hides this panel's child controls and runs the museum's selection coroutine to its end.
 * It then hides and deactivates the museum and restores the controls. mCurrentPanel tracks the
 * open museum so that hiding this panel can cut it short. Child widgets and sibling panels are
 * looked up by fixed names under this transform and its parent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CollectionPanel : MenuPanel {

	#region FIELD
	
	[SerializeField]
	private List<NGUIComponent> mChilds;

	[SerializeField]
	private UILabel mPapyrusCompLabel;
	[SerializeField]
	private UILabel mKanbanCompLabel;
	[SerializeField]
	private UILabel mMovieCompLabel;

	[SerializeField]
	private UISprite mPapyrusCompIcon;
	[SerializeField]
	private UISprite mKanbanCompIcon;
	[SerializeField]
	private UISprite mMovieCompIcon;

	[SerializeField]
	private YieldSelectPanel mPapyrusPanel;
	[SerializeField]
	private YieldSelectPanel mKanbanPanel;
	[SerializeField]
	private YieldSelectPanel mMoviePanel;
	[SerializeField]
	private YesNoDialogPanel mYesNoPanel;

	private YieldSelectPanel mCurrentPanel;
	
	#endregion

	#region MONOBEHAVIOUR
	/// <summary>
	/// Fills the serialized references by hierarchy name, so the paths below must match the scene.
	/// mChilds gets only direct children that carry an NGUIComponent; these are the controls
	/// toggled together by SetControllEnable.
	/// </summary>
	public override bool InitCacheField() {
		mChilds = new List<NGUIComponent> ();
		foreach (Transform childTrans in transform) {
			NGUIComponent comp = childTrans.GetComponent<NGUIComponent>();
			if (comp) {
				mChilds.Add(comp);
			}
		}
		
		mPapyrusPanel = transform.parent.Find ("PapyrusMuseumPanel").GetComponent<YieldSelectPanel> ();
		mKanbanPanel = transform.parent.Find ("KanbanMuseumPanel").GetComponent<YieldSelectPanel> ();
		mMoviePanel = transform.parent.Find ("MovieMuseumPanel").GetComponent<YieldSelectPanel> ();
		
		mPapyrusCompIcon = transform.Find ("PapyrusButton/CompIcon").GetComponent<UISprite> ();
		mKanbanCompIcon = transform.Find ("KanbanButton/CompIcon").GetComponent<UISprite> ();
		mMovieCompIcon = transform.Find ("MovieButton/CompIcon").GetComponent<UISprite> ();
		
		mPapyrusCompLabel = transform.Find ("PapyrusButton/CompLabel").GetComponent<UILabel> ();
		mKanbanCompLabel = transform.Find ("KanbanButton/CompLabel").GetComponent<UILabel> ();
		mMovieCompLabel = transform.Find ("MovieButton/CompLabel").GetComponent<UILabel> ();

		mYesNoPanel = transform.parent.Find ("YesNoDialogPanel").GetComponent<YesNoDialogPanel> ();

		return true;
	}
	
	/// <summary>
	/// Counts are read once here. The completion icon shows only when the count equals the total.
	/// For example, 7 of 10 papyrus shows "7/10" with the icon hidden.
	/// </summary>
	protected override void Awake () {
		base.Awake ();

		int papyrusComp = Global.gi().CalcPapyrusHasCount ();
		int papyrusNum = Papyrus.GetPapyrusTotalSize ();
		mPapyrusCompLabel.text = string.Format ("{0}/{1}", papyrusComp, papyrusNum);
		mPapyrusCompIcon.gameObject.SetActive (papyrusComp == papyrusNum);

		int kanbanComp = Global.gi ().CalcKanbanHasCount ();
		int kanbanNum = Global.gi().GetKanbanNum();
		mKanbanCompLabel.text = string.Format ("{0}/{1}", kanbanComp, kanbanNum);
		mKanbanCompIcon.gameObject.SetActive (kanbanComp == kanbanNum);

		int movieComp = Global.gi().CalcMovieViewNum();
		int movieNum = Global.gi ().GetMovieNum();
		mMovieCompLabel.text = string.Format ("{0}/{1}", movieComp, movieNum);
		mMovieCompIcon.gameObject.SetActive (movieComp == movieNum);
	}

	public override void OnControllVisible (bool visible)
	{
		base.OnControllVisible (visible);
		// Hiding while a museum is open stops that museum's coroutines, hides it and clears
		// mCurrentPanel. Becoming visible re-shows all child controls.
		if (visible == false && mCurrentPanel != null) {
			mCurrentPanel.StopAllCoroutines();
			mCurrentPanel.SetVisible(false);
			mCurrentPanel = null;
		} else if (visible) {
			SetControllEnable (true);
		}
	}

	private void SetControllEnable(bool enable) {
		foreach (NGUIComponent comp in mChilds) {
			comp.SetVisible(enable);
		}
	}

	#endregion

	public override void OnPress (GameObject button, bool isPress)
	{
		// Acts on release only, and only while nguiPanelManager.IsVisible() is true. Buttons are
		// told apart by GameObject name.
		if (isPress == false && nguiPanelManager.IsVisible()) {
			if (button.name == "PapyrusButton") {
				AudioManager.gi().PlayDecideSE();
				StartCoroutine(ViewMuseum(mPapyrusPanel));
			} else if (button.name == "KanbanButton") {
				AudioManager.gi().PlayDecideSE ();
				StartCoroutine(ViewMuseum(mKanbanPanel));
			} else if (button.name == "MovieButton") {
				AudioManager.gi ().PlayDecideSE ();
				StartCoroutine(ViewMuseum(mMoviePanel));
			} else if (button.name == "ShareButton") {
				AudioManager.gi().PlayDecideSE();
				Global.gi().ShareCollection();
			} else {
				Debug.LogWarning("Unnkown button: " + button.name);
			}
		}
	}

	/// <summary>
	/// Order matters. mCurrentPanel is set and the controls are hidden before the 0.2 s wait, so a
	/// hide during the wait can still close this museum. The museum is activated before StartSelect
	/// runs and deactivated only after its hide coroutine finishes.
	/// </summary>
	private IEnumerator ViewMuseum(YieldSelectPanel museum) {
		mCurrentPanel = museum;
		SetControllEnable (false);

		yield return Global.gi ().WaitForSeconds (0.2f);
		museum.gameObject.SetActive (true);
		yield return museum.StartCoroutine( museum.StartSelect() );
		yield return museum.SetVisible_CR (false);
		museum.gameObject.SetActive (false);

		SetControllEnable (true);
		mCurrentPanel = null;
	}

	/// <summary>
	/// Shows the yes/no dialog with the localized confirmation text and shares only on yes. In both
	/// branches it waits for the dialog to hide, then deactivates it.
	/// </summary>
	private IEnumerator ConfirmAndShare_IE() {
		mYesNoPanel.gameObject.SetActive (true);
		yield return mYesNoPanel.StartDialog (LC.Label ("Collection_ShareConfirm"));
		if (mYesNoPanel.IsYes ()) {
			Global.gi().ShareCollection();
			yield return mYesNoPanel.SetVisible_CR(false);
			mYesNoPanel.gameObject.SetActive(false);
		} else {
			yield return mYesNoPanel.SetVisible_CR(false);
			mYesNoPanel.gameObject.SetActive(false);
		}
	}
}
