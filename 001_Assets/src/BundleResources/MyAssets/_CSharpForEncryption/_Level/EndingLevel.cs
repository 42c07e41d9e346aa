/*
 * Runs the ending demo in the final level. A trigger catches the first PlayerController to enter,
 * and a coroutine walks that player across the check planes in order. The coroutine then poses the
 * player, places the camera and starts the "EndingScr" novel with this object as its event
 * handler. The novel calls back through GetCallbacks to move the camera to named child transforms,
 * erase balls, re-enable shooting, change the player animation, show a white backdrop and load the
 * next scene. Meanwhile each frame pulses the emission color of four shared materials, which are
 * reset to black on destroy and on quit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NCMB;
using SimpleJSON;
using Dictionary = System.Collections.Generic.Dictionary<string, string>;

// ゲームクリア時の、エンディングデモを行う
class EndingLevel : TransCacheBehaviour, INovelEventer
{
	/// <summary>
	/// Visited in array order; each plane's route starts from wherever the player is standing when
	/// the previous plane is reached.
	/// </summary>
	public Plane[] mpCheckPlanes;
	private PlayerController mpDemoPlayer;
    private Animator mpPlayerAnimator;
	private bool mIsDemoStarted = false;
	public StartGate[] mpStartGates;
    public Transform mpCameraPosParent;
    /// <summary>
    /// Filled in Awake from the direct children of mpCameraPosParent, keyed by child name, so a
    /// later child with a duplicate name replaces an earlier one.
    /// </summary>
    private Dictionary<string, Transform> mpCameraPoses = new Dictionary<string, Transform>();
    /// <summary>
    /// Assigned only when the backwhite event runs, which is why OnDestroy checks it before use.
    /// </summary>
    private NGUIComponent mWhiteBack = null;

    #region EmiColor
    /// <summary>
    /// Base emission color taken from Goal in Awake; UpdateGoalPower scales it each frame.
    /// </summary>
    private Color mEmiColor0;
    public Material mpSharedCubeMat;
    public Material mpSharedCubeBottomMat;
    public Material mpSharedCurveMat;
    public Material mpSharedTerrainMat;
    #endregion EmiColor

    #region Awake,Start
    public override bool InitCacheField()
	{
		return false;
    }
    private void Awake()
    {
        foreach (StartGate gate in mpStartGates) { }
        foreach (Transform t in mpCameraPosParent)
        {
            mpCameraPoses[t.name] = t;
        }

        mEmiColor0 = Goal.GetCubeEmiColor0();
    }
    void Start()
    {
		ShutterUIPanel.gi().SetAllActive(false);
    }
    #endregion Awake,Start


    void Update()
    {
        UpdateGoalPower(1.1f);
    }
    void StartDemo()
    {
        base.StartCoroutine(StartDemoIE());
    }
    IEnumerator StartDemoIE()
    {
        // DemoManagerに任せるべきだが、プレイヤー一人に定まっているので、こっちで代行
        GameUIPanel.gi().StartDemoMode();
		TutorialPanel.gi().StartDemoMode();

		if (Debug.isDebugBuild) Debug.Log("Demo Started!", this);

        MainCamera.gi().SetModeToFocus();
        MainCamera.gi().SetAimDistance(150);
        MainCamera.gi().SetAimRotation(Quaternion.Euler(20.75049f, -8.842133f, 3.152813f));
        MainCamera.gi().SetCameraLerp(0.1f);

        // i advances only after the wait loop below ends, so the next route is not requested until
        // the player stands on the current check plane.
        for (int i = 0; i < mpCheckPlanes.Length; )
        {
            Plane check = mpCheckPlanes[i];
            int waitFrame = 0;
            Plane pl = mpDemoPlayer.GetGroundedPlane();
            List<Plane> route;
            if (!FieldManager.gi().IsCanWalkTo(pl, check, out route))
            {
            }
            Debug.Log(string.Format("reach {0}", i), this);
            mpDemoPlayer.StartWalkPlane(route, "Run", 1.5f);
            waitFrame = 0;
            // The only exit from this loop is the player's grounded plane becoming the check
            // plane; the coroutine stays here until then.
            while (mpDemoPlayer.GetGroundedPlane() != check)
            {
                yield return new WaitForEndOfFrame();

                if (Debug.isDebugBuild)
                {
                    waitFrame++;
                    // In debug builds, logs once for every 30 frames of waiting.
                    if ((waitFrame % 30) == 0)
                    {
                        Debug.Log(string.Format("Wait for {0} frames", waitFrame), this);
                    }
                }
            }
            ++i;
        }
        Debug.Log("reached_!");
		yield return Global.gi().WaitForSeconds(0.4f);

		// The player controller stays disabled for the rest of the demo; nothing in this class
		// turns it back on.
		mpDemoPlayer.enabled = false;
		// 本来の歩くポーズはAnimatorなので、片足立ちポーズもanimatorで行う
		mpPlayerAnimator.SetInteger("AnimIdx", (int)PlayerDefine.Idx.OneLeg);

        MainCamera.gi().SetAimPosRot(new Vector3(66.4f,195.8f,-171.2f),Quaternion.Euler(17.41052f,-18.04358f,0.4089162f));

        yield return Global.gi().WaitForSeconds(1.0f);


        {	// エンディングシーンへ
	        NovelEngine ne = NovelEngine.LoadInstance( "EndingScr");

            AudioManager.gi().PlayBGM("Audio/BGM/PerituneMaterial_Pray_3054", -1f, 0.4f, false);

			ne.SetNovelEventer(this);
			// Waits for the whole novel, during which the callbacks from GetCallbacks are invoked.
			yield return StartCoroutine(ne.WaitForEnd());
		}
		yield break;
    }

	// デモのトリガー的コリジョン
	public void OnTriggerEnter(Collider col)
	{
		// The flag makes the demo start only once; later trigger entries are ignored, even by a
		// different PlayerController.
		if (!mIsDemoStarted)
		{
			PlayerController pc = col.GetComponent<PlayerController>();
			if (pc)
			{
				this.mIsDemoStarted = true;
				this.mpDemoPlayer = pc;
                // Expects a child named HumanModel carrying the Animator that OnEvent_Anim and the
                // one-leg pose drive.
                this.mpPlayerAnimator = pc.transform.Find("HumanModel").GetComponent<Animator>();
				StartDemo();
			}
		}
	}


    #region シナリオ関連

    void OnDestroy()
    {
        if (mWhiteBack)
        {
            mWhiteBack.SetHiddenPosition();
        }

        ResetGoalPowerEffect();
    }

    // novel脚本でのシナリオ分岐専用コールバック
    // シナリオ分岐でpos指定を行われた場合に、指定に基づいてカメラを移動して後続処理することを表すコールバック
    // 入力:カメラ位置のid
    // 出力:カメラが移動できてからの後続処理が実行できるコールバック
    public IEnumerator   OnEvent_Camera(Dictionary attributes)
    {
        string pos = attributes["pos"];

        // pos must name one of the children collected in Awake; the Dictionary indexer throws
        // KeyNotFoundException for any other value.
        Transform camPos = mpCameraPoses[pos];

        // The current lerp is saved and 1 is used only while moving to the named pose and waiting
        // for stability, then the old value is restored for later camera moves.
        float lerp = MainCamera.gi().GetCameraLerp();
        MainCamera.gi().SetAimPosRot(camPos.position, camPos.rotation);
        MainCamera.gi().SetCameraLerp(1f);
        yield return MainCamera.gi().WaitForStable();
        MainCamera.gi().SetCameraLerp(lerp);
    }
    // novel脚本で.startGateでEraseballが行われていた場合に、ボールを消滅させる処理を行うことを表すコールバック
    // 出力:ボールを消滅させる処理が終了した際に, 後続の処理も行うことを表すコールバック
    public IEnumerator   OnEvent_Eraseball(Dictionary attributes)
    {
        Ball[] balls = FindObjectsOfType<Ball>();

        foreach (StartGate gate in mpStartGates)
        {
            // Shooting is turned off at every gate first; OnEvent_Shooton turns it back on.
            gate.SetShootable(false);
        }

        foreach (Ball ball in balls)
        {
            // Balls that carry a PlayerController are kept. The 0.3 s wait still runs for each
            // one, so the total wait is 0.3 s times the number of balls found.
            if (ball.GetComponent<PlayerController>() == null)
            {
                EffectManager.gi().ShotCached(ball.mEraseEffect, ball.transform.position, ball.transform.rotation);
                Destroy(ball.gameObject);
            }
            yield return Global.gi().WaitForSeconds(0.3f);
        }

        yield break;
    }
    // novel脚本でstartgateでshootonが行われていた場合, ボール発射を許可する処理を行うことを表すコールバック
    public IEnumerator    OnEvent_Shooton(Dictionary attributes)
    {
        foreach (StartGate gate in mpStartGates)
        {
            gate.SetShootable(true);
        }

        yield break;
    }

    // novelのanimタグにより、プレイヤーのアニメーションの変更を行うことを表すコールバック
    // 入力:key 動作の種類
    public IEnumerator    OnEvent_Anim(Dictionary attributes)
    {
        // The key attribute is translated through PlayerDefine.KeyToIdx into the AnimIdx value
        // that the Animator reads.
        mpPlayerAnimator.SetInteger("AnimIdx", PlayerDefine.KeyToIdx[attributes["key"]]);
        yield break;
    }

    public IEnumerator    OnEvent_Backwhite(Dictionary attributes)
    {
        var panel = Global.gi().GetNovelPanel();
        // The reference is kept so that OnDestroy can move the backdrop back to its hidden
        // position.
        mWhiteBack = panel.Find("MessagePanel/WhiteBack").GetComponent<NGUIComponent>();
        mWhiteBack.SetVisible(true);
        yield return mWhiteBack.WaitForEased();
	}
	public IEnumerator OnEvent_Loadnext(Dictionary attributes)
	{
		// ムービー視聴からだったらホームに帰るだけ
		if (Global.gi().mIsMovieMode)
		{
            // The movie-mode flag is cleared before going to Menu. Otherwise, the branch below
            // records the current level as cleared in the save data before loading the lobby.
            Global.gi().mIsMovieMode = false;
            Global.gi().MyLoadLevel("Menu", -1, -1);
		}
		else
		{
			// 次シーンへ
			Global.gi().saveData.ClearLevel(StageManager.gi().GetLevelName());
			Global.gi().MyLoadLevel("Layer4Lobby", 45, 90);
		}

		yield return Global.gi().WaitForSeconds(1.0f);

        // The callback finishes only after the 1 s delay and after level loading reports done.
        while (Global.gi().IsLoadingLevel())
        {
            yield return new WaitForEndOfFrame();
        }
    }


    #endregion シナリオ関連


    #region コールバック辞書
    public Dictionary<string, NovelEventCallback> GetCallbacks()
    {
        // Builds a new dictionary on every call; the keys are the event names used by the novel
        // script.
        Dictionary<string, NovelEventCallback> callbacks = new Dictionary<string, NovelEventCallback>();

        callbacks.Add("camera", new NovelEventCallback(OnEvent_Camera));
        callbacks.Add("eraseball", new NovelEventCallback(OnEvent_Eraseball));
        callbacks.Add("shooton", new NovelEventCallback(OnEvent_Shooton));
        callbacks.Add("anim", new NovelEventCallback(OnEvent_Anim));
        callbacks.Add("backwhite", new NovelEventCallback(OnEvent_Backwhite));
        callbacks.Add("loadnext", new NovelEventCallback(OnEvent_Loadnext));

        return callbacks;
    }
    #endregion コールバック辞書

    #region goal光る
    void UpdateGoalPower(float goalPower)
    {
        float EmiRate = 1f;
        float phase = MathUtil.CalcPhaseRad(Time.frameCount + 49, 2);
        // The sine factor keeps brightness between 0.4 and 1.0 of the base color: sin = 1 gives
        // 1.0 and sin = -1 gives 0.4. All renderers sharing these materials pulse together.
        Color eColor = mEmiColor0 * EmiRate * ((0.7f + 0.3f * Mathf.Sin(phase)));

        mpSharedCubeBottomMat.SetColor("_EmissionColor", eColor);
        mpSharedCurveMat.SetColor("_EmissionColor", eColor);
        mpSharedCubeMat.SetColor("_EmissionColor", eColor);
        mpSharedTerrainMat.SetColor("_EmissionColor", eColor);
    }
    void OnApplicationQuit()
    {
        ResetGoalPowerEffect();
    }

    void ResetGoalPowerEffect()
    {
        // Black clears the emission that UpdateGoalPower set on the shared materials.
        mpSharedCubeBottomMat.SetColor("_EmissionColor", Color.black);
        mpSharedCurveMat.SetColor("_EmissionColor", Color.black);
        mpSharedCubeMat.SetColor("_EmissionColor", Color.black);
        mpSharedTerrainMat.SetColor("_EmissionColor", Color.black);
    }
    #endregion
}
