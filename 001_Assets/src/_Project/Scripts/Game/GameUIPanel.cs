/*
 * Drives the in-game HUD. Each frame, touch input goes to camera pinch and pan, to the shutter UI,
 * or to a tap-and-drag pointer. The pointer raycasts for a reachable plane, previews that route,
 * and on release hands it to the player. Buttons open pause, retry and leave dialogs as
 * coroutines, which gray out and disable the HUD until they return. Awake lays out the edge
 * widgets by aspect ratio and applies the stage skin's lights and tint.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/** 全 UI をいじっています。 */
public class GameUIPanel : MenuPanel, IUseToggleDebug
{
	private enum eCache 
	{
		PointPos,
	}

    UILabel mpScoreLabel;
    int mViewScore;

    /// <summary>
    /// True between the touch down that starts a drag and its release. While set, Update tracks the
    /// pointer instead of starting a new drag.
    /// </summary>
    bool mIsRelativePoint;
    Vector3 mRelativeOriginWorld;
    Vector3 mRelativeOriginMouse;
	Plane mLastHitPlane;
    Plane mRelativeOriginPlane;
    /// <summary>
    /// The route currently previewed. When it is non-null its planes are highlighted, and
    /// ClearWillRoute must be called to unhighlight them.
    /// </summary>
    List<Plane> mpWillRoute;
	/// <summary>
	/// Base tint for the TowerIn pulse, used only while mIsTowerInMaterialCtrl is set.
	/// </summary>
	Color mTowerInAddColor0;
	bool mIsTowerInMaterialCtrl;

	[SerializeField] Transform mPointPosUI;

	[SerializeField] UISprite mGoalBarLB;
	[SerializeField] UISprite mGoalBarLF;
	[SerializeField] UISprite mGoalBarRB;
	[SerializeField] UISprite mGoalBarRF;
	
	[SerializeField] GameObject  mPitchUp;
	[SerializeField] GameObject  mPitchDown;

	[SerializeField] Transform mPauseButton;
	[SerializeField] Transform mRetryButton;

	[SerializeField] Transform mFocusButton;
	[SerializeField] Transform mLookButton;

	[SerializeField] Transform mHintButton;
	[SerializeField] Transform mNextButton;

	[SerializeField] UILabel mLevelLabel;
	[SerializeField] MeshRenderer mTowerIn;

	[SerializeField] Transform[] mOnPlayPanels;

	[SerializeField] UISprite mBlackOut;

    public ShutterUIPanel mpShutterUI;
    PlayerController mpPlayer;
	
	/// <summary>
	/// Singleton set in Awake, so gi returns null until an instance has woken.
	/// </summary>
	private static GameUIPanel instance;
	public static GameUIPanel gi()
	{
		return instance;
	}
	
	protected override void Awake() 
	{
		GameUIPanel.instance = this;
        base.Awake();
		foreach( var panel in this.mOnPlayPanels ) {
			panel.gameObject.SetActive(true);
		}
		this.mIsRelativePoint = false;
		this.SetGoalPower(0f);

		{
			// 320 scaled by the aspect ratio, minus 2. At 1920x1080, 320*1920/1080 ≈ 568.9, minus
			// 2 is 566.9, cast to 566, so the left bars go to x -566 and the right bars to 566.
			float fx=((float)320*Screen.width/Screen.height)-2;
			this.mGoalBarLB.transform.localPosition = new Vector3((int)-fx, -328, 0);
			this.mGoalBarLF.transform.localPosition = new Vector3((int)-fx, -328, 0);
			this.mGoalBarRB.transform.localPosition = new Vector3((int) fx, -328, 0);
			this.mGoalBarRF.transform.localPosition = new Vector3((int) fx, -328, 0);
		}

		{
			//ゲーム内Button類
			int x=320*Screen.width/Screen.height-32;
			
			// x uses integer math. At 1920x1080, 320*1920 = 614400, divided by 1080 gives 568,
			// minus 32 gives 536. Right-side controls go to 536 and left-side ones to -536.
			SoldanexVec.localX( ( this.mLevelLabel	.transform ), x);
			
			SoldanexVec.localX(	this.mFocusButton,	( float)  x);
			SoldanexVec.localX(	this.mLookButton,	( float)  x);
			SoldanexVec.localX( this.mPitchDown.transform,	( float)  x);
			SoldanexVec.localX( this.mPitchUp.transform,	( float)  x);
			SoldanexVec.localX(	this.mNextButton,	( float)  x);
			
			SoldanexVec.localX(	this.mPauseButton,	( float) -x);
			SoldanexVec.localX(	this.mRetryButton,	( float) -x);
			SoldanexVec.localX(	this.mHintButton, ( float) -x);
		}

		this.mTowerIn.enabled = true;

		this.InitStageSkin( StageManager.gi().GetStageSkin() );

		// The Next button is visible only when debug drawing is on, and SetDebugMode can toggle it
		// later.
		this.mNextButton.gameObject.SetActive(Global.gi().isDebugDraw);

		this.ApplyHintEnable();

        Global.gi().ApplyQualitySettings();
	}

	public void ApplyHintEnable()
	{
		this.mHintButton.gameObject.SetActive(StageManager.gi().IsHintOpenOnCurrent());
	}
	
	public override bool InitCacheField()
	{
		this.mPointPosUI = this.transform.Find("PointPos");
		
		this.mGoalBarLB = this.transform.Find("GoalBarLB").GetComponent<UISprite>();
		this.mGoalBarLF = this.transform.Find("GoalBarLF").GetComponent<UISprite>();
		this.mGoalBarRB = this.transform.Find("GoalBarRB").GetComponent<UISprite>();
		this.mGoalBarRF = this.transform.Find("GoalBarRF").GetComponent<UISprite>();
		this.mPitchDown = this.transform.Find("PitchDown").gameObject;
		this.mPitchUp = this.transform.Find("PitchUp").gameObject;

		this.mTowerIn = this.transform.parent.Find("TowerIn").GetComponent<MeshRenderer>();

		this.mOnPlayPanels = new Transform[4];
		this.mOnPlayPanels[0] = this.transform.parent.Find("YesNoDialogPanel");
		this.mOnPlayPanels[1] = this.transform.parent.Find("KanbanDialogPanel");
		this.mOnPlayPanels[2] = this.transform.parent.Find("PapyrusDialogPanel");
		this.mOnPlayPanels[3] = this.transform.parent.Find("PausePanel");

		this.mPauseButton = this.transform.Find("MenuButton");
		this.mFocusButton = this.transform.Find("FocusButton");
		this.mLookButton = this.transform.Find("LookButton");
		this.mRetryButton = this.transform.Find("RetryButton");	
		this.mHintButton = this.transform.Find("HintButton");
		
		this.mLevelLabel = this.transform.Find("LevelNameLabel").GetComponent<UILabel>();
		this.mNextButton = this.transform.Find("NextButton");
		this.mBlackOut = this.transform.parent.Find("BlackOut/Black").GetComponent<UISprite>();
		return true;
	}
	
	void Start()
	{
		// Level ids are 1-based while stage view names are indexed from 0.
		int stageIdx = StageManager.gi().GetLevelId()-1;
		this.mLevelLabel.text = StageList.GetStageViewName(stageIdx);
        this.mpPlayer = PlayerController.gi();
	}

	void Update()
	{
		this.UpdateDrawSettings();

        bool handledByUI = false;

		// Two-finger input takes priority over everything else and ends this frame's handling.
		if( MyInput.gi().IsTwoTouch() ) {
            Vector2 delta = MyInput.gi().GetPanMoveNormalized();
            float nowPinch = MyInput.gi().GetPinchRate();

            // In focus-point or overlook mode, pinch and pan both apply. Otherwise pan applies
            // only when the pan delta outweighs the pinch change. For example, a pinch rate of 1.1
            // gives pinchLen 0.1, so a delta of length 0.05 is ignored while 0.2 pans.
            if( MainCamera.gi().IsFocusPoint() || MainCamera.gi().GetFocusMode() == MainCamera.eFocusMode.eOverLook ) {
                MainCamera.gi().Zoom(nowPinch);
                MainCamera.gi().Pan(delta);
            }
            else {
                MainCamera.gi().Zoom(nowPinch);
                float pinchLen = Mathf.Abs(nowPinch - 1f);
                if( delta.sqrMagnitude > pinchLen*pinchLen ) {
                    MainCamera.gi().Pan(delta);
                }
            }
            return;
		}
        else if( this.mpShutterUI.UpdateUI() ) {
            return;
        }
		else if( this.mIsRelativePoint ) {
            // While one finger is held, the pointer follows it and the previewed route is
            // recomputed every frame.
            if( MyInput.gi().IsTouch() && !MyInput.gi().IsTwoTouch() ) {
                // Both origins hold the same touch-down mouse position, so origin plus offset
                // comes out as the current mouse position in screen pixels.
                Vector3 touchDegree = Input.mousePosition - this.mRelativeOriginMouse;
                Vector3 touchWorld = this.mRelativeOriginWorld + touchDegree;
                Vector3 touchScreen = new Vector3(touchWorld.x, touchWorld.y, 0f);
                this.mPointPosUI.position = this.transform.parent.Find("2DCamera").GetComponent<Camera>().ScreenToWorldPoint( touchScreen );

                Ray ray = MainCamera.gi().GetCamera().ScreenPointToRay(touchWorld);
                Plane hitPlane = null;
                // Every plane-layer hit along the ray is tried, ignoring triggers. The first plane
                // with a walkable trimmed route of more than one plane becomes the preview.
                RaycastHit[] hitInfo = Physics.RaycastAll(ray, 1000f, Global.GetPlaneLayerMask(), QueryTriggerInteraction.Ignore);
                bool isHitSucceeded = false;
                this.mLastHitPlane = null;
                foreach( RaycastHit it in hitInfo ) {
                    hitPlane = it.transform.GetComponent<Plane>();
                    if( hitPlane != null ) {
						this.mLastHitPlane = hitPlane;
                        List<Plane> route;
                        if( FieldManager.gi().IsCanWalkTo(this.mRelativeOriginPlane, hitPlane, out route) ) {
                            route = mpPlayer.TrimmWalkRoute(route);

                            if( route.Count > 1 ) {
                                isHitSucceeded = true;
                                this.SetWillRoute(route);
                                break;
                            }
                        }
						// In debug builds with Shift held, any landable plane becomes a two-plane
						// route from the player's plane, without the walk check.
						if( Debug.isDebugBuild && MyInput.IsKeyShift() && hitPlane.IsCanLandByHuman() ) {
							route = new List<Plane>();
							route.Add( mpPlayer.GetGroundedPlane() );
							route.Add(hitPlane);
                            this.SetWillRoute(route);
							isHitSucceeded = true;
							break;
						}
                    }
                }

                // When no usable hit is found this frame, any earlier preview is cleared.
                if( !isHitSucceeded ) {
                    this.ClearWillRoute();
                }
            }
            else {
                // On release, the pointer is hidden and the last previewed route is acted on, if
                // there is one.
                this.mPointPosUI.GetComponent<UITexture>().enabled = false;
                
                if( this.mpWillRoute != null ) {
                    if( !handledByUI && !MyInput.gi().IsTwoTouch() ) {
						// Debug builds with Shift held teleport the player to the route's last
						// plane and refresh its grounded plane and neighbours instead of walking.
						if( Debug.isDebugBuild && MyInput.IsKeyShift() ) {
							mpPlayer.transform.position = PlayerController.GetPlaneLandedPosition( this.mpWillRoute[ this.mpWillRoute.Count - 1 ] );
							mpPlayer.UpdateGroundedPlane();
							mpPlayer.RefleshNeighberGimmicks( mpPlayer.GetGroundedPlane() );
						}
						else if( mpPlayer.IsCanSetWillRoute() ) {
							mpPlayer.StartWalkPlane(this.mpWillRoute, "Run", 1.5f);
						}
                    }
                    this.ClearWillRoute();
                }
                this.mLastHitPlane = null;
                this.mIsRelativePoint = false;
            }
        }
        else if( MyInput.gi().IsTouchDown() && !MyInput.gi().IsTwoTouch() && !PlayerController.gi().IsPlayerState(PlayerController.ePlayerState.Ball) ) {

            this.mRelativeOriginWorld = Input.mousePosition;
            // Routes are searched from this plane while dragging, unless SetRelativeOriginPlane
            // replaces it.
            this.mRelativeOriginPlane = this.mpPlayer.GetGroundedPlane();
            this.mRelativeOriginMouse = Input.mousePosition;

            this.mPointPosUI.position = this.transform.parent.Find("2DCamera").GetComponent<Camera>().ScreenToWorldPoint( mRelativeOriginWorld );
            this.mPointPosUI.GetComponent<UITexture>().enabled = true;

            this.mLastHitPlane = null;
            this.mIsRelativePoint = true;
        }
	}

	void UpdateDrawSettings()
	{
		// Every third frame, TowerIn's _ColorAdd is rewritten as mTowerInAddColor0 scaled by a
		// sine wave of the frame count.
		if( this.mIsTowerInMaterialCtrl && Time.frameCount % 3 == 0 ) {
			Color c = SoldanexMath.CalcSinWave( MathUtil.CalcPhaseRad( Time.frameCount, 5f ), 0.6f, 1.0f ) * mTowerInAddColor0;
			this.mTowerIn.material.SetColor("_ColorAdd", c);
		}
	}
	
	public void SetRelativeOriginPlane(Plane plane)
	{
		this.mRelativeOriginPlane = plane;
	}

	private void SetWillRoute(List<Plane> route)
	{
		// The old preview is cleared first, so its planes stop showing before the new route's
		// planes are highlighted.
		this.ClearWillRoute();
        foreach( Plane plane in route ) {
            plane.SetPreviewVisible(true);
        }
        this.mpWillRoute = route;
	}

    private void ClearWillRoute()
    {
        if( this.mpWillRoute != null ) {
            foreach( Plane plane in this.mpWillRoute ) {
                plane.SetPreviewVisible(false);
            }
        }
        this.mpWillRoute = null;
    }

    public override void OnHold(GameObject button)
    {
        // Each hold callback moves the aim pitch by 2 up or down and counts toward the pitch
        // tutorial.
        if( button == this.mPitchUp ) {
			TutorialPanel.gi().TrySuccessTutorial(TutorialItem.CameraPitchUpDown);
            MainCamera.gi().AddAimPitch( 2f );
        }
        else if( button == this.mPitchDown ) {
			TutorialPanel.gi().TrySuccessTutorial(TutorialItem.CameraPitchUpDown);
			MainCamera.gi().AddAimPitch( -2f );
        }
    }
    
    public IEnumerator  DialogAndRetryLevel()
    {
		AudioManager.gi().PlayDecideSE();

		// Grays out the HUD and disables its input while the dialog runs.
		this.SetGrayOut(false);
		YesNoDialogPanel yesNo = this.transform.parent.Find("YesNoDialogPanel").GetComponent<YesNoDialogPanel>();
		
		yield return yesNo.StartDialog( LC.Label("RetryRoomMsg") );
		// On yes, the level restarts without the dialog being hidden. On no, the dialog fades out
		// before the HUD is restored.
		if( yesNo.IsYes() ) {
			StageManager.gi().RetryLevel();
		}
		else {
			yield return yesNo.SetVisible_CR(false);
			this.SetGrayOut(true);
		}
    }

    public IEnumerator  DialogAndSelectStage()
    {
		AudioManager.gi().PlayDecideSE();
		
		this.SetGrayOut(false);
		YesNoDialogPanel yesNo = this.transform.parent.Find("YesNoDialogPanel").GetComponent<YesNoDialogPanel>();
		
		yield return yesNo.StartDialog( LC.Label("LeaveRoomMsg") );
		if( yesNo.IsYes() ) {
            // Leaving loads the menu scene. Staying only lifts the gray-out.
            Global.gi().MyLoadLevel("Menu", -1, -1);
		}
		else {
			this.SetGrayOut(true);
		}
    }

    public IEnumerator  OpenPauseMenuIE()
    {
        AudioManager.gi().PlayDecideSE();

        this.SetGrayOut(false);
		PausePanel pause = this.transform.parent.Find("PausePanel").GetComponent<PausePanel>();

		// Waits for the pause panel to finish before the HUD is restored.
		yield return pause.StartDialog();
		this.SetGrayOut(true);
	}

	public override void OnPress(GameObject obj, bool isPress)
	{
        //  ロード中とか、特殊なタイミングでのボタンボタン連打対策（落ちた、カメラがバグった、しょうがないね……

		if( !isPress && ( !Global.gi().IsLoadingLevel() ) ) {
			// Buttons are dispatched by GameObject name, so renaming a button in the scene
			// disconnects its action.
			if( ( obj.name == "MenuButton" ) ) {
				TutorialPanel.gi().TrySuccessTutorial(TutorialItem.Pause);

                StartCoroutine(OpenPauseMenuIE());
			}
            else if( ( obj.name == "RetryButton" ) ) {
				TutorialPanel.gi().TrySuccessTutorial(TutorialItem.Retry);
				StartCoroutine(this.DialogAndRetryLevel());
			}
            else if( ( obj.name == "NextButton" ) ) {
				AudioManager.gi().PlayDecideSE();
                // Loads the following level and records the current stage name as cleared in save
                // data.
                StageManager.gi().LoadNextLevel();
                Global.gi().saveData.ClearLevel(Global.gi().GetStageName());
			}
            else if( (obj.name == "CameraButton" ) ) {
				AudioManager.gi().PlayDecideSE();
                MainCamera.gi().ToggleFocusMode();
				this.SetFocusButtonLabel(MainCamera.gi().GetFocusMode());
			}
            else if( ( obj.name == "FocusButton" ) ) {
				AudioManager.gi().PlayDecideSE();
                MainCamera.gi().SetModeToFocus();
				TutorialPanel.gi().TrySuccessTutorial(TutorialItem.CameraFocus);
				this.SetFocusButtonLabel(MainCamera.gi().GetFocusMode());
            }
            else if( ( obj.name == "LookButton" ) ) {
				AudioManager.gi().PlayDecideSE();
                MainCamera.gi().SetModeToOverLook();
				TutorialPanel.gi().TrySuccessTutorial(TutorialItem.CameraOverLook);
				this.SetFocusButtonLabel(MainCamera.gi().GetFocusMode());
			}
            else if( ( obj.name == "HintButton" ) ) {
				StageManager.gi().ActivateHint();
				AudioManager.gi().PlayDecideSE();
			}

		}
	}
	
    public void SetFocusButtonLabel(MainCamera.eFocusMode focusMode)
    {
    }

	/// <summary>
	/// Reflects whether SetGrayOut or StartDemoMode last left this component enabled.
	/// </summary>
	public bool IsControllable()		{ return this.enabled; }
	
    /// <summary>
    /// The argument says whether the HUD is usable. False shows GrayBack and disables the panel
    /// controls, the shutter UI and this component's Update. True reverses all of it.
    /// </summary>
    public void SetGrayOut(bool isVisible)
    {
        this.transform.parent.Find("GrayPanel/GrayBack").gameObject.SetActive(! isVisible) ;
		this.nguiPanelManager.SetControllEnable( isVisible );
		ShutterUIPanel.gi().SetGrayOut( isVisible );
		this.enabled = isVisible;
	}

    /// <summary>
    /// Power 0 to 1 fills the back bars and 1 to 2 the front bars, each from 8 up to 648 units.
    /// Power 1.5 gives back bars of 648 and front bars of 0.5*640+8 = 328. Values outside 0 to 2
    /// are clamped.
    /// </summary>
    public void SetGoalPower(float power)
    {
        const int kGoalBarMax = 640;
        float upper = Mathf.Clamp(power,       0f, 1f);
        float lower = Mathf.Clamp(power - 1f,  0f, 1f);

        this.mGoalBarLB.height =  (int)(upper*kGoalBarMax + 8);
        this.mGoalBarRB.height =  (int)(upper*kGoalBarMax + 8);
        this.mGoalBarLF.height =  (int)(lower*kGoalBarMax + 8);
        this.mGoalBarRF.height =  (int)(lower*kGoalBarMax + 8);
    }

    void InitStageSkin(eStageSkin skin)
	{
		Settings s = Global.gi().saveData.mSettings;
		// VeryHigh quality or better turns on hard shadows on DownLight for every skin.
		bool isQualityGrEqVeryHigh = Global.gi().IsQualityGrEq(eQualityLevel.VeryHigh);

		//影落とす
		if( isQualityGrEqVeryHigh ) {
			Light downLight = this.transform.parent.Find("DownLight").GetComponent<Light>();
            downLight.shadows = LightShadows.Hard;
        }

        // Second and third skins enable an effect object at VeryHigh and above, and otherwise fall
        // back to a pulsing _ColorAdd tint on TowerIn. Both then recolor DownLight and enable
        // UpLight.
        if( skin == eStageSkin.eSecond ) {
			if( Global.gi().IsQualityGrEq(eQualityLevel.VeryHigh) ) {
				this.transform.parent.Find("FlameFire").gameObject.SetActive(true);
			}
			else {
				this.mTowerInAddColor0 = SoldanexColor.GetFromHex32(0xF58041FF);
				this.mTowerIn.material.SetColor("_ColorAdd", this.mTowerInAddColor0);
				this.mIsTowerInMaterialCtrl = true;
			}
			Color32 colorGrass = SoldanexColor.GetFromHex32(0xFFA085FF);
			Light downLight = this.transform.parent.Find("DownLight").GetComponent<Light>();
			downLight.color = colorGrass;
			downLight.intensity = 0.8f;
			Light upLight = this.transform.parent.Find("UpLight").GetComponent<Light>();
			upLight.gameObject.SetActive(true);
			upLight.color = colorGrass;
			upLight.intensity = 4f;
        }
        else if( skin == eStageSkin.eThird ) {
			if( isQualityGrEqVeryHigh ) {
				Transform lightUp = this.transform.parent.Find( "LightUp" );
				lightUp.gameObject.SetActive(true);
			}
			else {
				this.mTowerInAddColor0 = SoldanexColor.GetFromHex32(0x418CF5FF);
				this.mTowerIn.material.SetColor("_ColorAdd", this.mTowerInAddColor0);
				this.mIsTowerInMaterialCtrl = true;
			}
			Color32 colorBlack = SoldanexColor.GetFromHex32(0x6AD3FF);
			Light downLight = this.transform.parent.Find("DownLight").GetComponent<Light>();
			downLight.color = colorBlack;
			downLight.intensity = 1f;

			Light upLight = this.transform.parent.Find("UpLight").GetComponent<Light>();
			upLight.gameObject.SetActive(true);
			upLight.color = colorBlack;
			upLight.intensity = 2.5f;
        }
		else if( skin == eStageSkin.eForth ) {
            // The fourth skin hides TowerIn entirely, so no tint is set.
            this.mTowerIn.gameObject.SetActive(false);
		}
		else {
			// Other skins keep a black base tint and leave pulsing off.
			this.mTowerInAddColor0 = Color.black;
		}
	}

    public void SetDebugMode(bool isDebug)
    {
        this.mNextButton.gameObject.SetActive(isDebug);
    }

	/// <summary>
	/// Demo mode stops Update, so no drag or camera input is handled, and hides the interactive
	/// controls.
	/// </summary>
	public void StartDemoMode()
	{
		this.ClearWillRoute();
		this.enabled = false;

		this.mPitchUp.SetActive(false);
		this.mPitchDown.SetActive(false);

		this.mPitchUp.SetActive( false );

		this.mPauseButton.gameObject.SetActive(false);
		this.mRetryButton.gameObject.SetActive(false);
		this.mHintButton.gameObject.SetActive(false);
		this.mFocusButton.gameObject.SetActive(false);
		this.mLookButton.gameObject.SetActive(false);
		this.mLevelLabel.gameObject.SetActive(false);
	}
	
	public void StartRespawn()
	{
		StartCoroutine(this.Respawn_IE());
	}

	/// <summary>
	/// Fades the black overlay in over 0.4 s and holds until 0.6 s. It then fades the overlay out
	/// over 0.4 s and deactivates it.
	/// </summary>
	private IEnumerator  Respawn_IE()
    {
		this.mBlackOut.transform.parent.gameObject.SetActive(true);
		TweenAlpha.Begin( mBlackOut.gameObject, 0.4f,  1f );
		yield return Global.gi().WaitForSeconds( 0.6f );
		TweenAlpha.Begin( mBlackOut.gameObject, 0.4f,  0f );
		yield return Global.gi().WaitForSeconds( 0.4f );
		this.mBlackOut.transform.parent.gameObject.SetActive(false);
	}

}
