/*
 * Drives the in-game corner-button overlay: four corner buttons, each paired with an arrow sprite,
 * plus a mode button. SetPlayerNeighbor receives the gimmicks next to the player and decides which
 * corners show an icon and which in/out arrows are lit. Update turns a touch on a corner into
 * either a grab-walk (when the touch is dragged) or a check of that gimmick (when it is released).
 * OnPress handles releases on the arrows and the mode button, switching ball mode and launching
 * the ball. The corner index, 0 to 3, is shared by every array and list here and is cast straight
 * to eDirection.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SoldanexE;

public class ShutterUIPanel : MenuPanel
{
    /// <summary>
    /// Appended to "CornerButton/" to find each corner's child, and with an "A" suffix to find its
    /// arrow child; this order fixes which index, and so which eDirection, each corner gets.
    /// </summary>
    private string[] cachePaths = new string[]
    {
		"RT", "LT", "LB", "RB",
    };
    private enum eCache
    {
        CornerRT,
        CornerLT,
        CornerLB,
        CornerRB,
    }

    /// <summary>
    /// Tracks whether the arrows are showing, so SetBallShootUI only changes sprites when the
    /// visibility actually flips.
    /// </summary>
    public bool mIsVisibleBallShootUI
    {
        get;
        set;
    }

    public Texture2D mBallIcon;
    public Texture2D mHumanIcon;

    private bool mIsTapUseThisFrame;
    /// <summary>
    /// Indexed like the corner buttons and cast to eDirection. This is the caller's array reference
    /// as stored by SetPlayerNeighbor, so Update reads whatever that array holds.
    /// </summary>
    private Gimmick[] mpNeighborGimmicks;
    public Texture2D mCurveIcon;
    public Texture2D mBoxIcon;
    public Texture2D mKanbanIcon;
    private Camera mpShutterCamera;
    /// <summary>
    /// While true, Update follows the touch on corner mCornerInd instead of looking for a new
    /// touch-down.
    /// </summary>
    private bool mIsCornerHover;
    private int mCornerInd;
    /// <summary>
    /// One unit vector in the XY screen plane per corner. Update projects the dragged hand onto it,
    /// so the hand slides along a single line.
    /// </summary>
    private Vector3[] mArrowDir;
    [SerializeField]
    private CornerButton[] mCornerButtons;
    [SerializeField]
    private List<Transform> mCornerButtonTran;
    [SerializeField]
    private List<Transform> mCornerArrowTran;
    [SerializeField]
    private Transform mModeButton;

    static ShutterUIPanel instance;

    /// <summary>
    /// Returns the instance stored by the latest Awake.
    /// </summary>
    public static ShutterUIPanel gi()
    {
        return instance;
    }

    /// <summary>
    /// Rebuilds the four corner entries from the hierarchy. Any missing child named in the paths
    /// makes Find return null and the following GetComponent call throw.
    /// </summary>
    public override bool InitCacheField()
    {
        mCornerButtons = new CornerButton[4];
        mCornerButtonTran = new List<Transform>();
        mCornerArrowTran = new List<Transform>();
        for (int i = 0; i < 4; i++)
        {
            mCornerButtons[i] = new CornerButton();
            Transform tempTran = transform.Find("CornerButton/" + cachePaths[i]);
            mCornerButtons[i].ngui = tempTran.GetComponent<NGUIComponent>();
            mCornerButtons[i].back = tempTran.Find("Back").GetComponent<UIBasicSprite>();
            mCornerButtons[i].hand = tempTran.Find("Hand").GetComponent<UISprite>();
            mCornerButtons[i].inArrow = tempTran.Find("ArrowI").GetComponent<UIBasicSprite>();
            mCornerButtons[i].outArrow = tempTran.Find("ArrowO").GetComponent<UIBasicSprite>();
            mCornerButtons[i].gimmickIcon = tempTran.Find("Icon").GetComponent<UITexture>();
            mCornerButtonTran.Add(tempTran);

            Transform arrowTran = transform.Find("CornerButton/" + cachePaths[i] + "A");
            mCornerButtons[i].arrowBall = arrowTran.Find("Back").GetComponent<UIBasicSprite>();
            mCornerButtons[i].nguiArrow = arrowTran.GetComponent<NGUIComponent>();
            mCornerArrowTran.Add(arrowTran);
        }
        mModeButton = transform.Find("ModeButton");
        return true;
    }

    protected override void Awake()
    {
        base.Awake();
		
		// Set before anything else so gi() returns this panel from here on.
		instance = this;
        mIsCornerHover = false;
        mArrowDir = new Vector3[4];
        // The angles are degrees around the screen-facing axis starting from +X. Index 0, for
        // example, points up-right at 30°.
        mArrowDir[0] = Quaternion.AngleAxis(30, Vector3.forward) * Vector3.right;
        mArrowDir[1] = Quaternion.AngleAxis(147, Vector3.forward) * Vector3.right;
        mArrowDir[2] = Quaternion.AngleAxis(-151, Vector3.forward) * Vector3.right;
        mArrowDir[3] = Quaternion.AngleAxis(-31, Vector3.forward) * Vector3.right;
    }

    /// <summary>
    /// Needs mCornerButtons to be filled already, whether by InitCacheField or by serialization,
    /// because every hand is hidden here.
    /// </summary>
    void Start()
    {
        for (int i = 0; i < 4; i++)
        {
            mCornerButtons[i].hand.enabled = false;
        }
        mpShutterCamera = transform.parent.Find("2DCamera").GetComponent<Camera>();
        StartCoroutine(ShowAd_IE());
    }

    void RequestBanner()
    {
        // Shifts the whole panel down 120 units only when the banner request reports true.
        if (Global.gi().RequestBanner(GoogleMobileAds.Api.AdPosition.Bottom))
        {
            transform.localPosition = new Vector3(0, -120, 0);
        }
    }

    /// <summary>
    /// When an interstitial is due and actually shown, waits 0.5 s before asking for the banner.
    /// </summary>
    System.Collections.IEnumerator ShowAd_IE()
    {
        if (Global.gi().UpdateAndCheckIsNextShowInterstitial()
            && Global.gi().TryShowInterstitial())
        {
            yield return Global.gi().WaitForSeconds(0.5f);
        }
        RequestBanner();
    }

    /// <summary>
    /// Reads then clears the tap flag, so a used tap is reported for a single call only. A held
    /// corner keeps reporting true.
    /// </summary>
    public bool UpdateUI()
    {
		bool ret = mIsTapUseThisFrame || mIsCornerHover;
		mIsTapUseThisFrame = false;
		return ret;
    }

    public override void OnPress(GameObject obj, bool isPress)
    {
        // A corner can be hit either on its button or on its arrow. Both lists share the same
        // index, so either lookup gives the corner.
        bool isButtonPress = mCornerButtonTran.Contains(obj.transform);
        bool isArrowPress = mCornerArrowTran.Contains(obj.transform);
        if (isButtonPress || isArrowPress)
        {
            if (!isPress)
            {
                int ind = isButtonPress ? mCornerButtonTran.IndexOf(obj.transform)
                : mCornerArrowTran.IndexOf(obj.transform);
                CornerButton btn = mCornerButtons[ind];
                btn.ngui.OnHover(true);
                if (PlayerController.gi().IsPlayerState(PlayerController.ePlayerState.Ball))
                {
                    Ball pBall = PlayerController.gi().GetComponent<Ball>();
                    // Launches the ball along the XZ direction for this corner index, scaled to
                    // 0.7, and then hides the arrows.
                    pBall.SetMoveVector(SoldanexVec.GetDirectionXZ(ind) * 0.7f);
                    SetBallShootUI(false);
                    AudioManager.gi().PlayDecideSE();
                }
            }
        }

        if (!isPress && obj.transform == mModeButton)
        {
            if (!PlayerController.gi().IsPlayerState(PlayerController.ePlayerState.Goal))
            {
                if (PlayerController.gi().IsPlayerState(PlayerController.ePlayerState.Ball))
                {
                    // Ending ball mode can be refused. In that case only the disable sound plays
                    // and the icon stays unchanged.
                    if (PlayerController.gi().WillEndBallMode())
                    {
                        AudioManager.gi().PlayDecideSE();
                        SetBallShootUI(false);
                        mModeButton.Find("Icon").GetComponent<UITexture>().mainTexture = mBallIcon;
                        TutorialPanel.gi().TrySuccessTutorial(TutorialItem.HumanChange);
                    }
                    else
                    {
                        AudioManager.gi().PlayDisableSE();
                    }
                }
                else
                {
                    AudioManager.gi().PlayDecideSE();
                    PlayerController.gi().StartBallMode();
                    mModeButton.Find("Icon").GetComponent<UITexture>().mainTexture = mHumanIcon;
                    // Entering ball mode hides every corner button. SetPlayerNeighbor shows them
                    // again when it next runs.
                    foreach (CornerButton button in mCornerButtons)
                    {
                        button.ngui.SetVisible(false);
                    }
                    TutorialPanel.gi().TrySuccessTutorial(TutorialItem.BallChange);
                }
            }
        }
    }

    /// <summary>
    /// Showing switches off every corner sprite and shows the arrows. Hiding only hides the arrows;
    /// the back, icon and arrow sprites come back through SetPlayerNeighbor.
    /// </summary>
    public void SetBallShootUI(bool visible)
    {
        if (visible && !mIsVisibleBallShootUI)
        {
            foreach (CornerButton button in mCornerButtons)
            {
                button.back.enabled = false;
                button.gimmickIcon.enabled = false;
                button.hand.enabled = false;
                button.inArrow.enabled = false;
                button.outArrow.enabled = false;
                button.nguiArrow.SetVisible(true);
            }
        }
        else if (!visible && mIsVisibleBallShootUI)
        {
            foreach (CornerButton button in mCornerButtons)
            {
                button.nguiArrow.SetVisible(false);
            }
        }
        mIsVisibleBallShootUI = visible;
    }

    void Update()
    {
        if (mIsCornerHover)
        {
            // Hover case with the finger still down: the hand and icon follow the touch, and a
            // drag may start a grab-walk.
            if (MyInput.gi().IsTouch() && mpNeighborGimmicks[mCornerInd] != null)
            {
                Vector3 pos = mpShutterCamera.ScreenToWorldPoint(Input.mousePosition);

                Transform tran = mCornerButtonTran[mCornerInd];
                // The parent is the centre of the corner group. iTogVec points from that centre
                // out to the button, and gToiVec points from it to the touch.
                Vector3 gPos = tran.parent.position;
                Vector3 vi = pos - tran.position;
                Vector3 iTogVec = tran.position - gPos;
                Vector3 gToiVec = pos - gPos;
                // A drag is detected when the touch's distance from the centre differs from the
                // button's by more than 0.1, or when the touch has crossed to the far side of the
                // centre.
                if (Mathf.Abs(iTogVec.magnitude - gToiVec.magnitude) > 0.1f
                || Vector3.Dot(gToiVec, iTogVec) < 0)
                {
                    if (PlayerController.gi().IsStateIdle()
                    && PlayerController.gi().GetGrabGimmick() == null)
                    {
                        // A positive dot with vi means the finger moved outward from the centre,
                        // so the walk uses this corner's direction. Otherwise it uses the reverse
                        // direction.
                        if (Vector3.Dot(iTogVec, vi) > 0)
                        {
                            PlayerController.gi().TryStartGrabWalkOne(mpNeighborGimmicks[mCornerInd],
                                                                    (eDirection)mCornerInd, (eDirection)mCornerInd);
                        }
                        else
                        {
                            PlayerController.gi().TryStartGrabWalkOne(mpNeighborGimmicks[mCornerInd],
                                                                    (eDirection)mCornerInd, Point2D.GetReverseDirection((eDirection)mCornerInd));
                        }
                    }
                }

                bool isCan = mpNeighborGimmicks[mCornerInd].IsCanGrab();
                Vector3 vo = vi;
                float m = vo.magnitude;
                if (isCan)
                {
                    // The offset is capped at 0.18 and then projected onto the corner's arrow
                    // line. For example, a 0.3 drag is scaled to 0.18 first, and only its
                    // component along mArrowDir is kept.
                    if (m > 0.18f)
                    {
                        vo *= 0.18f / vo.magnitude;
                    }
                    vo = Vector3.Project(vo, mArrowDir[mCornerInd]);
                }
                else
                {
                    // A gimmick that cannot be grabbed keeps the hand pinned at the button.
                    vo = Vector3.zero;
                }
                pos = tran.position + vo;
                mCornerButtons[mCornerInd].hand.transform.position = pos + new Vector3(0, -0.1f, 0);
                mCornerButtons[mCornerInd].gimmickIcon.transform.position = pos;
            }
            else if (mpNeighborGimmicks[mCornerInd] == null)
            {
                mIsCornerHover = false;
                mCornerButtons[mCornerInd].hand.enabled = false;
                mCornerButtons[mCornerInd].hand.transform.localPosition = Vector3.zero + new Vector3(-8, -16, 0);
                mCornerButtons[mCornerInd].gimmickIcon.transform.localPosition = Vector3.zero;
            }
            else
            {
                mIsCornerHover = false;
                mCornerButtons[mCornerInd].hand.enabled = false;
                mCornerButtons[mCornerInd].hand.transform.localPosition = Vector3.zero + new Vector3(-8, -16, 0);
                mCornerButtons[mCornerInd].gimmickIcon.transform.localPosition = Vector3.zero;
                if (mpNeighborGimmicks[mCornerInd].IsCanCheck())
                {
                    AudioManager.gi().PlayDecideSE();
                    PlayerController.gi().LookAt(mpNeighborGimmicks[mCornerInd].transform.position);
                    mpNeighborGimmicks[mCornerInd].OnCheck();
                }
            }
        }
        else
        {
            if (MyInput.gi().IsTouchDownAny())
            {
                // A new hover can only start while idle, or while walking with a gimmick held.
                if (PlayerController.gi().IsPlayerState(PlayerController.ePlayerState.Idle)
                || (PlayerController.gi().IsPlayerState(PlayerController.ePlayerState.Walking)
                    && PlayerController.gi().GetGrabGimmick() != null))
                {
                    Vector3 pos = mpShutterCamera.ScreenToWorldPoint(Input.mousePosition);
                    Collider2D[] hit = Physics2D.OverlapPointAll(pos, Global.GetUILayerMask());
                    foreach (Collider2D c in hit)
                    {
                        // When several corner colliders are hit, the last one in the array sets
                        // mCornerInd.
                        if (c && mCornerButtonTran.Contains(c.transform))
                        {
                            mIsCornerHover = true;
                            mCornerInd = mCornerButtonTran.IndexOf(c.transform);
                            if (PlayerController.gi().IsPlayerState(PlayerController.ePlayerState.Idle))
                            {
                                mCornerButtons[mCornerInd].hand.enabled = true;
                            }
                            else
                            {
                                mCornerButtons[mCornerInd].hand.enabled = true;
                            }
                        }
                    }
                }
            }
        }
    }

    public void SetPlayerNeighbor(Gimmick[] playerNeighbors)
    {
        // Stays eDirection.Length unless a gimmick is grabbed, in which case it becomes the grab
        // direction.
        eDirection grabDir = eDirection.Length;
        if (PlayerController.gi().GetGrabGimmick() != null)
        {
            grabDir = PlayerController.gi().GetGrabDirection();
        }
        for (int i = 0; i < 4; i++)
        {
            if (grabDir == (eDirection)i)
            {
                // The grabbed corner's slot in the caller's array is overwritten with the grabbed
                // gimmick, and its button visibility is left as it was.
                playerNeighbors[i] = PlayerController.gi().GetGrabGimmick();
            }
            else
            {
                NGUIComponent btn = mCornerButtons[i].ngui;
                // A corner shows only if its neighbor can be grabbed, or can be checked from the
                // opposite direction.
                bool visible = playerNeighbors[i] != null
				&& (playerNeighbors[i].IsCanGrab()
					|| playerNeighbors[i].IsCanCheck(Point2D.GetReverseDirection((eDirection)i)));
                if (visible)
                {
                    Texture2D icon;
                    if (playerNeighbors[i] is Curve)
                    {
                        icon = mCurveIcon;
                    }
                    else if (playerNeighbors[i] is Box)
                    {
                        icon = mBoxIcon;
                    }
                    else
                    {
                        // Any gimmick that is neither Curve nor Box gets mKanbanIcon.
                        icon = mKanbanIcon;
                    }
                    mCornerButtons[i].gimmickIcon.mainTexture = icon;
                }
                btn.SetVisible(visible);
            }
            // For null neighbors the back, icon and arrow sprites are left in their previous
            // state.
            if (playerNeighbors[i] != null)
            {
                mCornerButtons[i].gimmickIcon.enabled = true;
                if (grabDir != (eDirection)i)
                {
                    mCornerButtons[i].hand.enabled = false;
                }
                mCornerButtons[i].back.enabled = true;
                // The in-arrow tests a walk in the reverse of this corner's direction, and the
                // out-arrow tests a walk in the corner's own direction, matching the two branches
                // in Update.
                if (PlayerController.gi().CanGrabWalkOne(playerNeighbors[i], (eDirection)i, Point2D.GetReverseDirection((eDirection)i)))
                {
                    mCornerButtons[i].inArrow.enabled = true;
                }
                else
                {
                    mCornerButtons[i].inArrow.enabled = false;
                }
                if (PlayerController.gi().CanGrabWalkOne(playerNeighbors[i], (eDirection)i, (eDirection)i))
                {
                    mCornerButtons[i].outArrow.enabled = true;
                }
                else
                {
                    mCornerButtons[i].outArrow.enabled = false;
                }
            }
        }
        mpNeighborGimmicks = playerNeighbors;
    }

    void UpdateGrabUI(int i)
    {
    }

    public void SetGrayOut(bool isVisible)
    {
        nguiPanelManager.SetControllEnable(isVisible);
        // Disabling the component also stops Update, so corner touches are ignored while grayed
        // out.
        enabled = isVisible;
    }

    public void SetAllActive(bool isVisible)
    {
        // Only the mode button and corner buttons are toggled; the arrow transforms are not.
        mModeButton.gameObject.SetActive(isVisible);
        foreach (Transform t in mCornerButtonTran)
        {
            t.gameObject.SetActive(isVisible);
        }
    }
}
