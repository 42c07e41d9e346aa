/*
 * Panel that shows a saving indicator. StartSaving restarts a 30-frame coroutine that shows the
 * save icon and label, rotates the icon each frame, then hides both. instance is set in Awake, so
 * gi() returns null before any FPSPanel has woken.
 */
using UnityEngine;
using System.Collections;

public class FPSPanel : MenuPanel {
	
	[SerializeField]
	private UILabel mSaveLabel;
	[SerializeField]
	private UISprite mSaveIcon;

	public static FPSPanel instance;
	
	public static FPSPanel gi() {
		return instance;
	}
	
	public override bool InitCacheField() {
		mSaveIcon = transform.Find("SaveIcon").GetComponent<UISprite>();
		mSaveLabel = transform.Find("SaveLabel").GetComponent<UILabel>();
		return true;
	}
	
	protected override void Awake () {
		base.Awake ();
		instance = this;
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void StartSaving() {
		// Stopping first means a second call restarts the 30 frames rather than running two loops
		// on the same icon.
		StopAllCoroutines ();
		StartCoroutine (StartSaving_IE ());
	}
	
	private IEnumerator StartSaving_IE() {
		mSaveIcon.gameObject.SetActive (true);
		mSaveLabel.gameObject.SetActive (true);
		for (int i = 0; i < 30; ++i) {
			int T = 30;
			// The angle is driven by Time.frameCount, not the loop index, through
			// SoldanexMath.ModuleRate with period T.
			mSaveIcon.transform.rotation = Quaternion.Euler (new Vector3 (0f, 0f, 360f * SoldanexMath.ModuleRate (Time.frameCount, T)));
			yield return new WaitForEndOfFrame ();
		}
		mSaveIcon.gameObject.SetActive (false);
		mSaveLabel.gameObject.SetActive (false);
	}	
}
