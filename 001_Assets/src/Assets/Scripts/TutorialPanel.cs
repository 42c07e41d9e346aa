/*
 * Shows one-at-a-time tutorial cards during play and controls which game buttons are visible. When
 * it wakes up, it builds a queue from the current stage's tutorials and from unfinished tutorials
 * of earlier stages. It hides each control whose tutorial the player has neither seen nor has
 * queued. Update pops the queue whenever no card is showing. The game calls TrySuccessTutorial to
 * tick off the current card, and the card disappears after a fixed wait. The stage and sprite
 * tables are static and built only once, so all instances share them; gi() returns the most
 * recently woken instance.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Tutorial panel.
/// </summary>
public class TutorialPanel : MenuPanel {
    /// <summary>
    /// The instance.
    /// </summary>
    static private TutorialPanel instance;
    /// <summary>
    /// The s tutorial stage list.
    /// </summary>
    static private Dictionary<string, TutorialItem[]> sTutorialStageList; // TutorialItem(constants) referencing
    /// <summary>
    /// The s tutorial sprites.
    /// </summary>
    static private Dictionary<TutorialItem, string> sTutorialSprites; // Tutorial(constants) referencing

    /// <summary>
    /// The m current tutorial.
    /// </summary>
    private TutorialItem mCurrentTutorial;
    /// <summary>
    /// The mafter wait.
    /// </summary>
    private int mAfterWait;

    // customize field
    /// <summary>
    /// The m label.
    /// </summary>
    [SerializeField] private UILabel mLabel;
    /// <summary>
    /// The m header.
    /// </summary>
    [SerializeField] private UILabel mHeader;
    /// <summary>
    /// The m sprite 0.
    /// </summary>
    [SerializeField] private UISprite mSprite0;
    /// <summary>
    /// The m check ngc.
    /// </summary>
    [SerializeField] private NGUIComponent mCheckNgc;

    /// <summary>
    /// The names of the m tutorial.
    /// </summary>
    [SerializeField] private string[] mTutorialNames;
    /// <summary>
    /// The game controls below are hidden by HideNonTutorialUi until their tutorial has been seen
    /// or is queued.
    /// </summary>
    [SerializeField] private Transform mPause;
    [SerializeField] private Transform mLook;
    [SerializeField] private Transform mFocus;
    [SerializeField] private Transform mPitchUp;
    [SerializeField] private Transform mPitchDown;
    [SerializeField] private Transform mMode;
    [SerializeField] private Transform mRetry;

    /// <summary>
    /// A FIFO queue of tutorials to show, which Update consumes from index 0.
    /// </summary>
    private List<TutorialItem> mNeedTutorials = new List<TutorialItem>(); // TutorialItem(constants) dependent

    // return
    /// <summary>
    /// Gis this instance.
    /// </summary>
    /// <returns>The i.</returns>
    static public TutorialPanel gi() {
        return instance;
    }

    // return
    /// <summary>
    /// Inits the cache field.
    /// </summary>
    /// <returns><c>true</c>, if cache field was inited, <c>false</c> otherwise.</returns>
    public override bool InitCacheField() {
        // Tutorial names come from the enum's ToString, index for index. They form the
        // localization keys "{name}_Header" and "{name}_Label", so renaming an enum member also
        // changes which text is looked up.
        mSprite0 = transform.Find("Sprite0").GetComponent<UISprite>();
        mLabel = transform.Find("Label").GetComponent<UILabel>();
        mHeader = transform.Find("Header").GetComponent<UILabel>();
        mCheckNgc = transform.Find("CheckMark").GetComponent<NGUIComponent>();

        mTutorialNames = new string[(int)TutorialItem.Count];
        for (int i = 0; i < (int)TutorialItem.Count; ++i) {
            mTutorialNames[i] = ((TutorialItem)i).ToString();
        }
        // The controls are found under sibling panels of this one, so the panel hierarchy must
        // contain GameUIPanel and ShutterUIPanel.
        var parent = transform.parent;
        var gameUiPanel = parent.Find("GameUIPanel");
        mMode = parent.Find("ShutterUIPanel/ModeButton");
        mPitchUp = gameUiPanel.Find("PitchUp");
        mPitchDown = gameUiPanel.Find("PitchDown");
        mRetry = gameUiPanel.Find("RetryButton");
        mPause = gameUiPanel.Find("MenuButton");
        mLook = gameUiPanel.Find("LookButton");
        mFocus = gameUiPanel.Find("FocusButton");
        return true;
    }
    
    /// <summary>
    /// Awake this instance.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        instance = this;
        mCurrentTutorial = TutorialItem.Non;

        // Built only when the static field is still null, so the table survives scene reloads.
        // Each stage name maps to the tutorials it teaches, in the order they are shown.
        if (sTutorialStageList == null) {
            sTutorialStageList = new Dictionary<string, TutorialItem[]>();
            sTutorialStageList.Add("IntroCurve", new TutorialItem[] {TutorialItem.Walk, TutorialItem.Kanban, TutorialItem.Switch, TutorialItem.Curve, TutorialItem.Gate, TutorialItem.Goal});
            sTutorialStageList.Add("IntroElevator", new TutorialItem[] {TutorialItem.CameraOverLook, TutorialItem.CameraFocus});
            sTutorialStageList.Add("IntroBox", new TutorialItem[] {TutorialItem.Pause});
            sTutorialStageList.Add("soukobanlike_easy", new TutorialItem[] {TutorialItem.CameraPitchUpDown});
            sTutorialStageList.Add("IntroBurstBar", new TutorialItem[] {TutorialItem.CameraPan, TutorialItem.CameraZoom});
            sTutorialStageList.Add("IntroBallChange", new TutorialItem[] { TutorialItem.BallChange, TutorialItem.HumanChange });
            sTutorialStageList.Add("TenbinRaise", new TutorialItem[] { TutorialItem.Retry });
        }
        if (sTutorialSprites == null) {
            sTutorialSprites = new Dictionary<TutorialItem, string>();
            sTutorialSprites.Add(TutorialItem.Kanban, "KanbanMini");
            sTutorialSprites.Add(TutorialItem.Switch, "SwitchMini");
            sTutorialSprites.Add(TutorialItem.Curve, "CurveMini");
            sTutorialSprites.Add(TutorialItem.Gate, "GateMini");
            sTutorialSprites.Add(TutorialItem.Goal, "GoalMini");
            sTutorialSprites.Add(TutorialItem.CameraOverLook, "CameraOverLookMini");
            sTutorialSprites.Add(TutorialItem.CameraFocus, "CameraFocusMini");
            sTutorialSprites.Add(TutorialItem.Pause, "PauseMini");
            sTutorialSprites.Add(TutorialItem.CameraPitchUpDown, "CameraPitchUpDownMini");
            sTutorialSprites.Add(TutorialItem.BallChange, "BallChangeMini");
            sTutorialSprites.Add(TutorialItem.HumanChange, "HumanChangeMini");
            sTutorialSprites.Add(TutorialItem.Retry, "RetryMini");
        }
        // The queue starts with the current stage's own tutorials, which are not marked viewed
        // here; StartTutorial marks them when each card is shown.
        var stageName = Global.gi().GetStageName();
        var stageIdx = StageList.GetStageIdx(stageName);
        if (sTutorialStageList.ContainsKey(stageName)) {
            mNeedTutorials = new List<TutorialItem>(sTutorialStageList[stageName]);
        }
        foreach (var key in sTutorialStageList.Keys) {
            var checkIdx = StageList.GetStageIdx(key);
            // Only stages earlier in StageList order than the current one contribute catch-up
            // tutorials. Example: if the player starts after IntroBox without finishing Pause,
            // Pause is queued here as well.
            if (checkIdx < stageIdx) {
                var items = sTutorialStageList[key];
                foreach (var item in items) {
                    if (!Global.gi().saveData.IsTutorialSuccess(item)) {
                        // Kanban, Switch and Curve are queued only if the scene contains a
                        // matching object, so the player can actually perform them.
                        if (item == TutorialItem.Kanban) {
                            if (FindObjectOfType<Kanban>() == null) {
                                continue;
                            }
                        }
                        else if (item == TutorialItem.Switch) {
                            if (FindObjectOfType<LandSwitch>() == null) {
                                continue;
                            }
                        }
                        else if (item == TutorialItem.Curve) {
                            if (FindObjectOfType<Curve>() == null) {
                                continue;
                            }
                        }
                        // Marked viewed immediately, so HideNonTutorialUi, which runs next, keeps
                        // the matching controls visible.
                        Global.gi().saveData.ViewTutorial(item);
                        mNeedTutorials.Add(item);
                    }
                }

            }
        }
        HideNonTutorialUi();
    }

    /// <summary>
    /// A button stays hidden unless its tutorial has been seen before or is queued now. Look and
    /// Focus share the CameraOverLook tutorial, both pitch buttons depend on CameraPitchUpDown, and
    /// the mode button depends on BallChange.
    /// </summary>
    private void HideNonTutorialUi() {
        if (!IsTutorialViewOrNeed(TutorialItem.Pause)) {
            mPause.gameObject.SetActive(false);
        }
        if (!IsTutorialViewOrNeed(TutorialItem.CameraOverLook)) {
            mLook.gameObject.SetActive(false);
            mFocus.gameObject.SetActive(false);
        }
        if (!IsTutorialViewOrNeed(TutorialItem.CameraPitchUpDown)) {
            mPitchDown.gameObject.SetActive(false);
            mPitchUp.gameObject.SetActive(false);
        }
        if (!IsTutorialViewOrNeed(TutorialItem.BallChange)) {
            mMode.gameObject.SetActive(false);
        }
        if (!IsTutorialViewOrNeed(TutorialItem.Retry)) {
            mRetry.gameObject.SetActive(false);
        }
    }

    // Start is called before the first frame update
    void Start() {}

    private bool IsTutorialViewOrNeed(TutorialItem item) {
        return Global.gi().saveData.IsTutorialView(item) || mNeedTutorials.Contains(item);
    }

    /// <summary>
    /// Starts the tutorial.
    /// </summary>
    /// <param name="item">Item.</param>
    private void StartTutorial(TutorialItem item) {
        // The icon is placed just left of the header: x = -header.width/2 - sprite.width/2 - 3.
        // For a 200-wide header and a 40-wide sprite, that gives -100 - 20 - 3 = -123.
        var key = mTutorialNames[(int)item];
        if (Global.gi().IsDebugPrint()) {
            Debug.Log(string.Format("Start tutorial:{0}", key), this);
        }
        mHeader.text = MyLocalize.Get(string.Format("{0}_Header", key));
        mLabel.text = MyLocalize.Get(string.Format("{0}_Label", key));
        var spriteName = GetTutorialIcon(item);
        mSprite0.enabled = true;
        mSprite0.spriteName = spriteName;
        mSprite0.transform.localPosition = new Vector3(-mHeader.width / 2 - mSprite0.width / 2 - 3, mSprite0.transform.localPosition.y, mSprite0.transform.localPosition.z);
        nguiPanelManager.SetVisible(true);
        mCheckNgc.SetVisible(false);
        // Showing a card counts as viewing it, even if the player never completes it.
        Global.gi().saveData.ViewTutorial(item);
        mCurrentTutorial = item;
    }

    /// <summary>
    /// チュートリアル成功時にここへ
    /// </summary>
    public bool TrySuccessTutorial(TutorialItem item) {
        // Succeeds only for the card currently showing, and only once: mAfterWait stays non-zero
        // for the next 90 Update calls, so repeat calls return false. Success is saved at once.
        if (mCurrentTutorial == item && mAfterWait == 0) {
            mCheckNgc.SetVisible(true);
            AudioManager.gi().Play2DSE("Audio/SE/Game/button16", 1f);
            mAfterWait = 90;
            Global.gi().saveData.SuccessTutorial(item);
            Global.gi().Save();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    void Update() {
        // Counts down one step per frame. When it reaches zero, the card is hidden and the slot is
        // freed, so the next queued tutorial can start.
        if (mAfterWait > 0) {
            --mAfterWait;
            if (mAfterWait <= 0) {
                nguiPanelManager.SetVisible(false);
                mCurrentTutorial = TutorialItem.Non;
            }
        }
        if (Debug.isDebugBuild) {
            if (Input.GetKeyDown(KeyCode.T)) {
                TrySuccessTutorial(mCurrentTutorial);
            }
        }
        // Starts at most one card per frame, and only when no card is active and the panel is not
        // mid-transition. A head item that is already completed is simply dropped.
        if (mCurrentTutorial == TutorialItem.Non && !nguiPanelManager.IsEasing() && mNeedTutorials.Count > 0) {
            var item = mNeedTutorials[0];
            if (!Global.gi().saveData.IsTutorialSuccess(item)) {
                StartTutorial(item);
                mNeedTutorials.RemoveAt(0);
            }
            else {
                mNeedTutorials.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// Starts the demo mode.
    /// </summary>
    public void StartDemoMode() {
        // Disabling the component stops Update, so queued tutorials no longer advance.
        nguiPanelManager.SetVisible(false);
        enabled = false;
    }

    /// <summary>
    /// Gets the name of the tutorial.
    /// </summary>
    /// <returns>The tutorial name.</returns>
    /// <param name="item">Item.</param>
    public string GetTutorialName(TutorialItem item) {
        return mTutorialNames[(int)item];
    }

    /// <summary>
    /// Gets the tutorial icon.
    /// </summary>
    /// <returns>The tutorial icon.</returns>
    /// <param name="item">Item.</param>
    public string GetTutorialIcon(TutorialItem item) {
        // Items without their own sprite, such as Walk, CameraPan and CameraZoom, fall back to the
        // generic info icon.
        if (sTutorialSprites.ContainsKey(item)) {
            return sTutorialSprites[item];
        }
        else {
            return "InfoIcon";
        }
    }
}
