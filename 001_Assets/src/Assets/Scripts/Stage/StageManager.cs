/*
 * Runs per-scene stage setup and per-frame bookkeeping for the active level, and other scripts
 * reach it through gi(), which returns the instance stored in Awake. Awake turns the scene name
 * into a 1-based level ID through StageList, picks the skin, builds the FieldManager and, when a
 * StageHint resource exists for the stage, spawns a TrailHintDirector to replay it. Start takes
 * the route preview material from a Plane and chooses background music. Update pulses that
 * material and counts down the respawn delay that WillRespawn arms. Level loading, the hint and
 * skip queries and the clear restriction convert mLevelID back to the zero-based StageList index.
 */
using UnityEngine;

public class StageManager : MonoBehaviour
{
    private static StageManager instance;

	public const int LEVEL_MAX = 7;

	public static StageManager gi()
	{
		return instance;
	}

	/// <summary>
	/// 1-based: the StageList index plus one, so a scene not registered in StageList (index -1)
	/// yields 0.
	/// </summary>
	int mLevelID;

	Material mpSharedRoutePreviewMat;

	public  Plane         mpTestFrom;
	public  Plane         mpTestTo;

	FieldManager mFieldManager;

    private eStageSkin mStageSkin;  /* ステージスキン */

	int mFrameCount;
	int mRespawnWait;

    StageHint mStageHint;
    TrailHintDirector mTrailHintDirector;



	void Awake()
	{
		instance = this;
        mLevelID = StageList.GetStageIdx(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name) + 1;
		mStageSkin = StageList.GetStageSkin(mLevelID - 1);
        mFrameCount = 0;
		mFieldManager = new FieldManager();
		mFieldManager.InitFieldObjects(transform);
		mFieldManager.mpTestFrom = mpTestFrom;
		mFieldManager.mpTestTo   = mpTestTo;


        /* HintObject Initialize */
        mStageHint = SoldanexAst.TryLoadSerializeResource<StageHint>("StageHint/" + Global.gi().GetStageName());

        // Stages without a recorded hint leave mTrailHintDirector null, and ActivateHint checks
        // for that before using it.
        if (mStageHint == null)
        {
            Debug.LogWarning("StageHint/" + Global.gi().GetStageName() + " is not found");
        }
        else
        {
            GameObject directorObject = Instantiate<GameObject>(
                Resources.Load<GameObject>("Prefab/Game/StageObj/TrailHintDirector"));
            directorObject.transform.parent = transform;
            mTrailHintDirector = directorObject.GetComponent<TrailHintDirector>();
            mTrailHintDirector.SetStageHint(mStageHint);
        }

        Global.gi().Save();
	}

	void Start()
	{
        Plane plane = FindObjectOfType<Plane>();
        // sharedMaterial rather than material, so the emission pulse in Update recolours every
        // renderer using this material at once; it comes from one Plane found in the scene.
        mpSharedRoutePreviewMat = plane.transform.Find("Top").GetComponent<MeshRenderer>().sharedMaterial;

        /* ステージ毎に BGM を切り返る */
        int newBGMIndex = (int)mStageSkin;
        string levelName = Global.gi().GetStageName();
        // Intro, lobby and ending stages force index -1, so the default branch stops the music
        // instead of playing a skin track.
        if (   levelName == "IntroCurve"
            || levelName == "Layer2Lobby"
            || levelName == "Layer3Lobby"
            || levelName == "Layer4Lobby"
            || levelName == "EndingLevel")
        { newBGMIndex = -1; }

        // Cases 0 to 3 are the integer value of the stage skin, and each case plays its own track.
        switch (newBGMIndex)
        {
            case 0:
                AudioManager.gi().PlayBGM("Audio/BGM/sh_01_39340", -1f, 0.4f);
                break;
            case 1:
                AudioManager.gi().PlayBGM("Audio/BGM/PerituneMaterial_Scary_loop2_50", -1f, 0.4f);
                break;
            case 2:
                AudioManager.gi().PlayBGM("Audio/BGM/PerituneMaterial_Ice_Cave_21347", -1f, 0.4f);
                break;
            case 3:
                AudioManager.gi().PlayBGM("Audio/BGM/PerituneMaterial_Wonder2_4566", -1f, 0.4f);
                break;
            default:
                AudioManager.gi().StopBGM();
                break;
        }
    }

	void Update()
	{
        if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.H))
        {
            ActivateHint();
        }

        // The brightness factor 0.7 + 0.3·sin(phase) swings between 0.4 and 1.0. The phase is
        // (frameCount % 60) / 30 · 2π, which completes a cycle every 30 frames: frame 0 gives 0.7,
        // and frame 15 gives 0.7 again.
        mpSharedRoutePreviewMat.SetColor("_EmissionColor", new Color(1f, 0.5f, 0.5f) * (0.7f + 0.3f * Mathf.Sin(Time.frameCount % 60 * 1f / 30f * 2f * Mathf.PI)));

		// Counts down the 15 frames armed by WillRespawn. Respawn fires once, on the Update where
		// the counter reaches zero, and a zero counter does nothing.
		if (mRespawnWait > 0)
		{
			mRespawnWait--;
			if (mRespawnWait <= 0)
			{ PlayerController.gi().Respawn(); }
		}
		
		mFrameCount++;
	}

	void OnApplicationQuit()
	{
		// Restores the unpulsed base colour. The material is shared, and in the editor changes to
		// a shared material persist in the asset.
		mpSharedRoutePreviewMat.SetColor("_EmissionColor", new Color(1f, 0.5f, 0.5f));
	}

	public string GetLevelName()
	{ return StageList.GetStageID(mLevelID - 1); }

	public int GetLevelId()
    {
        return mLevelID;
    }

	public void LoadNextLevel()
	{
        int currentLevelIndex = mLevelID - 1;

        // On the last stage in StageList, the ending scene is loaded instead of asking StageList
        // for a next level.
        if (currentLevelIndex == StageList.GetProductStageNum() - 1)
        {
            Global.gi().MyLoadLevel("EndingAft", 45, 90);
        }
        else
        {
            // GetNextLevel returns the active scene's name for an out-of-range index, so an
            // unregistered scene (ID 0, index -1) reloads itself.
            string strNextLevel = StageList.GetNextLevel(mLevelID - 1);
            Global.gi().MyLoadLevel(strNextLevel);
        }
    }

	public void RetryLevel()
	{
		Global.gi().MyLoadLevel(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
	}

	/*------------------------------*/
	/*           Skin               */
	/*------------------------------*/
	/// <summary>
	/// ステージのスキン0(Normal), 1(Forest), 2(Ice, 3(Rainbow)を返す
	/// </summary>
	public eStageSkin GetStageSkin()
	{ return mStageSkin; }

    /**
     * 移動経路を表示する
     */
    public void ActivateHint()
    {
        if (mTrailHintDirector != null)
        {
            mTrailHintDirector.Activate();
        }
        else
        {
            Debug.LogWarningFormat(this, "Hint is not recorded.");
        }
    }

    /// <summary>
    /// Both of these queries key the save data by Global's stage name, not by mLevelID.
    /// </summary>
    public bool IsHintOpenOnCurrent()
    {
        string stageName = Global.gi().GetStageName();
        return Global.gi().saveData.IsHintOpen(stageName);
    }

	public bool IsSkipOpenOnCurrent()
	{
		string stageName = Global.gi().GetStageName();
		return Global.gi().saveData.IsSkipUsed(stageName);
	}

	public int GetFrameCount()
	{ return mFrameCount; }

	public bool IsWillRespawn()
	{ return mRespawnWait > 0; }

	public void WillRespawn()
	{
		// Respawn comes 15 Update calls later, and IsWillRespawn reports true for the whole wait.
		mRespawnWait = 15;
		GameUIPanel.gi().StartRespawn();
		MainCamera.gi().SetFocusPoint(MainCamera.gi().GetCurrentFocus(), 0.5f);
	}


    /**
	 * Tell if clearing is forbidden: the key stage without the extra stage item
	 */
	public bool IsClearForbidden()
	{
		bool has_item = Global.gi().saveData.HasItem(eStoreItem.ExtraStage);
		bool is_key_stage = IsExtraOpenKeyStage();
		// Clearing is forbidden only when the ExtraStage item is missing and this is the key
		// stage; owning the item always allows clearing.
		return has_item ? false : is_key_stage;
	}

    public bool IsExtraOpenKeyStage()
    {
        // This passes the zero-based index; StageList treats only index 34 as the key stage.
        bool ret = StageList.IsExtraOpenKeyStage(mLevelID - 1);

        return ret;
    }
}
