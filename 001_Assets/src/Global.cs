/*
 * Persistent singleton that survives scene changes and holds the game's shared state: the save
 * data and its encrypted file I/O, the persistent novel UI root, banner and interstitial ads,
 * scene loading behind a loading screen, a global pause that affects particles and looping audio,
 * playback speed, and input waits used by novel scripts. Awake builds the UI root, loads the save
 * and reads the kanban and papyrus JSON tables that the completion and collection counters later
 * query. Most other classes reach it through gi(), which creates the object on first use. Update
 * keeps the previous pause states, the widget refresh and the playback speed current every frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using MiniJSON;
using UnityEngine.Advertisements;

/// <summary>
/// シーンをこえてまで生存しなくてはいけないデータ用のシングルトン
/// </summary>
public class Global : MonoBehaviour {

// ENUM
	public enum eBuildType
	{
		NORMAL	//通常盤
	}

	/// <summary>
	/// Only two values exist: particles pause for anything other than eAllActive, and looping audio
	/// pauses for anything other than eAllActive.
	/// </summary>
	public enum ePauseState
	{
		eAllActive	= 0,
		eAllStop	= 2,
	};


//----
// CONSTANTS
	public const  int LAYER_DEFAULT		= 0;
	public const  int LAYER_UI3D		= 8;
	public const  int LAYER_PLANE		= 9;
	public const  int LAYER_UI			= 5;	// NGUIの2DUIレイヤ UiMask
	public const  int LAYER_UI_DISABLE	= 11;
	public const  int LAYER_UI_SHATTER	= 12;	// 演出用レイヤ (呼吸UI、波紋移動UI)
	public const  int LAYER_FOCUS		= 31;

	public const int	FRAMERATE_DEFAULT	= 30;
	/// <summary>
	/// Fixed step of about 0.0333 s; the DeltaTime helpers scale it by the playback speed instead
	/// of reading Time.deltaTime.
	/// </summary>
	public const float	INV_FRAMERATE		= 1/30f;
	public const float	scTileSize			= 10f;

	public const int SCREEN_WIDTH_DEFAULT	= 1280;
	public const int SCREEN_HEIGHT_DEFAULT	= 720;

	public const string cUnityAdsGameId = "YOUR_UNITY_ADS_GAME_ID";
	//---
	// Google
	public const string cGooglePublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
	public const string cAdUnitIdBanner 		= "YOUR_BANNER_AD_UNIT_ID";	// Banner
	public const string cAdUnitIdInterstitial	= "YOUR_INTERSTITIAL_AD_UNIT_ID";	// Interstitial

	public const int cAdUiSize = 60;		// 広告バナー分


//----
// STATIC
	private static Global	instance = null;
	/// <summary>
	/// Set in OnApplicationQuit so that other code can tell a shutdown apart from a normal destroy.
	/// </summary>
	public  static bool		isApplicationQuit;
	private static GameObject container;

//----
// MEMBER FIELD
	// プロパティ参照
	public bool mIsMovieMode { get; set; }		// Movie再生モード

	// セーブデータ
	private SaveData mSaveData		= null;
	/// <summary>
	/// Filled by LoadSaveData in Awake, so it is non-null once Awake has run.
	/// </summary>
	public SaveData saveData { get{ return mSaveData; } }


	// 現在再生中のNovelEngine
	private NovelEngine mPlayingNovelEngine	= null;

	// 広告
	private BannerView			mBannerView		= null;
	private InterstitialAd		mInterstitial	= null;
	private bool				mIsShowInterstitialNextScene = false; // 次シーンでインタースティシャルを表示するか

	private AdSize				mBannerSize;
	private AdPosition			mAdPosition;

	// アニメーション中のWidget
	private UIWidget[]	mSceneWidgets	= null;
	/// <summary>
	/// Seconds left during which Update marks every UIWidget as changed; NotifyUIEaseTime only ever
	/// raises it.
	/// </summary>
	private	float		mUIEaseTime		= 0f;

	// デモ用：読めました
	private bool mIsWaitDecide = false;

	// Loading Levelフラグ
	private bool mIsMyLoadingLevel	= false;

	// 再生速度
	private float mViewPlaySpeed;
	public float mViewPlaySpeedDirectionRate	{ get; set; }		// 演出上の再生速度倍率
	public float mViewPlaySpeedSettingRate		{ get; set; }		// 再生バーによる再生速度倍率
	public float mViewPlaySpeedTimeConditionRate{ get; set; }		// 対象となる条件による再生速度倍率

	// デバッグ表示フラグ
	private bool mIsDebugDraw;
	public bool isDebugDraw { get { return mIsDebugDraw; } }

	private bool mIsDebugPrint  = false;

	private bool mIsDebugUiOff	= false;
	public  bool isDebugUiOff { get { return mIsDebugUiOff; } }

	// 巡回モード
	private bool mIsPatrolMode = false;
	
	// 描画空間
	private Transform mUI3DPanel;
	private Transform mNovelUIPanel;
	private Transform mFPSPanel;

	// ConfirmDialog
	private DialogPanel	mDialogPanel;

	// 看板
	private int mKanbanNum;
	/// <summary>
	/// Holds every product stage found in KanbanInfo, including stages with an empty path, so a key
	/// here does not by itself mean a kanban exists (see IsExistKanban).
	/// </summary>
	private Dictionary<string,string>	mKanbanPathes		= new Dictionary<string, string>();
	/// <summary>
	/// Dense index 0..mKanbanNum-1 over only the stages whose kanban path is non-empty.
	/// </summary>
	private Dictionary<int,string>		mKanbanIdxToStageNames = new Dictionary<int, string>();

	// パピルス
	private Dictionary<string, int>	mPapyrusIds			= new Dictionary<string, int>();

	//---
	// BANNER
	// 配置座標いじれないのでシーンチェンジのタイミングで入れる
	private int mInterstitialRestCount;

	// ワーキングファイルパス
	private string cSaveDir;
	private string cSaveFile;

	// シーン機能
	private ePauseState	mPauseState			= ePauseState.eAllActive;
	/// <summary>
	/// Update shifts these one slot per frame so that IsChangePauseState can report a change over
	/// two frames.
	/// </summary>
	private ePauseState	mPauseStatePreFrame	= ePauseState.eAllActive;
	private ePauseState	mPauseStatePrePreFrame	= ePauseState.eAllActive;

	private string		mPreLevel = null;

	// ローディング画面
	private GameObject	mLoadingUI;

	// ツールチップ
	private Transform	mTooltipPanel;



//----
	// STATIC
	public static Global gi() {
		// AddComponent runs Awake at once, while instance is still null, so Awake's duplicate
		// check passes for the object created here.
		if (!instance) {
			container = new GameObject();
			container.name = "Global";
			instance = container.AddComponent(typeof(Global)) as Global;
		}

		return instance;
	}
	

	/*--------------------------
		NOVEL
		渡し先がUICameraじゃない
	---------------------------*/
	public Transform GetNovelPanel() {
		return mNovelUIPanel;
	}

	public Transform GetNovelCamera() {
		// Looks up the camera as a sibling named "2DCamera" under the novel UIRoot.
		return mNovelUIPanel.parent.FindChild ("2DCamera");
	}

	public Transform GetUI3DPanel() {
		if(!mUI3DPanel) {
			InitUI3DPanel();
		}
		return mUI3DPanel;
	}
	/// <summary>
	/// Builds the UI3D root at identity on layer 8 with the scale from UIUtil, so its contents line
	/// up with the NGUI camera that renders that layer.
	/// </summary>
	private void InitUI3DPanel() {
		GameObject go = new GameObject("UI3DPanel");
		SoldanexVec.LocalAllIdentity(go.transform);
		go.layer = LAYER_UI3D;
		// NGUIのカメラと描画位置をあわせたり
		// NGUIのカメラのLayerが8(UI3D)
		go.transform.localScale = UIUtil.UI3DDefaultScale();
		mUI3DPanel = go.transform;
	}


//---
	// UNITY_FUNC
	void Awake() {
		//---
		// Save:各デバイス上の永続領域
		cSaveDir 	= Application.persistentDataPath + "/save";
		cSaveFile	= Application.persistentDataPath + "/save/save.dat";

		// A second Global, such as one placed in a scene, removes itself before creating any UI or
		// loading data.
		if (instance != null) {
			DestroyImmediate(this.gameObject);
			return;
		}

		DontDestroyOnLoad(this);

		Application.targetFrameRate = Global.FRAMERATE_DEFAULT;

		//  UI3D
		InitUI3DPanel();

		// Novel
		var go = (GameObject)Instantiate(Resources.Load("Prefab/UI/NovelEngine/UIRoot2DNovel"),
											Vector3.zero, Quaternion.identity);
		go.name = "UIRoot2DNovel";	// Novel用の UIRootにしておく。はじめから
		// These children must exist in the UIRoot2DNovel prefab; Find returns null otherwise and
		// the GetComponent call would throw.
		mNovelUIPanel = go.transform.FindChild("NovelPanel");
		mDialogPanel = go.transform.Find("DialogPanel").GetComponent<DialogPanel>();
		InitOverUi(go.transform);
		DontDestroyOnLoad(go);	// 他シーンでも生存できるようにする

	
		// Localization
		if (!MyLocalize.LoadDictionary ()) {
			Debug.LogError ("Cannot load localize dictionary");
		}

		//---
		// SaveDataロード
		LoadSaveData();
		mViewPlaySpeed = 1f;
		mViewPlaySpeedDirectionRate = 1f;
		mViewPlaySpeedSettingRate = 1f;
		mViewPlaySpeedTimeConditionRate = 1f;
		mIsMovieMode = false;

		// Debug表示
		SetIsDebugDraw(Debug.isDebugBuild);
		mIsDebugUiOff = false;	// ビルド時に消えるようにする。

		// 広告状態更新
		mInterstitialRestCount = 1;

		// Must run after StageList is usable, because the kanban table is built by walking the
		// product stage list.
		LoadJsonData();

		//---
		// UnityAds
		if( ! Advertisement.isInitialized )
		{
			Advertisement.Initialize( cUnityAdsGameId );
		}


	}
	/// <summary>
	/// In debug builds, every object implementing IUseToggleDebug is told the new flag; in other
	/// builds only the local flag and NGUI raycast debugging change.
	/// </summary>
	private void SetIsDebugDraw(bool isDebugDraw) {
		mIsDebugDraw = isDebugDraw;
		NGUIDebug.debugRaycast = mIsDebugDraw;

		if(Debug.isDebugBuild) {
			var debugObjs = InterfaceHelper.FindObjects<IUseToggleDebug>(false);
			foreach(var debugObj in debugObjs) {
				debugObj.SetDebugMode(mIsDebugDraw);
			}
		}
	}
	private void InitOverUi(Transform overUiRoot) {
		Transform tmpFPSPanel = overUiRoot.Find("FPSPanel");
		tmpFPSPanel.gameObject.SetActive (true);
		mFPSPanel = tmpFPSPanel;
	}
	void OnApplicationQuit() {
		isApplicationQuit = true;
	}
	/// <summary>
	/// Only one load may run at a time; a second call while one is running is logged and dropped,
	/// not queued.
	/// </summary>
	public void MyLoadLevel(string level, int easeTimeIn=-1, int easeTimeOut=-1) {
		if( IsLoadingLevel() ) {
			Debug.LogWarning("call MyLoadLvel() on other loading. please check IsLoadingLevel()");
			return;
		}
		
		StartCoroutine( MyLoadLevelIE(level, easeTimeIn, easeTimeOut) );
	}
	public string GetPreLevel() {
		return mPreLevel;
	}
	/// <summary>
	/// Control path: record the current scene as the previous level, show the loading UI and wait
	/// for its cover-in, clear the effect cache, load the scene, tell the loading UI, then queue an
	/// interstitial.
	/// </summary>
	private IEnumerator MyLoadLevelIE(string level, int easeTimeIn=-1, int easeTimeOut=-1) {

		mIsMyLoadingLevel = true;


		mPreLevel = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

		var loadingGo = (GameObject)Instantiate (Resources.Load ("Prefab/UI/Loading"),
												Vector3.zero, Quaternion.identity);
		// The loading UI goes under the DontDestroyOnLoad novel root, so it survives the LoadScene
		// call below.
		loadingGo.transform.parent = mNovelUIPanel.parent;
		mLoadingUI = loadingGo;
		Loading loading = loadingGo.GetComponent<Loading> ();
		loading.SetEaseTime (easeTimeIn, easeTimeOut);

		// The scene switch waits until the loading view reports ready, so the old scene is covered
		// before it is unloaded.
		while (!loading.IsLoadViewReady()) {
			yield return new WaitForEndOfFrame ();		
		}

		// エフェクトのキャッシュから強いの以外を削除
		EffectManager.gi().ClearEffectCache();

		// ロード
		UnityEngine.SceneManagement.SceneManager.LoadScene(level);

		// ロードしたら、Loadingに currentSceneが読みこまれたことを伝える。
		loading.LoadEnd();

		// Ad Load
		RequestInterstitial();

		// The flag clears in the same frame LoadScene is called, so IsLoadingLevel goes false
		// before the loading UI finishes its ease-out.
		mIsMyLoadingLevel = false;
	}
	public bool IsLoadingLevel() {
		return mIsMyLoadingLevel;
	}


	//
	/*--------------------------
		Ad : Banner
	---------------------------*/
	public bool RequestBanner(AdPosition position)
	{
		if( gi().IsDebugPrint() )			Debug.Log( "Ad:" + position );
		if( saveData.HasItem(eStoreItem.NoAd) )		return false;
		// Returns true without reloading when a banner already exists at the requested position; a
		// different position destroys the old banner first.
		if (mAdPosition == position && mBannerView != null) return true;

		if (mBannerView != null) HideBanner ();

		string adUnitId	= cAdUnitIdBanner;
		mBannerSize = AdSize.Banner;
		mBannerView = new BannerView (adUnitId, mBannerSize, position);

		var request = BuildAdRequest ();	// 広告リクエスト作成

		mBannerView.LoadAd (request);

		// A bottom banner moves the FPS panel to y -300, which is 60 units (cAdUiSize) above the
		// -360 used with no banner or a top banner.
		if( position == AdPosition.Bottom ) {
			mFPSPanel.localPosition = new Vector3 (-200, -300, 0);
		} else {
			mFPSPanel.localPosition = new Vector3 (-200, -360, 0);
		}
		mAdPosition = position;
		return true;
	}
	//

	/*--------------------------
		Ad : Interstitial
	---------------------------*/
	public bool RequestInterstitial()
	{
		// At most one interstitial is held at a time, and owners of the NoAd item never load one.
		if (Global.gi ().saveData.HasItem (eStoreItem.NoAd)) {
			if( gi().IsDebugPrint() )
				Debug.Log ("Cancel Load Ad: Interstitial (has \"NoAd\" )");
			return	false;
		}

		if (mInterstitial != null) {
			if( gi().IsDebugPrint() )
				Debug.Log ("Cancel Load Ad: Interstitial (already loaded.)");
			return false;
		}
		if( gi().IsDebugPrint() )
			Debug.Log ("Load Ad: Interstitial");

		string adUnitId	= cAdUnitIdInterstitial;
		mInterstitial = new InterstitialAd (adUnitId);
		var request = BuildAdRequest ();
		mInterstitial.LoadAd (request);

		// Closing the ad reloads a new one through OnAdClosed, so another interstitial is ready
		// for the next show.
		mInterstitial.OnAdClosed += OnAdClosed;
		return true;
	}
	/// <summary>
	/// Frees the shown ad and clears the field before requesting again; otherwise
	/// RequestInterstitial would refuse as already loaded.
	/// </summary>
	private void OnAdClosed(object sender, System.EventArgs e) {
		mInterstitial.Destroy ();
		mInterstitial = null;
		RequestInterstitial ();
	} 

	//
	private AdRequest BuildAdRequest() {
		var requestBuilder = new AdRequest.Builder ();
		return requestBuilder.AddTestDevice (AdRequest.TestDeviceSimulator).AddTestDevice("YOUR_TEST_DEVICE_ID").Build ();
	}
	/*--------------------------
		変数更新のみ
	---------------------------*/
	public bool UpdateAndCheckIsNextShowInterstitial(){
		// Counter only, no ad is shown here. It starts at 1 from Awake: the first call decrements
		// it to 0 and returns false, and the next call resets it and returns true.
		if (saveData.HasItem (eStoreItem.NoAd)) {
			return false;
		}

		if (mInterstitialRestCount <= 0) {
			
			// Random.Range with int arguments excludes the upper bound, so this always gives 1,
			// and true comes back on every second call.
			mInterstitialRestCount = UnityEngine.Random.Range (1, 2);
			return true;
		}
		
		mInterstitialRestCount --;

		return false;

	}
	// インステ実表示関数
	public bool TryShowInterstitial(){

		// NoAd をもっていたら破棄

		if (gi ().saveData.HasItem (eStoreItem.NoAd)) {
			
			if( gi().IsDebugPrint() )
				
				Debug.Log ("Cancel Show Ad: Interstitial (has \"NoAd\" )");
			
			return	false;
		}
			
		mInterstitial.Show ();
		return true;
	}
	//

	/*--------------------------
		Ad : HIDE
	---------------------------*/
	public void HideBanner()
	{
		// Safe to call with no banner; the FPS panel still returns to its no-banner position.
		if (mBannerView != null) {
			mBannerView.Hide ();
			mBannerView.Destroy ();
			mBannerView = null;
		}

		if ( mFPSPanel != null ) {
			mFPSPanel.localPosition = new Vector3 (-200, -360, 0);
		}
	}

	/*--------------------------
		セーブ
	---------------------------*/
	public void Save() {
		// Save can run before LoadSaveData has made a SaveData, so an empty one is created to
		// write.
		if(null==mSaveData) {
			mSaveData = new SaveData();
		}

		try {
			// The stamp is set before writing, and LoadSaveData logs it in debug builds.
			mSaveData.mTimeStamp = System.DateTime.Now;

			if (!Directory.Exists (cSaveDir)) {
				Directory.CreateDirectory (cSaveDir);	// 自身Dirを含んで再帰的に作成
			}

			// The file is opened without truncation, and the serialized bytes pass through
			// EncryptionStream, which LoadSaveData uses again when reading.
			using (var fs = File.Open (cSaveFile, FileMode.OpenOrCreate , FileAccess.ReadWrite , FileShare.Delete)) {
				var es = new EncryptionStream (fs);

				FPSPanel.gi().StartSaving();

				BinaryFormatter bf = new BinaryFormatter ();
				// Only IOException is caught here; any other serializer exception reaches the
				// caller.
				bf.Serialize (es, mSaveData);

				if (Debug.isDebugBuild) Debug.Log ("Save SaveData.");
			}
		} catch (IOException e) {
			Debug.LogException (e);
		}
	}

	/// <summary>
	/// Bit masks for raycasts and cameras: 1&lt;&lt;5 = 32 for UI, 1&lt;&lt;12 = 4096 for shatter,
	/// 1&lt;&lt;9 = 512 for plane.
	/// </summary>
	public static int GetUILayerMask()			{ return (1 << LAYER_UI); }
	public static int GetUIShatterLayerMask()	{ return (1 << LAYER_UI_SHATTER); }
	public static int GetPlaneLayerMask()		{ return (1 << LAYER_PLANE); }
	
	/*--------------------------
		セーブデータ復帰
	---------------------------*/
	private void LoadSaveData() {
		// A fresh SaveData is set first so that a missing or unreadable file still leaves usable
		// defaults.
		if( null == mSaveData ) {
			mSaveData = new SaveData();
		}
		if (File.Exists (cSaveFile)) {
			try {
				using (var fs = File.Open (cSaveFile, FileMode.Open)) {
					var  es = new EncryptionStream(fs);
					BinaryFormatter bf = new BinaryFormatter ();
					bf.Binder = new SoldanexSerializationBinder ();
					// Deserializes through EncryptionStream with the custom binder, replacing the
					// default instance as a whole.
					mSaveData = (SaveData)bf.Deserialize (es); // direct restore

					if (Debug.isDebugBuild) Debug.Log ("Load SaveData saved at: " + mSaveData.mTimeStamp.ToString());
				}
			} catch (System.Exception e) {
				// 壊れたセーブは読まず、新しいセーブデータで始める
				Debug.LogException (e);
			}
		}
	}

	// 各話のページ参照
	public int GetNovelPathReadCounts(string name) {
		// Null or empty names and names never recorded read as 0.
		if(!string.IsNullOrEmpty(name) && mSaveData.mNovelPathReadCounts.ContainsKey(name) ) {
			return	mSaveData.mNovelPathReadCounts[name];
		} else {
			return 0;
		}
	}
	public void SetNovelPathReadCounts(string name, int val) {
		// Each call writes the whole save file at once.
		mSaveData.mNovelPathReadCounts[name] = val;
		Save ();
	}


	/*--------------------------
		UNITY_FUNC
	---------------------------*/

	void Update () {
		// Forces debug drawing off every frame in non-debug builds.
		if( ! Debug.isDebugBuild )	SetIsDebugDraw(false);

		// Shift order matters: the oldest state is copied before the newer one overwrites its
		// source.
		mPauseStatePrePreFrame = mPauseStatePreFrame;		// とりあえず、初期化はしない
		mPauseStatePreFrame = mPauseState;

		// ウィジットの変更を通知し続ける。
		if(mUIEaseTime > 0f) {
			// The widget list is cached and re-scanned only when it is null or one of its entries
			// has been destroyed.
			if(null==mSceneWidgets) {
				mSceneWidgets = (UIWidget[])GameObject.FindObjectsOfType(typeof(UIWidget));
			} else {
				foreach(var w in mSceneWidgets) {
					if(null==w || null==w.gameObject) {
						mSceneWidgets = (UIWidget[])GameObject.FindObjectsOfType(typeof(UIWidget));
					}
				}
			}
			foreach(var w in mSceneWidgets) {
				w.MarkAsChanged();
			}
			// Counts down in real frame time, so the refresh stops once the longest notified ease
			// time has passed.
			mUIEaseTime -= Time.deltaTime;
		}

		// セーブ
		if(Debug.isDebugBuild && Input.GetKeyDown(KeyCode.Q)) {
			gi().Save();
			AudioManager.gi().PlaySuccessSE();
		}

		// READ待ち
		if(mIsWaitDecide && Input.GetButtonDown("Decide")) {
			// One Decide press ends every wait started by WaitForDecide or WaitOrDecide, since
			// they share this flag.
			mIsWaitDecide = false;
		}

		// 再生速度
		{
			// Effective speed is the product of the three rates; for example direction 2,
			// condition 1 and setting 0.5 give 1.
			float speed = mViewPlaySpeedDirectionRate * mViewPlaySpeedTimeConditionRate * mViewPlaySpeedSettingRate;
			if( Input.GetKey (KeyCode.LeftShift)) {
				if( Debug.isDebugBuild && Input.GetKey (KeyCode.LeftControl)) {
					speed *= 1f;
				} else {
					speed *= 1f;
				}
			}
			mViewPlaySpeed = speed;
			if(Debug.isDebugBuild && Input.GetKeyDown(KeyCode.U)) {
				Debug.Log("Toggle Debug Draw");
				SetIsDebugDraw( ! mIsDebugDraw);
			}
		}
	}

	//---
	// マクロ機能：ゲーム内でのPause(Platformの中断？)とは違うので、名称：マクロPause
	public bool SetPauseState(ePauseState pauseState) {
		// Returns false and touches nothing when the state is unchanged, so repeated calls do not
		// restart paused particles or audio.
		if(mPauseState != pauseState) {
			// パーティクル
			var ps = (ParticleSystem[])GameObject.FindObjectsOfType(typeof(ParticleSystem));
			foreach(var particle in ps) {
				if(pauseState == ePauseState.eAllStop) {
					particle.Pause();
				} else {
					particle.Play();
				}
			}
			// ループサウンド
			var audios = (AudioSource[])GameObject.FindObjectsOfType(typeof(AudioSource));
			foreach(var audio in audios) {
				// Only looping sources change, and any on an object named "model" are left alone;
				// one-shot sounds keep playing through a stop.
				if(audio.loop && audio.gameObject.name != "model") {
					if(ePauseState.eAllActive == pauseState) {
						audio.Play();
					} else {
						audio.Pause();
					}
				}
			}
			// Each pause or resume scans the whole scene for ParticleSystem and AudioSource
			// objects.
			mPauseState = pauseState;
			return true;
		} else {
			return false;
		}
	}
	public ePauseState GetPauseState() {
		return mPauseState;
	}
	public bool IsChangePauseState() {
		// Example: a switch to eAllStop gives current != previous for the rest of that frame;
		// after the next Update's shift, previous != pre-previous; after one more Update all three
		// match and this returns false.
		return mPauseState != mPauseStatePreFrame || mPauseStatePreFrame != mPauseStatePrePreFrame;	// 前2つと状態が違う(挟んで変更を取得する)
	}

	// 現在のNovelEngineをセット
	public void SetPlayingNovelEngine(NovelEngine playingNovelEngine) {
		mPlayingNovelEngine = playingNovelEngine;
	}
	public NovelEngine GetPlayingNovelEngine() {
		return mPlayingNovelEngine;
	}

	public void NotifyUIEaseTime(float time) {
		// The larger value wins: with 0.5 s left, a request for 0.2 s keeps 0.5 s.
		mUIEaseTime = Mathf.Max(time, mUIEaseTime);
	}

	// DeltaTime取得
	public float GetViewPlaySpeed() {
		return mViewPlaySpeed;
	}
	public float GetDeltaTimeWithSpeed() {
		// At speed 2 this gives 1/30 * 2 ≈ 0.0667.
		return INV_FRAMERATE * GetViewPlaySpeed();
	}
	public float GetDeltaTimeWithReverseSpeed() {
		// The inverse form; at speed 2 it gives 1/30 / 2 ≈ 0.0167.
		return INV_FRAMERATE / GetViewPlaySpeed();
	}

	//---
	// SCRIPT:NOVEL:WAIT
	// 押す(readコマンド)
	public Coroutine WaitForDecide() {
		// Ends only after Update sees a Decide press; there is no timeout.
		return StartCoroutine( WaitForDecideCR() );
	}
	private IEnumerator WaitForDecideCR() {
		// Setting the flag before the loop means a press that came before this call does not
		// count.
		mIsWaitDecide = true;
		while(mIsWaitDecide) {
			yield return new WaitForEndOfFrame();
		}
	}
	/// <summary>
	/// Ends on a Decide press or when the frame count from Util.Count(waitSec) runs out, whichever
	/// comes first.
	/// </summary>
	public Coroutine WaitOrDecide(float waitSec = -1f) {
		return StartCoroutine( WaitOrDecideCR(waitSec) );
	}
	public Coroutine WaitForSeconds(float waitSec) {
		return StartCoroutine( WaitIE(waitSec) );
	}
	private IEnumerator WaitIE(float waitSec = -1f) {
		// With a count of 3 the loop yields twice and breaks on the third decrement; a count of 0
		// or less ends without yielding.
		int count = Util.Count(waitSec);
		while(count > 0) {
			count--;
			// The break before the yield means the last decrement does not take a frame.
			if(count <= 0) break;
			yield return new WaitForEndOfFrame();
		}
	}
	private IEnumerator WaitOrDecideCR(float waitSec = -1f) {
		
		// When the count runs out, the flag stays set and the next Decide press in Update clears
		// it.
		int count = Util.Count(waitSec);
		mIsWaitDecide = true;

		while( mIsWaitDecide ) {
			// A count of 0 or less never decrements, so the wait then ends only on Decide.
			if( count > 0 ) {
				count--;
				if( count == 0 ) {
					break;
				}
			}
			yield return new WaitForEndOfFrame();
		}
	}

	//---
	public void SetTooltipPanel(GameObject panel) {
		// Uses the current mouse position as the anchor and lets both alignments choose
		// themselves.
		SetTooltipPanel(panel, Input.mousePosition);
	}
	public void SetTooltipPanel(GameObject panel, Vector3 fromScreenPos, eAlignH alignH = eAlignH.eAuto, eAlignV alignV = eAlignV.eAuto) {
		// クリックの外側にパネルを展開する

		// 平行移動（次のパネル位置）
		ReleaseTooltipPanel();
		// Any earlier tooltip is destroyed first, so only one tooltip panel exists at a time.
		panel.transform.parent = GetNovelPanel();
		SoldanexVec.LocalAllIdentity(panel.transform);
		var panelSize = panel.GetComponent<TooltipPanel>().GetSize();
		Vector3 extend = new Vector3(panelSize.x/2, panelSize.y/2, 0);
		Camera panelCamera = GetNovelCamera().GetComponent<Camera>();
		// Viewport coordinates run 0..1; a click right of centre (x > 0.5) aligns right and one
		// above centre aligns top, so the panel opens toward the screen centre.
		Vector3 screenCenter = panelCamera.ScreenToViewportPoint(fromScreenPos);
		
		if(eAlignH.eAuto==alignH) {
			if(screenCenter.x > 0.5f) alignH = eAlignH.eRight; 
			else alignH = eAlignH.eLeft;
		}
		if(eAlignV.eAuto==alignV) {
			if(screenCenter.y > 0.5f) alignV = eAlignV.eTop; 
			else alignV = eAlignV.eBottom;
		}

		// The target offset is half the panel size multiplied by the negated integer value of each
		// alignment, so the numeric values of eAlignH and eAlignV decide the direction.
		extend = new Vector3(-(int)alignH * extend.x, -(int)alignV * extend.y, extend.z);
		// 平行移動（キャラの変形速度だけパネル展開）
		panel.transform.localScale = new Vector3(0,0,1);
		panel.transform.localPosition = GetNovelPanel().InverseTransformPoint(panelCamera.ScreenToWorldPoint(fromScreenPos));
		SoldanexAnim.SetNextPosRotScale(panel, panel.transform.localPosition + extend, panel.transform.localRotation,
									Vector3.one,
									0.1f, 0f);
		mTooltipPanel = panel.transform;
	}
	public void ReleaseTooltipPanel() {
		// The destroyed transform is left in the field; Unity's overloaded bool check reads it as
		// false once destruction completes.
		if(mTooltipPanel) {
			Destroy(mTooltipPanel.gameObject);
		}
	}
	public void SetGrayBack(bool isGrayBackUse) {
		// Expects the path "GrayPanel/GrayBack" under the novel UIRoot; only the sprite's enabled
		// state changes.
		this.GetNovelPanel().parent.FindChild("GrayPanel/GrayBack").GetComponent<UISprite>().enabled = isGrayBackUse;
	}

	//---
	// Animationおわり待ち
	public void WaitPlayOnceRelativeAnimation(GameObject go, AnimationState waitAnimation) {
		// Runs in the background; the caller gets no handle and cannot wait for the coroutine to
		// finish.
		StartCoroutine(WaitPlayOnceRelativeAnimationCR(go, waitAnimation));
	}
	private IEnumerator WaitPlayOnceRelativeAnimationCR(GameObject go, AnimationState waitAnimation) {
		var isInterRupt = false;
		// Polls every 0.03 s until the clip reaches a normalized time of 1, and stops early when
		// the state is disabled or destroyed.
		while(waitAnimation.normalizedTime < 1) {
			if( ! waitAnimation.enabled ) {
				isInterRupt = true;
				break;	// 外側でAnimationStopされた場合
			}
			yield return new WaitForSeconds(0.03f);
			if(!waitAnimation) {
				isInterRupt = true;
				break;	// 外側でアニメーションのクリップが変更されたら途中でとめる
			}
		}
		// Only a run that completes calls StopOnceRelativeAnimation, leaving an interrupted
		// animation to whoever interrupted it.
		if(!isInterRupt) {
			AnimationManager.StopOnceRelativeAnimation(go);	// playOnceRelativeAnimation停止
		}
	}

	//---
	public string GetStageName() {
		return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
	}

	// 言語
	public string GetLanguateStr() {
		return mSaveData.GetLanguageStr();
	}
	public int GetLangIdx() {
		return (int)mSaveData.mLanguage;
	}
	public bool TryChangeLanguage(eLanguage lang) {
		// Returns false for the current language; the change is kept in memory only until Save is
		// called.
		if (saveData.mLanguage == lang) {
			return false;
		}
		saveData.mLanguage = lang;
		return true;
	}

	// ムービー
	public int GetMovieNum() {
		return 3;
	}

	// 看板
	public int GetKanbanNum() {
		return mKanbanNum;
	}
	public string GetKanbanStageName(int kanban_idx) {
		// Valid only for 0..GetKanbanNum()-1; any other index throws KeyNotFoundException.
		return mKanbanIdxToStageNames[kanban_idx];
	}

	// 看板!!!!!(stage_name)!!!!! ※単体ステージ用USE_STAGE_NAME
	public bool IsReadKanban(int kanban_idx) {
		// Index overload: maps the dense kanban index to its stage name and then checks the read
		// flag.
		string stage_name = GetKanbanStageName(kanban_idx);
		return saveData.IsKanbanRead(stage_name);
	}
	public TextAsset LoadKanbanText(int kanban_idx) {

		var stage_name = GetKanbanStageName(kanban_idx);
		// Throws for stages missing from KanbanInfo; indexes from GetKanbanStageName always have a
		// path here.
		var textPath = this.mKanbanPathes[stage_name];
		// Builds "Localization/Text/<language>/<path>" and then strips the extension, since
		// resource loads take paths without one.
		var path = string.Format("Localization/Text/{0}/{1}", saveData.GetLanguageStr(), textPath);
		path = SoldanexStr.UnExtension(path);
		return SoldanexAst.SafeLoad<TextAsset>(path);
	}
	// クレジット
	public TextAsset LoadCreditText() {
		return Resources.Load<TextAsset>("Localization/Text/Common/Credit");
	}

	// 特権、全アイテム解放
	public void ApplyPrivilege() {
		// Enables the store items with enum values 0 and 1.
		int item_num = 2;
		for (int i = 0; i < item_num; i++) {
			saveData.EnableItem((eStoreItem)i);
		}
	}
	
	public DialogPanel GetDialogPanel() {
		return mDialogPanel;
	}
	
	public bool ReloadCurrentScene() {
		MyLoadLevel(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		return true;
	}

	public void ApplyQualitySettings() {
		// Pushes the saved quality level into Unity, using the eQualityLevel integer as the
		// QualitySettings index.
		var setting = Global.gi ().saveData.mSettings;
		var level = setting.GetQualityLevel ();
		QualitySettings.SetQualityLevel ((int)level);
	}

	public bool IsQualityGrEq(eQualityLevel level) {
		// Compares enum integer values, so it depends on eQualityLevel being ordered from low to
		// high.
		return (int)Global.gi ().saveData.mSettings.GetQualityLevel () >= (int)level;
	}

	// 達成率
	private void LoadJsonData() {
		// KanbanInfo.json must have a "Dic" object mapping stage id to kanban text path.
		var kanban_json = Resources.Load<TextAsset>("SystemData/KanbanInfo");
		var json_text = kanban_json.text;
		var json_obj = (Dictionary<string, object>)Json.Deserialize(json_text);
		var dic = (Dictionary<string, object>)json_obj["Dic"];
		mKanbanPathes = new Dictionary<string,string>();
		mKanbanIdxToStageNames = new Dictionary<int, string>();
		mKanbanNum = 0;
		// Only product stages are indexed; entries in the JSON for other ids are ignored.
		for (int i = 0; i < StageList.GetProductStageNum(); i++) {
			string stage_id = StageList.GetStageID(i);
			// A product stage missing from the JSON gets no entry at all and counts as having no
			// kanban.
			if (!dic.ContainsKey(stage_id)) {
				Debug.LogWarningFormat("stage:{0} has no kanban path info. please patrol.", stage_id);
				continue;
			}
			string kanban_path = (string)dic[stage_id];
			mKanbanPathes.Add(stage_id, kanban_path);
			// Example: stages A "a.txt", B "" and C "c.txt" give three path entries, index 0 → A
			// and 1 → C, and mKanbanNum 2.
			if (!string.IsNullOrEmpty(kanban_path)) {
				mKanbanIdxToStageNames[mKanbanNum] = stage_id;
				mKanbanNum++;
			}
		}

		var papyrus_json = Resources.Load<TextAsset>("SystemData/PapyrusInfo");
		var papyrus_json_text = papyrus_json.text;
		var papyrus_json_obj = (Dictionary<string, object>)Json.Deserialize(papyrus_json_text);
		var papyrus_dic = (Dictionary<string, object>)papyrus_json_obj["Dic"];
		mPapyrusIds = new Dictionary<string,int>();
		foreach (var stage_name in papyrus_dic.Keys) {
			// Each JSON number is unboxed as long and then narrowed to int.
			long id = (long)papyrus_dic[stage_name];
			mPapyrusIds.Add (stage_name, (int)id);
		}
		// duplicate check
		{
			// Checks each id against those already seen and logs every repeat, but both stages
			// keep the duplicate id.
			var pairs = new List<KeyValuePair<string, int>>();
			foreach (var pair in mPapyrusIds) {
				var exists = pairs.Exists (x => x.Value == pair.Value);
				if (exists) {
					var double_p = pairs.Find (x => x.Value == pair.Value);
					Debug.LogErrorFormat ("duplecate papyrus at {0}:{1}, {2}:{3}", double_p.Key, double_p.Value, pair.Key, pair.Value);
				}
				pairs.Add (pair);
			}
		}
	}

	// 達成度
	public bool IsAllCompleteStage(string stage_name)
	{
		// 全達成判定 ※全部推薦達成可能であることが必要
		// 1.クリアしているか
		if (!saveData.IsClearLevel(stage_name)) return false;
		// 2.看板があれば、看板を読んでいるか
		if (IsExistKanban(stage_name)) {
			// Stage-name overload, not the index overload, because this caller has only the stage
			// name.
			if (!IsReadKanban(stage_name)) return false;
		}
		// 3.パピルスがあれば、パピルスを見ているか
		if (IsExistPapyrus(stage_name)) {
			// IsHasPapyrus indexes the dictionary directly, so the IsExistPapyrus check must come
			// first.
			if (!IsHasPapyrus(stage_name)) return false;
		}
		return true;
	}

	public bool IsExistPapyrus(string stage_name) {
		return mPapyrusIds.ContainsKey(stage_name);
	}
	
	public bool IsHasPapyrus(string stage_name) {
		// Throws KeyNotFoundException for a stage with no papyrus; callers check IsExistPapyrus
		// first.
		var id = mPapyrusIds[stage_name];
		ePapyrusName papyrusName;
		int index;
		Papyrus.IdToNameIdx(id, out papyrusName, out index);
		return saveData.IsHasPapyrus(papyrusName, index);
	}

	public bool IsExistKanban(string stage_name)
	{
		// Both conditions are needed, because stages with an empty path still have a key in
		// mKanbanPathes.
		return mKanbanPathes.ContainsKey(stage_name) && !string.IsNullOrEmpty(mKanbanPathes[stage_name]);
	}

	public bool IsReadKanban(string stage_name)
	{
		return saveData.IsKanbanRead(stage_name);
	}

	// 巡回モード
	public bool IsPatrolMode() {
		return mIsPatrolMode;
	}

	// 収集率：ムービー
	public bool IsMovieOpen( MovieItem movie )
	{
		// Opening is always open; the two ending movies open once the named stage is cleared or
		// skipped; any other value counts as closed.
		switch (movie)
		{
		case MovieItem.Opening	: return true;
		case MovieItem.Ending	: return saveData.IsClearOrSkipped("EndingLevel");
		case MovieItem.EndingAfter: return saveData.IsClearOrSkipped("juggling_difficult");
		default					: return false;
		}
	}

	// 収集率：パピルス
	public int CalcPapyrusHasCount() {
		// Walks every papyrus id from 0 up to the total and converts each one to a name and index
		// pair for the save lookup.
		var total_num = Papyrus.GetPapyrusTotalSize();
		int num = 0;
		for (int i = 0; i < total_num; i++) {
			int index;
			ePapyrusName name;
			Papyrus.IdToNameIdx(i, out name, out index);
			if (saveData.IsHasPapyrus(name, index)) {
				num++;
			}
		}
		return num;
	}
	public int CalcKanbanHasCount() {
		var total_num = GetKanbanNum();
		int num = 0;
		// Counts over the dense kanban index, so stages with an empty path are never counted.
		for (int i = 0; i < total_num; i++) {
			var stage_name = GetKanbanStageName(i);
			if (saveData.IsKanbanRead(stage_name)) {
				num++;
			}
		}
		return num;
	}
	public int CalcMovieViewNum() {
		var num = GetMovieNum();
		int watchNum = 0;
		for (int i = 0; i < num; i++) {
			// Casts indices 0, 1 and 2 to MovieItem, so it relies on those values lining up with
			// the cases in IsMovieOpen.
			if(IsMovieOpen((MovieItem)i)) {
				watchNum ++;
			}
		}
		return watchNum;
	}

	// 収集率：クリアレベル
	public int CalcClearLevelNum() {
		var clearNum = 0;
		var stage_num = StageList.GetProductStageNum();
		// Counts all product stages by index, whether or not they are open.
		for (int i = 0; i < stage_num; ++i) {
			if(saveData.IsClearLevel(i)) {
				clearNum ++;
			}
		}
		return clearNum;
	}

	public bool IsDebugPrint() {
		return mIsDebugPrint;
	}

	public void ShareCollection()
	{
		// The denominator is the highest open index plus one, so locked stages are not included in
		// the total.
		var max_level_idx = gi ().CalcOpenMaxLevelIdx ();
		var msg = string.Empty;
		msg += string.Format ("収集率 パピルス:{0}/{1}, 石碑:{2}/{3}, ムービー:{4}/{5}, {6}/{7}階層クリア",
			gi ().CalcPapyrusHasCount (), Papyrus.GetPapyrusTotalSize (),
			gi ().CalcKanbanHasCount (), gi ().GetKanbanNum (),
			gi ().CalcMovieViewNum (), gi ().GetMovieNum (),
			gi ().CalcClearLevelNum (), max_level_idx + 1);
		Share (msg);
	}
	// SNS??
	public void Share(string msg) {
		msg += " #ピタゴラスの永久機関";
		var iosURL = "https://app.example/ios";
		var androidURL = "https://app.example/android";
		SocialConnector.SocialConnector.Share(msg,
			"\niOS:" + iosURL + " \nAndroid:"+ androidURL);
	}

	//--
	// クリアレベル [stageIdxMax = 最大stageId]の中でのクリア数
	public int CalcClearLevelInRange(int max_stage_idx) {
		// The bound is exclusive: 3 checks stages 0, 1 and 2.
		var total_num = 0;
		for (int i = 0; i < max_stage_idx; i ++) {
			if(saveData.IsClearLevel(i)) {
				total_num ++;
			}
		}
		return total_num;
	}
	// 解放されているもっとも進んだレベル
	public int CalcOpenMaxLevelIdx() {
		// Stays 0 when there are no product stages.
		int max_idx = 0;
		
		for (int i = 0; i < StageList.GetProductStageNum(); i++) {
			var stage_id = StageList.GetStageID(i);
			// Stage 0 is always open; every later stage needs the one before it cleared or
			// skipped.
			var isOpen = (i == 0); // 前提条件を満たしたら解放して行く
			// またいだ時に見えなくなっていたため、クリアかスキップ
			if (!isOpen) {
				var pre_stage_id = StageList.GetStageID(i - 1);
				// A skip also counts, so progress past a skipped stage still shows.
				isOpen |= gi().saveData.IsClearOrSkipped(pre_stage_id);
			}
			if (isOpen) {
				max_idx = i;
			} else {
				// Stops at the first closed stage. Example: with 0 and 1 cleared but not 2, stages
				// 0 to 2 are open, 3 is closed, and the result is 2.
				break;
			}
		}
		return max_idx;
	}
}
