/*
 * Shows the stored settings in a toggle, three sliders and a language popup. The widget callbacks
 * write each change straight back into Global's save data and apply it to the audio mixer or
 * quality settings at once. The save is written to storage when the panel is hidden. The Credit
 * and SetDefault buttons run coroutines that show a dialog and wait for it to finish.
 */
using UnityEngine;
using System.Collections;

public partial class SettingsPanel : MenuPanel
{
	[SerializeField]
	private UISlider mSeVolume;
	[SerializeField]
	private UISlider mBgmVolume;
	[SerializeField]
	private UISlider mQualityLevel;
	
	[SerializeField]
	private UILabel mSeLabel;
	[SerializeField]
	private UILabel mBgmLabel;
	[SerializeField]
	private UILabel mQualityLabel;

	[SerializeField]
	private UIWidget mSeThumb;
	[SerializeField]
	private UIWidget mBgmThumb;
	[SerializeField]
	private UIWidget mQualityThumb;

	[SerializeField]
	private UIToggle mPlayAudio;
	
	[SerializeField]
	private UIPopupList mLanguage;

	[SerializeField]
	private DialogPanel mCreditDialog;

	[SerializeField]
	private YesNoDialogPanel mYesNoPanel;

	[SerializeField]
	private Transform mLangHeader;

	
	public override bool InitCacheField()
	{
		mPlayAudio = transform.Find("PlayAudio").GetComponent<UIToggle>();
		mSeVolume = transform.Find("SeSlider").GetComponent<UISlider>();
		mBgmVolume = transform.Find("BgmSlider").GetComponent<UISlider>();
		mQualityLevel = transform.Find("QualitySlider").GetComponent<UISlider>();
		mSeLabel = transform.Find("SeSlider/Label").GetComponent<UILabel>();
		mBgmLabel = transform.Find("BgmSlider/Label").GetComponent<UILabel>();
		mQualityLabel = transform.Find("QualitySlider/Label").GetComponent<UILabel>();
		
		mSeThumb = transform.Find("SeSlider/Thumb").GetComponent<UIWidget>();
		mBgmThumb = transform.Find("BgmSlider/Thumb").GetComponent<UIWidget>();
		mQualityThumb = transform.Find("QualitySlider/Thumb").GetComponent<UIWidget>();

		// Both dialogs are looked up as siblings under the panel's parent, not as its children.
		mCreditDialog = transform.parent.Find("CreditDialogPanel").GetComponent<DialogPanel>();
		mYesNoPanel = transform.parent.Find("YesNoDialogPanel").GetComponent<YesNoDialogPanel>();

		mLanguage = transform.Find("Language").GetComponent<UIPopupList>();

		mLangHeader = transform.Find("LanguageHeader");

		return true;
	}	
	
	// Use this for initialization
	protected override void Awake ()
	{
		base.Awake();
		ApplySaveToView();
		mLangHeader.gameObject.SetActive(false);
		mLanguage.gameObject.SetActive(false);
	}

	/// <summary>
	/// Volumes are divided by cVolumeMax to give the slider's 0–1 range, the reverse of the scaling
	/// in OnSeValueChanged and OnBgmValueChanged.
	/// </summary>
	private void ApplySaveToView()
	{
		var s = Global.gi().saveData.mSettings;
		mPlayAudio.value = mPlayAudio.startsActive = s.playAudio_;
		mBgmVolume.value = s.bgmVolume_ / Settings.cVolumeMax;
		mSeVolume.value = s.seVolume_ / Settings.cVolumeMax;
		mQualityLevel.value = s.GetQualityLevelRate();
	}
	
	void Start () {

	}

	// Update is called once per frame
	void Update () {
	
	}
	/// <summary>
	/// Hiding the panel is the point where changes made here are written to storage.
	/// </summary>
	public override void OnControllVisible(bool visible)
	{
		base.OnControllVisible(visible);
		if(!visible)
		{
			Global.gi().Save();
		}
	}

	public override void OnPress(GameObject button, bool isPress)
	{
		// Buttons react only on release and only while the panel manager reports the panel
		// visible.
		if(!isPress && nguiPanelManager.IsVisible())
		{
			if(button.name == "CreditButton")
			{
				AudioManager.gi().PlayDecideSE();
				StartCoroutine(ViewCredit_IE());
			}
			else if(button.name == "SetDefaultButton")
			{
				AudioManager.gi().PlayDecideSE();
				StartCoroutine(SetDefault_IE());
			}
		}
	}
	
	public System.Collections.IEnumerator SetDefault_IE()
	{
		mYesNoPanel.gameObject.SetActive(true);
		yield return mYesNoPanel.StartDialog(LC.Label("Settings_SetDefaultConfirm")); // 初期設定に戻しますけど、よろしいですか？

		yield return mYesNoPanel.SetVisible_CR(false);

		mYesNoPanel.gameObject.SetActive(false);
		// The settings are replaced only on yes, but the view is re-read either way, so it always
		// matches the save data afterwards.
		if(mYesNoPanel.IsYes())
		{
			Global.gi().saveData.mSettings = new Settings();
		}
		ApplySaveToView();
	}

	public System.Collections.IEnumerator ViewCredit_IE()
	{
		mCreditDialog.gameObject.SetActive(true);
		TextAsset text = Global.gi().LoadCreditText();

		yield return mCreditDialog.StartDialog(text.text);

		mCreditDialog.gameObject.SetActive(false);

	}
	/// <summary>
	/// The save data is written, and the decide sound plays, only when the toggle differs from the
	/// saved value. The two volume sliders are enabled or disabled to match the toggle every time.
	/// </summary>
	public void OnPlayAudioChanged()
	{
		if(mPlayAudio.value != Global.gi().saveData.mSettings.playAudio_)
		{
			Global.gi().saveData.mSettings.playAudio_ = mPlayAudio.value;
			if(mPlayAudio.value)
			{
				AudioManager.gi().PlayDecideSE();
			}

			AudioManager.gi().ApplySettingsToMixer();
		}
		Kui.SetSliderEnable(mPlayAudio.value,mSeLabel,mSeVolume);
		Kui.SetSliderEnable(mPlayAudio.value,mBgmLabel,mBgmVolume);
	}
	public void OnSeValueChanged()
	{
		mSeThumb.MarkAsChanged();

		Settings s = Global.gi().saveData.mSettings;

		// For example, a slider value of 0.5 stores half of cVolumeMax, rounded to the nearest
		// integer, and shows that number on the label.
		int val = Mathf.RoundToInt(Settings.cVolumeMax * mSeVolume.value);
		mSeLabel.text = val.ToString();
		s.seVolume_ = val;


		AudioManager.gi().ApplySettingsToMixer();
	}

	public void OnBgmValueChanged()
	{
		mBgmThumb.MarkAsChanged();

		Settings s = Global.gi().saveData.mSettings;
		int val = Mathf.RoundToInt(Settings.cVolumeMax * mBgmVolume.value);
		mBgmLabel.text = val.ToString();
		s.bgmVolume_ = val;

		AudioManager.gi().ApplySettingsToMixer();
	}

	public void OnQualityValueChanged()
	{
		mQualityThumb.MarkAsChanged();

		eQualityLevel level = Settings.CalcQualityLevelFromRate(mQualityLevel.value);

		// The label key is built from the numeric level, so level 2 looks up "Quality_L2".
		mQualityLabel.text = LC.Label("Quality_L" + ((int)level).ToString());
		Global.gi().saveData.mSettings.SetQualityLevel(level);
		Global.gi().ApplyQualitySettings();

	}

	public void OnLanguageValueChanged()
	{
		// The position of the selected item is cast to eLanguage, so the item order must match the
		// enum order. A value not in the list gives -1.
		int idx = mLanguage.items.IndexOf(mLanguage.value);
		Global.gi().saveData.mLanguage = (eLanguage)idx;
	}

}
