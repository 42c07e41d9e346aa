/*
 * Runs a first-launch setup sequence as a chain of steps (privilege code, quality, audio) and then
 * loads the "Opening" scene. mState records the current step, and each release of the decide
 * button starts the coroutine for the next step. Each coroutine hides the current step's widgets
 * and disables their colliders, waits for the OK button to ease out, and then shows the next
 * step's widgets. The popup callbacks write the chosen setting into Global's save data and bring
 * the OK button back. The privilege step checks a typed ID against an NCMB "privilege" record
 * before applying it.
 */
using UnityEngine;
using System.Collections;
using NCMB;

public class Seq1stPanel : MenuPanel {

	[SerializeField]
	private NGUIComponent[] mLangSelect;
	[SerializeField]
	private NGUIComponent[] mPlayAudio;
	
	[SerializeField]
	private NGUIComponent[] mQuality;
	
	[SerializeField]
	private NGUIComponent[] mPrivilege;
	
	[SerializeField]
	private NGUIComponent mOkButton;

	[SerializeField]
	private NGUIComponent mCanChange;

	[SerializeField]
	private UISprite mPrivilegeButtonBack;

	[SerializeField]
	private UILabel mPrivilegeButtonLabel;

	[SerializeField]
	private UILabel mOkLabel;
	[SerializeField]
	private UIInput mPrivilegeInput;


	/// <summary>
	/// While true, ChallengePrivilege starts no further query and plays the disable sound instead.
	/// </summary>
	private bool mIsPrivilegeChallenge;

	/// <summary>
	/// Picks which step-transition coroutine the next DecideButton release runs.
	/// </summary>
	private State mState;
	private enum State
	{
		Lang,
		Privilege,
		Quality,
		Audio,

		WaitNextScene,
		Size,
	}

	/// <summary>
	/// Looks up every child by a fixed path. If a path is absent, Find returns null and the
	/// GetComponent call throws. Each array groups the widgets that are shown and hidden together
	/// for one step.
	/// </summary>
	public override bool InitCacheField()
	{
		mOkButton = transform.Find("DecideButton").GetComponent<NGUIComponent>();
		mOkLabel = transform.Find("DecideButton/Label").GetComponent<UILabel>();
		mLangSelect = new NGUIComponent[2];
		mLangSelect[0] = transform.Find("Language").GetComponent<NGUIComponent>();
		mLangSelect[1] = transform.Find("LanguageHeader").GetComponent<NGUIComponent>();

		mPlayAudio = new NGUIComponent[2];
		mPlayAudio[0] = transform.Find("PlayAudio").GetComponent<NGUIComponent>();
		mPlayAudio[1] = transform.Find("PlayAudioHeader").GetComponent<NGUIComponent>();

		mQuality = new NGUIComponent[2];
		mQuality[0] = transform.Find("Quality").GetComponent<NGUIComponent>();
		mQuality[1] = transform.Find("QualityHeader").GetComponent<NGUIComponent>();

		mCanChange = transform.Find("CanChange").GetComponent<NGUIComponent>();

		mPrivilege = new NGUIComponent[3];
		mPrivilege[0] = transform.Find("PrivilegeHeader").GetComponent<NGUIComponent>();
		mPrivilege[1] = transform.Find("PrivilegeInput").GetComponent<NGUIComponent>();
		mPrivilege[2] = transform.Find("PrivilegeApply").GetComponent<NGUIComponent>();
		mPrivilegeButtonBack = transform.Find("PrivilegeApply/Back").GetComponent<UISprite>();
		mPrivilegeButtonLabel = transform.Find("PrivilegeApply/Label").GetComponent<UILabel>();
		mPrivilegeInput = transform.Find("PrivilegeInput").GetComponent<UIInput>();

		return true;
	}

	// Use this for initialization
	protected override void Awake () {
		base.Awake();
		mState = State.Lang;
	}

	/// <summary>
	/// Moves straight to the privilege step, so the Lang state set in Awake lasts only until the
	/// first frame.
	/// </summary>
	private void Start()
	{
		StartCoroutine(ChangeToPrivilege_IE());
	}

	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Acts only on release. WaitNextScene and Size have no branch, so presses after the final step
	/// do nothing. PrivilegeApply is handled in any state.
	/// </summary>
	public override void OnPress(GameObject button, bool isPress)
	{
		if(!isPress)
		{
			if(button.name == "DecideButton")
			{
				if(mState == State.Lang)
				{
					StartCoroutine(ChangeToPrivilege_IE());
				}
				else if(mState == State.Privilege)
				{
					StartCoroutine(ChangeToQuality_IE());
				}
				else if(mState == State.Quality)
				{
					StartCoroutine(ChangeToAudio_IE());
				}
				else if(mState == State.Audio)
				{
					StartCoroutine(ChangeNextScene_IE());
				}
			}
			if(button.name == "PrivilegeApply")
			{
				ChallengePrivilege();
			}
		}
	}

	// 特権画面へ移行
	public IEnumerator ChangeToPrivilege_IE()
	{
		mState = State.Privilege;

		mOkButton.SetVisible(false);
		SetPrivilegeButtonEnable(false);

		foreach(var cmp in mLangSelect)
		{
			cmp.SetVisible(false);
			var col = cmp.GetComponent<BoxCollider2D>();
			if(col)
			{col.enabled = false;}
		}

		yield return mOkButton.WaitForEased();

		mOkLabel.text = LC.Label("Privilege_Skip");

		foreach(var cmp in mPrivilege)
		{
			cmp.SetVisible(true);
		}

		mOkButton.SetVisible(true);
	}

	// 画質設定画面へ移行
	public IEnumerator ChangeToQuality_IE()
	{
		mState = State.Quality;
		mOkButton.SetVisible(false);

		mOkLabel.text = LC.Common("OK");

		foreach(var comp in mPrivilege)
		{
			comp.SetVisible(false);

			var col = comp.GetComponent<BoxCollider2D>();
			if(col)
			{col.enabled = false;}
		}

		yield return mOkButton.WaitForEased();


		foreach(var cmp in mQuality)
		{
			cmp.SetVisible(true);
		}

	}

	// 音せってい画面へ移行
	public IEnumerator ChangeToAudio_IE()
	{
		mState = State.Audio;
		mOkButton.SetVisible(false);
		foreach(var comp in mQuality)
		{
			comp.SetVisible(false);
			var col = comp.GetComponent<BoxCollider2D>();
			if(col)
			{col.enabled = false;}
		}

		yield return mOkButton.WaitForEased();


		foreach(var comp in mPlayAudio)
		{
			comp.SetVisible(true);
		}
	}

	// こっから次のシーンへ移行
	public IEnumerator ChangeNextScene_IE()
	{
		mState = State.WaitNextScene;
		mOkButton.SetVisible(false);
		yield return mOkButton.WaitForEased();
		Global.gi().saveData.mIsSeq1stDone = true;	// 完了としてフラグを立てる
		Global.gi().MyLoadLevel("Opening",60,120);
	}

	// デフォルトの言語設定から、指定言語へ変更
	public void OnLanguageChanged(GameObject popupGo)
	{
		var popup = popupGo.GetComponent<UIPopupList>();
		int idx = popup.items.IndexOf(popup.value);
		if(popup.isOpen)
		{
			Global.gi().TryChangeLanguage((eLanguage)idx);
			mOkButton.SetVisible(true);
		}
		else
		{
			var label = popup.transform.Find("Label").GetComponent<UILabel>();
			label.text = " ---- ";
		}
	}

	public void OnPlayAudioChanged(GameObject popupGo)
	{
		var popup = popupGo.GetComponent<UIPopupList>();
		int idx = popup.items.IndexOf(popup.value);
		if(popup.isOpen)
		{
			// The first item (index 0) turns audio on and every other item turns it off. The mixer
			// is updated at once, so the choice is heard immediately.
			Global.gi().saveData.mSettings.playAudio_ = idx == 0;
			AudioManager.gi().ApplySettingsToMixer();
			mOkButton.SetVisible(true);
		}
		else
		{
			var label = popup.transform.Find("Label").GetComponent<UILabel>();
			label.text = " ---- ";
		}
	}

	public void OnQualityChanged(GameObject popupGo)
	{
		var popup = popupGo.GetComponent<UIPopupList>();
		int idx = popup.items.IndexOf(popup.value);

		if(popup.isOpen)
		{
			Global.gi().saveData.mSettings.SetQualityLevelIdx(idx);
			Global.gi().ApplyQualitySettings();
			mOkButton.SetVisible(true);
		}
		else
		{
			var label = popup.transform.Find("Label").GetComponent<UILabel>();
			label.text = " ---- ";
		}
	}

	


	// 特権のボタンのアクティブ設定
	private void SetPrivilegeButtonEnable(bool isEnable)
	{
		Kui.SetButtonEnable(isEnable,mPrivilegeButtonLabel,mPrivilegeButtonBack);
	}
	
	// 特権の入力値の検証をし、UIの反映
	public void OnValueChangedPrivilege()
	{
		string privStr = mPrivilegeInput.value;

		bool isValid = Privilege.IsValidPrivilegeId(privStr);
		SetPrivilegeButtonEnable(isValid);
	}

	// 特権の認証を行う
	private void ChallengePrivilege()
	{
		if(!mIsPrivilegeChallenge && IsValidPrivilegeId())
		{
			AudioManager.gi().PlayDecideSE();
			string privUuid = mPrivilegeInput.value;
			mIsPrivilegeChallenge = true;

			var query = new NCMBQuery<NCMBObject>("privilege");
			query.WhereEqualTo("privilege_id",privUuid);
			query.Find((objList,e)=>{
				if(e != null){
					// 例外処理
					var dialog = Global.gi().GetDialogPanel();
					string errMsg;
					// Known NCMB errors map to a localized message key. Unknown errors show the
					// raw server message and are logged with their code.
					bool isHandled = SoldanexException.TryHandleNcmbException(e,out errMsg);
					if(isHandled)
					{
						dialog.StartDialog(LC.Label(errMsg));
					}
					else
					{
						dialog.StartDialog(e.ErrorMessage);
						Debug.LogErrorFormat("Error. Code:{0}, Message:{1}",e.ErrorCode,e.ErrorMessage);
					}
				}else{
					// 検索成功時の処理
					var dialog = Global.gi().GetDialogPanel();

					if(objList.Count == 0)
					{
						dialog.StartDialog(LC.Label("Privilege_Invalid"));		// 無効なIDです。
					}
					else
					{
						// Only the first match is examined. The cast throws if "is_used" is not
						// stored as a boolean.
						var obj = objList[0];
						bool isUsed = (bool)obj["is_used"];
						if(isUsed)
						{
							dialog.StartDialog(LC.Label("Privilege_Used"));		// そのIDは既に使用されています。
						}
						else
						{
							dialog.StartDialog(LC.Label("Privilege_Ok"));		// そのIDを確認できました。
							Global.gi().ApplyPrivilege();

							Global.gi().Save();

							// Marking the record used stops the same ID from being accepted again
							// on a later attempt.
							obj["is_used"] = true;
							obj.SaveAsync();
							StartCoroutine(ChangeToQuality_IE());
						}
					}
				}
			});
			mIsPrivilegeChallenge = false;
		}
		else
		{
			AudioManager.gi().PlayDisableSE();
		}
	}

	// 入力された特権が格式を満たしているか
	private bool IsValidPrivilegeId()
	{
		string privStr = mPrivilegeInput.value;
		return Privilege.IsValidPrivilegeId(privStr);
	}

	/// <summary>
	/// Changes visibility only and leaves the colliders as they are.
	/// </summary>
	private void SetLangVisible(bool visible)
	{
		foreach(var cmp in mLangSelect)
		{
			cmp.SetVisible(visible);

		}
	}
}
