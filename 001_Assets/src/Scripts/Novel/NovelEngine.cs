/*
 * Plays a line-based novel script as a Unity object that survives scene loads. A static loader
 * creates the prefab, reads the whole script into a flat list of command strings, and registers
 * the engine with Global. Each frame, Update calls Run_Own, which turns decide and skip input into
 * a state and skip level and then reads entries from the list. Entries beginning with '@', or
 * wrapped in brackets, are parsed into a name plus attribute dictionary and sent by doCommand to
 * the message, layer or sound managers, to eventer callbacks or to recorded macros; other entries
 * go to the message manager as text. Macro expansion and import splice new entries in at the read
 * index, so the list and index must change together, and once the index reaches the end SetEnd
 * hides the window and destroys the engine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NovelEngine : MonoBehaviour
{
	/// <summary>
	/// While true, doCommand runs nothing and Run_Own pushes no text; Init and doJump reset it to
	/// false.
	/// </summary>
	private bool mIsIfSkip;

	private ScriptReader mScript;
	private MessageManager mMessageManager;
	private LayerManager mLayerManager;
	private SoundManager mSoundManager;
	/// <summary>
	/// Flat command list built by checkPushCommand: each entry is a whole '@' line, one bracketed
	/// tag, or one space-free text fragment.
	/// </summary>
	private List<string> mCommands = new List<string>();

	/// <summary>
	/// Macro name mapped to the raw entries recorded between macro and endmacro, stored unexpanded
	/// and copied on each expansion.
	/// </summary>
	private Dictionary<string, List<string>> mMacroData = new Dictionary<string, List<string>>();

	// コマンドの受け取りと処理に関して
	private int mCommandItr = 0;
	/// <summary>
	/// Frames left in eTimeWait; Run_Own subtracts one per Update.
	/// </summary>
	private int mWaitTime = 0;
	private bool mWaitSkippable = true;
	private string mFirstFile = null;
	/// <summary>
	/// Set when a debug replay clone is started; Update then returns at once so this instance stops
	/// reading commands.
	/// </summary>
	private bool mIsWaitForReplayClone = false;

	private Dictionary<string, string> mTempVariable = new Dictionary<string, string>();

	/// <summary>
	/// Grows by 20 on each frame with an advancing input and falls by 1 on other frames. Example:
	/// with all-skip enabled and input every frame the net gain is 19, so frame seven reaches 114 +
	/// 20 = 134 &gt; 120 and shows the skip hint. It is then set to -1, which stops both growth and
	/// decay.
	/// </summary>
	int mSkipTendCount;

	private enum eState
	{
		eEnable = 0,	//コマンドバッファが残っている限りコマンドを読む
		eClickWait,		//MessageManagerからのメッセージ表示が完了後、クリックされるまでコマンドの受け取りを行わない
		eEnded,			//スクリプトの最後まで読み終わった
		/// <summary>
		/// Counting mWaitTime down; Run_Own re-enables reading when it reaches zero.
		/// </summary>
		eTimeWait,
		/// <summary>
		/// A callback coroutine is running; Update won't end the script in this state even when the
		/// list is used up.
		/// </summary>
		eEventerWait,
	}

	private enum eSkipLevel
	{
		eNoSkip = 0,	//スキップしていない
		eSkip = 1,		//スキップしている
		/// <summary>
		/// doCommand ignores the first command group (wait, r, image, l, text controls, se,
		/// moveanim) and logs no undefined-command error.
		/// </summary>
		eAllSkip = 2,	//メッセージ送りも無視して全てスキップ
	}

	private eState mState;
	private eSkipLevel mSkipLevel;
	/// <summary>
	/// Set only by the skipallenable command; without it the skip button plays a refusal sound.
	/// </summary>
	private bool mIsAllSkipEnable;
	private bool mIsEventerWait;

	UISprite mPageTexture;
	Transform mNovelPanel;

	INovelEventer mpNovelEventer;
	Dictionary<string, NovelEventCallback> mpEventCallbacks = new Dictionary<string, NovelEventCallback>();

	/// <summary>
	/// Counts frames with decide held and resets to 0 on release. Skip input is true on the first
	/// frame (count 1) and again from the eleventh frame on, giving one advance per press and then
	/// auto-repeat.
	/// </summary>
	private int	mDecideKeyHoldCount;

	// 入力のまとめ
	public const string cDecideButton = "Decide";
	public const string cSkipButton = "Pause";

	/// <summary>
	/// True when Resources holds a TextAsset at that path.
	/// </summary>
	public static bool IsCanLoadInstance(string file)
	{
		return Resources.Load(file, typeof(TextAsset)) != null;
	}

	/// <summary>
	/// Outside debug builds, adds one to this file's stored read count. Stores the file name so a
	/// debug replay can restart it.
	/// </summary>
	public static NovelEngine LoadInstance(string file)
	{
		NovelEngine novelEngine = makeInitedNovelEngine(file);

		if(!Debug.isDebugBuild)
		{
			// 再生回数をセーブ(各スクリプトでの回数のみ記録)
			int readCount = Global.gi().GetNovelPathReadCounts(file);
			readCount++;
			Global.gi().SetNovelPathReadCounts(file, readCount);
		}

		Global.gi().SetPlayingNovelEngine(novelEngine);

		novelEngine.mFirstFile = file;
		return novelEngine;
	}

	private static NovelEngine makeInitedNovelEngine(string file)
	{
		// Init runs before this returns, so the engine already has its full command list.
		GameObject g = (GameObject)Instantiate(Resources.Load("Prefab/UI/NovelEngine/NovelEngine"), new Vector3(0, 0, 0), Quaternion.identity);
		NovelEngine novelengine = g.GetComponent<NovelEngine> ();
		novelengine.Init(new ScriptReader(file));

		return novelengine;
	}
	
	/// <summary>
	/// Also called by doJump, so it resets the list, index and state; macros, temp variables and
	/// skip level are not cleared here.
	/// </summary>
	private void Init(ScriptReader firstScript)
	{
		// Global.gi() を呼んでGlobalを生成する
		Global.gi();

		// 消えないようにする
		DontDestroyOnLoad(gameObject);

		mScript = firstScript;
		
		// 以下３つのマネージャーの初期化
		mMessageManager = transform.Find("MessageManager").GetComponent<MessageManager>();
		mLayerManager = transform.Find("LayerManager").GetComponent<LayerManager>();
		mSoundManager = transform.Find("SoundManager").GetComponent<SoundManager>();
		
		mIsIfSkip = false;
		
		string line;
		
		mCommands.Clear();
		mCommandItr = 0;
		mState = eState.eEnable;
		
		// スクリプトを最後まで読んでコマンドリストを作る
		line = mScript.getNextLine();
		// The whole file is read up front; after this, commands are read only from mCommands,
		// which is what lets doMacroRecord scan ahead.
		while (line != null)
		{
			checkPushCommand(mCommands, line);
			line = mScript.getNextLine();
		}

		// ノベルパネルを受け取る
		mNovelPanel = Global.gi().GetNovelPanel();
		// Activated here and deactivated in OnDestroy, so each new engine re-shows the shared
		// panel.
		mNovelPanel.gameObject.SetActive(true);
		
		NGUIPanelManager messagePanel = mNovelPanel.Find("MessagePanel").GetComponent<NGUIPanelManager>();
		mMessageManager.init(messagePanel);

		// This sprite is the page-advance cursor that Update animates during eClickWait.
		mPageTexture = messagePanel.transform.Find("PageTexture").GetComponent<UISprite>();
	}

	/// <summary>
	/// Replaces the callback table; doCommand tries a callback only when no built-in name matched,
	/// and before macros.
	/// </summary>
	public void SetNovelEventer(INovelEventer novelEventer)
	{
		mpNovelEventer = novelEventer;
		mpEventCallbacks = mpNovelEventer.GetCallbacks();
	}

	/// <summary>
	/// Polls each frame until the clone's GameObject is destroyed (a destroyed Unity object tests
	/// false), then ends and destroys this engine.
	/// </summary>
	public IEnumerator ReplayAndWaitDestroy(GameObject cloneNovelEngineInstance)
	{
		while(cloneNovelEngineInstance) yield return new WaitForEndOfFrame();

		yield return StartCoroutine(SetEnd());

		Destroy(gameObject);
	}

	public void Update()
	{
		if(mIsWaitForReplayClone)
			return;

		if(Debug.isDebugBuild)
		{
			// Debug-build R restarts the first script: a fresh instance is loaded, this one's
			// children are hidden and it waits for the clone to finish.
			if(Input.GetKeyDown(KeyCode.R))
			{
				if(!string.IsNullOrEmpty(mFirstFile))
				{
					NovelEngine clone = NovelEngine.LoadInstance(mFirstFile);
					
					mLayerManager.OnDestroy();
					
					foreach(Transform child in transform)
					{
						child.gameObject.SetActive(false);
					}
					
					mIsWaitForReplayClone = true;
					StartCoroutine(ReplayAndWaitDestroy(clone.gameObject));
				}
			}
		}


		Run_Own();
		
		// eEnded stops SetEnd from being restarted, and eEventerWait lets a callback started by
		// the last command finish first.
		if ((mCommands.Count <= mCommandItr) && (mState != eState.eEnded) && (mState != eState.eEventerWait))
		{	
			StartCoroutine(SetEnd());
			return;
		}
		
		// ページ送りカーソルの表示
		if (mState == eState.eClickWait)
		{
			// Sine of frame/4 makes the x scale swing between -1 and 1 about every 25 frames;
			// negative values mirror the sprite.
			float v = Mathf.Sin(Time.frameCount / 4.0f);
			mPageTexture.alpha = 1;
			mPageTexture.transform.localScale = new Vector3(1.0f * (v), mPageTexture.transform.localScale.y, mPageTexture.transform.localScale.z);
		}
		else
		{
			mPageTexture.alpha = 0;
		}
	}
	
	/// <summary>
	/// Hides the window, marks the engine ended so WaitForEnd callers resume, then waits one second
	/// before destroying it.
	/// </summary>
	public IEnumerator SetEnd()
	{
		yield return StartCoroutine(mMessageManager.SetWindowVisible(false));
		
		mState = eState.eEnded;
		
		yield return new WaitForSeconds(1.0f);

		Destroy(gameObject);
	}
	
	/// <summary>
	/// Deactivates the panel shared through Global; the early return skips this during application
	/// quit.
	/// </summary>
	public void OnDestroy()
	{
		// なんかエラー出るので…
		if (Global.isApplicationQuit)
			return;
		
		mNovelPanel.gameObject.SetActive(false);
		mNovelPanel = null;
	}

	/// <summary>
	/// Coroutine for callers to yield on until isEnd becomes true.
	/// </summary>
	public IEnumerator WaitForEnd()
	{
		while(gameObject != null && mState != eState.eEnded) yield return new WaitForEndOfFrame();
	}

	public bool isEnd() { return mState == eState.eEnded; }
	
	/// <summary>
	/// Runs in three phases: map this frame's input to state and skip level, read commands or
	/// advance the current wait, then update the skip hint counter and the message manager.
	/// </summary>
	private void Run_Own()
	{
		if(MyInput.gi().IsDecideDown())
		{
			mDecideKeyHoldCount += 1;
		}
		else
		{
			mDecideKeyHoldCount = 0;
		}

		bool isSkipInput = (mDecideKeyHoldCount == 1 || mDecideKeyHoldCount > 10 || MyInput.gi().IsSkipHold());
		bool isSkipInput_Level2 = false;			//メッセージ送りも無視して全てスキップ
		
		// In enable or a skippable timed wait, input sets eSkip so the read loop below passes text
		// that is still being added.
		if (((mState == eState.eTimeWait && mWaitSkippable) || mState == eState.eEnable) && isSkipInput)
		{
			// 入力されたらコマンド続行
			mState = eState.eEnable;
			mSkipLevel = eSkipLevel.eSkip;
			isSkipInput_Level2 = true;
		}
		else if (mMessageManager.isAddMessage() && (isSkipInput || mDecideKeyHoldCount > 10 || MyInput.gi().IsSkipHold()))
		{
			// 表示文字列があって送る押されたか連打されたら
			mState = eState.eEnable;
			mSkipLevel = eSkipLevel.eSkip;
			isSkipInput_Level2 = true;
		}
		else if (MyInput.gi().IsSkipDown())
		{
			// スキップはページ送り無関係に動く
			// 有効化されている場合のみ
			if (mIsAllSkipEnable)
			{
				mState = eState.eEnable;
				mSkipLevel = eSkipLevel.eAllSkip;
				isSkipInput_Level2 = true;
			}
			else
			{
				AudioManager.gi().Play2DSE("Audio/SE/system/disable", 0.7f);
			}
		}
		
		
		//コマンド取得
		if (mState == eState.eEnable)
		{
			// スキップの時は表示中メッセージがあっても送る
			while(mCommandItr != mCommands.Count && (mSkipLevel >= eSkipLevel.eSkip || !mMessageManager.isAddMessage()))
			{
				bool isBreakCommand = false;
				
				string tmpString = mCommands[mCommandItr];
				mCommandItr++;
				
				// The empty body is deliberate: checkSetCommand has already run the command, and
				// ';' comments are consumed there too.
				if (checkSetCommand(tmpString, ref isBreakCommand))
				{
				}
				else if(!mIsIfSkip && mState == eState.eEnable)
				{
					// setCommandでないならメッセージに送る(if文でスキップされてなくて、コマンド続行中)
					mMessageManager.pushMessage(tmpString, false);

					// Without input this frame and outside nowait mode, reading stops after one
					// text fragment, so text appears piece by piece.
					if(!isSkipInput_Level2 && mSkipLevel <= eSkipLevel.eSkip && !mMessageManager.isNowait())
					{
						isBreakCommand = true;
					}

					// スキップ中は全て表示する
					if (mSkipLevel >= eSkipLevel.eSkip)
					{
						mMessageManager.showAll();
					}
				}
				
				// 表示され終わるまでコマンドの受け取りを止める
				if (isBreakCommand)
				{
					break;
				}
			}
		}
		else if (mState == eState.eClickWait)
		{
			// Click wait releases only after text has finished, on a skip input; the skip level
			// returns to none and the page sound plays.
			if (!mMessageManager.isAddMessage())
			{
				if(isSkipInput)
				{
					mState = eState.eEnable;
					mSkipLevel = eSkipLevel.eNoSkip;
					AudioManager.gi().Play2DSE("Audio/SE/System/page", 0.2f);
				}
			}
		}
		else if (mState == eState.eTimeWait)
		{
			// Input during a skippable wait zeroes the timer, so the decrement below ends the wait
			// this frame.
			if (mWaitSkippable)
			{
				if (isSkipInput)
				{
					mWaitTime = 0;
				}
			}
			
			// Example: time=60 keeps the engine in eTimeWait for 60 Update frames.
			mWaitTime--;
			
			if (mWaitTime <= 0)
			{
				mState = eState.eEnable;
				mSkipLevel = eSkipLevel.eNoSkip;
				mWaitTime = 0;
			}
		}

		// Only a non-negative counter grows; -1 marks the hint as already shown.
		if (isSkipInput_Level2 && mSkipTendCount >= 0)
		{
			mSkipTendCount += 20;
		}

		// Threshold is 2 × 60 = 120.
		if(mIsAllSkipEnable && mSkipTendCount > (2.0f) * 60f)
		{
			if(mMessageManager)
			{
				Transform windowTrans = mMessageManager.GetWindowTrans();
				if(windowTrans)
				{
					Transform skipTexture = windowTrans.FindChild("SkipTexture");
					if(skipTexture)
					{
						StartCoroutine(OnceVisibleSkipTexture(skipTexture));
						mSkipTendCount = -1;	// これにより連打しても処理が呼ばれることはない
					}
				}
			}
		}
		else if(mSkipTendCount > 0)
		{
			mSkipTendCount--;
		}

		// Tells the message manager whether this frame had an advancing input.
		mMessageManager.OwnUpdate(isSkipInput_Level2);
		
		if (isSkipInput_Level2)
		{
			mMessageManager.showAll();
		}
	}

	/// <summary>
	/// Shows the hint for five seconds through SendMessage, so the target needs a SetVisible
	/// method.
	/// </summary>
	private IEnumerator OnceVisibleSkipTexture(Transform skipTexture)
	{
		skipTexture.SendMessage("SetVisible", true);

		yield return new WaitForSeconds(5.0f);

		skipTexture.SendMessage("SetVisible", false);
	}

	// このメソッド内で無いものはコマンドではなくメッセージに送る
	private bool checkSetCommand(string line, ref bool isBreakCommand)
	{
		//コマンドかを調べてコマンドを実行する
		//コマンドでなければfalseを返す
		bool retFlag = false;
		
		if (line[0] == '@')
		{
			// Drops the leading '@'; the bracket case below drops both brackets.
			doCommand(line.Substring(1,line.Length-1), ref isBreakCommand);
			retFlag = true;
		}
		
		if (line[0] == '[' && line[line.Length - 1] == ']')
		{
			doCommand(line.Substring(1,line.Length-2), ref isBreakCommand);
			retFlag = true;
		}
		
		if (line[0] == ';')
		{
			retFlag = true;
		}
		
		return retFlag;
	}

    /// <summary>
    /// Returns an ArrayList of [name, attributes]. Example: "image storage = \"bg\" layer=1"
    /// becomes "image storage=\"bg\" layer=1" after eraseBlank, splits at spaces into three tokens,
    /// and yields name image with storage→bg and layer→1. Tokens without '=' are dropped, and a
    /// repeated attribute name makes Dictionary.Add throw.
    /// </summary>
    private ArrayList GetCommandNameAttributes(string command)
    {
        //文字列を整形
        command = eraseBlank(command);
        // Removes a trailing carriage return left by CRLF script files.
        if (command.Length > 0 && command[command.Length - 1] == '\r')
        {
            command = command.Remove(command.Length - 1, 1);
        }

        //空白の位置を探し、切り取って処理（コマンドを個別で切り取っている感じ）
        int str_head = -1;
        int str_foot = command.IndexOf(" ", 0);
        if (str_foot != -1)
        {
            str_head = 0;
        }
        ArrayList strlist = new ArrayList(0);
        string tmp;
        // After the first token, str_head points at a space, so each later token starts with one
        // and eraseBlank trims it.
        while (str_foot != -1)
        {
            tmp = command.Substring(str_head, (str_foot - str_head));
            tmp = eraseBlank(tmp);
            strlist.Add(tmp);
            str_head = str_foot;
            str_foot = command.IndexOf(" ", (str_head + 1));
        }
        if (str_foot == -1)
        {
            if (str_head == -1)
            {
                tmp = command;
            }
            else
            {
                tmp = command.Substring(str_head + 1, command.Length - (str_head + 1));
                tmp = eraseBlank(tmp);
            }
            strlist.Add(tmp);
        }

        // 返す前に各属性ごとに切り取っていく
        string commandName = string.Empty;
        Dictionary<string, string> dic = new Dictionary<string, string>();
        if (strlist.Count != 0)
        {
            commandName = (string)strlist[0];
            strlist.RemoveAt(0);

            int equal_position = 0;
            string attributeName;
            string attributeValue;
            for (int i = 0; i < strlist.Count; ++i)
            {
                string tmpStr = (string)strlist[i];
                // イコールが含まれていたら
                equal_position = tmpStr.IndexOf('=', 0);
                if (equal_position != -1)
                {
                    attributeName = tmpStr.Substring(0, equal_position);
                    attributeValue = tmpStr.Substring(equal_position + 1, tmpStr.Length - (equal_position + 1));
                    // Surrounding quotes are removed only after splitting at spaces.
                    attributeValue = eraseQuatation(attributeValue);

                    dic.Add(attributeName, attributeValue);
                }
            }

            ArrayList returnValue = new ArrayList();
            returnValue.Add(commandName);
            returnValue.Add(dic);

            return returnValue;
        }
        else return null;
    }

    // このメソッド内でスキップを実装すること
    private bool doCommand(string command, ref bool isBreakCommand)
	{
        ArrayList rapper = GetCommandNameAttributes(command);
        string CommandName     = (string)rapper[0];
        var dictAttributes = (Dictionary<string, string>)rapper[1];

		loadTempVariable(dictAttributes);

		if(!mIsIfSkip)
		{
			// 全スキップ中は実行されないコマンド
			if(mSkipLevel < eSkipLevel.eAllSkip)
			{
				if (CommandName == "wait")
				{
					// Under any skip a wait does nothing but is still handled.
					if (mSkipLevel < eSkipLevel.eSkip)
					{
						// 時間待ちはスキップしないと時間待ちしない
						mState = eState.eTimeWait;
						isBreakCommand = true;

						doWait(dictAttributes);
					}
					return true;
				}
				else if (CommandName == "r")
				{
					mMessageManager.pushMessage(string.Empty, true);
					return true;
				}

				if (CommandName == "image")
				{
					mLayerManager.doImage(dictAttributes);
					return true;
				}

				// カーソル待ち
				if (CommandName == "l")
				{
					// Breaks the read loop; Run_Own's eClickWait branch releases it on the next
					// input after the text finishes.
					mState = eState.eClickWait;
					mSkipLevel = eSkipLevel.eNoSkip;
					isBreakCommand = true;
					return true;
				}

				if (CommandName == "delay")
				{
					mMessageManager.doDelay(dictAttributes);
					return true;
				}
				else if (CommandName == "nowait")
				{
					mMessageManager.doNowait();
					return true;
				}
				else if (CommandName == "endnowait")
				{
					mMessageManager.doEndnowait(); 
					return true;
				}
				else if (CommandName == "messagese")
				{
					mMessageManager.doMessagese(dictAttributes);
					return true;
				}

				// 動作が必要なメッセージ系の制御を入れる
				else if (CommandName == "keycolor")
				{
					mMessageManager.pushLabelTag(Util.KeyLabelColorMarkup());
					return true;
				}
				else if (CommandName == "endcolor")
				{
					mMessageManager.pushLabelTag(Util.EndLabelColorMarkup());
					return true;
				}
				
				if (CommandName == "playse")
				{
					mSoundManager.doPlayse(dictAttributes);
					return true;
				}
				
				if (CommandName == "moveanim")
				{
					mLayerManager.doMoveanim(dictAttributes);
					return true;
				}
			}

			// 以下はスキップされても実行する
			if (CommandName == "playbgm")
			{
				mSoundManager.doPlaybgm(dictAttributes);
				return true;
			}
			else if (CommandName == "stopbgm")
			{
				mSoundManager.doStopbgm(dictAttributes);
				return true;
			}
			else if (CommandName == "fadebgm")
			{
				mSoundManager.doFadebgm(dictAttributes);
				return true;
			}
			
			else if (CommandName == "fadeinbgm")
			{
				mSoundManager.doFadeinbgm(dictAttributes);
				return true;
			}

			if (CommandName == "freeimage")
			{
				mLayerManager.doFreeimage(dictAttributes);
				return true;
			}

			if (CommandName == "layopt")
			{
				mLayerManager.doLayopt(dictAttributes);
				return true;
			}
			
			if (CommandName == "cm")
			{
				mMessageManager.doCm();
				return true;
			}
			
			if (CommandName == "windowvisible")
			{
				mMessageManager.doWindowvisible(dictAttributes);
				return true;
			}
			else if (CommandName == "current")
			{
				mMessageManager.doCurrent(dictAttributes);
				return true;
			}
			else if (CommandName == "position")
			{
				mMessageManager.doPosition(dictAttributes);
				return true;
			}

			//マクロ処理
			// macroコマンド
			if(CommandName == "macro")
			{
				// Recording consumes the entries up to endmacro, so the macro body is not executed
				// where it is defined.
				doMacroRecord(dictAttributes);
				return true;
			}

			//トランジション系命令
			if (CommandName == "jump")
			{
				doJump(dictAttributes);
				return true;
			}

			// 中身を直接挿入する
			if (CommandName == "import")
			{
				doImport(dictAttributes);
				return true;
			}

			if (CommandName == "settempvariable")
			{
				doSettempvariable(dictAttributes);
				return true;
			}
			
			if (CommandName == "skipallenable")
			{
				doSkipallenable(dictAttributes);
				return true;
			}

			// コールバック呼び出し
			if(mpEventCallbacks.ContainsKey(CommandName))
			{
				// Breaks the read loop; ExecNovelEvent holds eEventerWait until the callback
				// coroutine finishes.
				ExecNovelEvent(mpEventCallbacks[CommandName], dictAttributes);
				isBreakCommand = true;
				return true;
			}

			
			if(mMacroData.ContainsKey(CommandName))
			{
				doMacroExpand(dictAttributes, CommandName);
				return true;
			}


		} // if(!mIsIfSkip)

		// Names of the first group reach here during all-skip, so the error is logged only below
		// all-skip.
		if (mSkipLevel < eSkipLevel.eAllSkip)	// 全スキップ中に飛ばしたコマンドは未定義ではない
			Debug.LogErrorFormat("Command or macro \"{0}\" is not defined.", CommandName);

		return false;
	}

	/*
	 * 本文取得後に行動決定を行い
	 * 必要なら分割してから
	 * コマンドリストに追加する処理
	 */
	private void checkPushCommand(List<string> commands, string line)
	{
		if (line.Length == 0)
		{
			return;
		}

		// 直接コマンドって書いてあるならコマンドリストへダイレクト
		if (line[0] == '@')
		{
			commands.Add(line);
			return;
		}
		if (line[0] == ';')
		{
			return;
		}
		
		int start_pos = 0;
		int tagStartPos = 0;
		int tagEndPos = 0;
		
		// 一行内のコマンドが複数あったら分ける
		tagStartPos = line.IndexOf("[", start_pos);
		while (tagStartPos != -1)
		{
			tagEndPos = line.IndexOf("]", (tagStartPos + 1));
			if (tagEndPos != -1)
			{
				// 閉じタグ発見！
				string cutTmp;
				
				if (tagStartPos != 0)
				{
					// タグスタートがライン初めでないので、文章が存在するメッセージキュー行き
					cutTmp = line.Substring(0, tagStartPos);
					AddNonTagLine(commands, cutTmp);
				}
				
				cutTmp = line.Substring(tagStartPos, (tagEndPos - tagStartPos + 1));
				
				// 切り出した命令をコマンドキューにプッシュ
				commands.Add(cutTmp);
				
				// Removing the consumed prefix lets each search restart at index 0.
				line = line.Remove(0, tagEndPos + 1);
				start_pos = 0;
			}
			else
			{
				// 見つからないなら以降開き側はない
				start_pos++;
			}
			
			tagStartPos = line.IndexOf("[", start_pos);
		}
		
		// コマンドチェックが終わって読みきれていない文字列があれば送る
		// 空白/改行は無視
		AddNonTagLine(commands, line);
	}
	
	// その文字が半角文字か調べる
	private bool isOneByteChar(string str)
	{
		byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);
		
		if (bytes.Length == str.Length)
		{
			// 一致で半角
			return true;
		}
		return false;
	}
	
	// テキストの切れ目で半角文字列だった場合にコマンドとして送るようにする
	private bool AddNonTagLine(List<string> commands, string line)
	{
		// NOTE: 文字は必ずこのメソッドを通して送ること
		
		if (line.Length != 0 && line[0] != '\r')
		{
			// 空白で分割
			int splitpos = line.IndexOf(" ", 0);
			
			if (splitpos != -1)
			{
				AddNonTagLine(commands, line.Substring(0, splitpos));
				line = line.Remove(0, splitpos + 1);
				AddNonTagLine(commands, line);
			}
			else
			{
				if (isOneByteChar(line))
				{
					// 半角文字なのでコマンド扱い
					commands.Add("[" + line + "]");
				}
				else
				{
					// 全角文字ならそのまま送って良い
					commands.Add(line);
				}
			}
			
			return true;
		}
		
		return false;
	}


	// 指定ファイルへ以降行く
	private void doJump(Dictionary<string, string> attributes)
	{
		string storage = string.Empty;
		foreach (KeyValuePair<string, string> pair in attributes)
		{
			if (pair.Key == "storage")
			{
				storage = pair.Value;
			}
		}
		
		if (storage == "menu")
		{
			Debug.Log("menuシーンに遷移するんだよ");
		}
		else if (storage != string.Empty)
		{
			Debug.Log("doJumpでファイル移動:" + storage);
			mScript = null;
			Init(new ScriptReader(storage));
			mIsIfSkip = false;
		}
	}

	/// <summary>
	/// Every attribute with a non-empty name is stored, overwriting earlier values;
	/// loadTempVariable reads them through "&amp;tf." values.
	/// </summary>
	private void doSettempvariable(Dictionary<string, string> attributes)
	{
		foreach (KeyValuePair<string, string> pair in attributes)
		{
			if (pair.Key != string.Empty)
			{
				mTempVariable[pair.Key] = pair.Value;
			}
		}
	}
	
	// スクリプトリーダが最後まで読んでから読み込んではいけない
	private void doMacroRecord(Dictionary<string, string> attributes)
	{
		List<string> macrodata = new List<string>();
		
		// mCommandItr already points just past the macro tag, so recording starts with the body.
		int currentPos = mCommandItr;
		string macroName = string.Empty;
		if (!attributes.ContainsKey("name"))
		{
			Debug.Log("Cant find macro name near line " + mCommandItr);
		}
		else
		{
			macroName = attributes["name"];
		}
		bool meetEndmacro = false;
		
		while (mCommandItr < mCommands.Count)
		{
			string command = mCommands[mCommandItr];

			string cm = string.Empty;
			
			// Entries containing '*' are not checked for endmacro but are still recorded.
			if (command.IndexOf("*") != -1)
			{
				// labelは除外
			}
			else if (command[0] == '@')
			{
                ArrayList rapper = GetCommandNameAttributes(command.Substring(1, (command.Length - 1)));
				cm = (string)rapper[0];
			}
			else if (command[0] == '[' && command[command.Length - 1] == ']')
			{
                ArrayList rapper = GetCommandNameAttributes(command.Substring(1, (command.Length - 2)));
				cm = (string)rapper[0];
			}
			
			// Advancing mCommandItr here means the body and the endmacro tag are skipped by the
			// caller. Without endmacro, the rest of the list is consumed.
			mCommandItr++;

			if (cm == "endmacro")
			{
				meetEndmacro = true;
				break;
			}
			
			macrodata.Add(command);
		}
		
		if (!meetEndmacro)
		{
			Debug.Log("cant find macroend start from " + currentPos);
		}
		
		// 上書きの場合はログを出力
		if (mMacroData.ContainsKey(macroName))
		{
			Debug.Log("Overwrite macro " + macroName + " near line " + mCommandItr);
		}
		
		mMacroData[macroName] = macrodata;
	}
	
	/// <summary>
	/// Copies the macro body, replaces %name with call attributes, rebuilds any line holding a
	/// standalone '*' with the call attributes merged in, and inserts the result at the read index
	/// so it runs next.
	/// </summary>
	private void doMacroExpand(Dictionary<string, string> attributes, string macroname)
	{
		// 指定マクロ名を検索
		if (!mMacroData.ContainsKey(macroname))
		{
			Debug.Log("Not found macro " + macroname + " near line " + mCommandItr);
			return;
		}

		// 元データを書き換えないようにコピーする
		List<string> macroSource = mMacroData[macroname];
		List<string> macroData = new List<string>();
		for (int i=0; i<macroSource.Count; ++i)
		{
			macroData.Add(macroSource[i]);
		}

		
		
		// マクロ内にあるコマンドを展開
		for (int i=0; i<macroData.Count; ++i)
		{
			string macroLine = macroData[i];
			string tmp = string.Empty;
			// 色々置き換える
			for (int j=0; j<macroLine.Length; ++j)
			{
				// 特殊文字の置き換え
				if (macroLine[j] == '%')
				{
					// 長いものから順に確かめていく
					for (int k=(macroLine.Length - 1); k>j+1; k--)
					{
						string varName = macroLine.Substring(j+1, k-j);
						if (attributes.ContainsKey(varName))
						{
							// 配列に一致するものあり
							tmp += attributes[varName];
							j = k;
							break;
						}
					}
				}
				else
				{
					// *の前は空白、後ろは空白か]でないといけない
					// *が文字列の終端にある場合は除く
					if (((j > 0) && macroLine[j-1] == ' ' && macroLine[j] == '*') &&	// *の前の文字チェック
						( ((j == macroLine.Length-1) || ((j+1 < macroLine.Length) && ((macroLine[j+1] == ']') || (macroLine[j+1] == ' '))))	// *の終端、あるいは*の後の文字チェック
					))
					{
						// 特殊文字を取り除いてコマンドを組み立て直す (%を置き換えた分はそのまま使う)
						macroLine = tmp + macroLine.Substring(j);
						j = tmp.Length;
						string semiresult = macroLine;
						
						
						// Cuts the '*' and the spaces around it, keeping one space unless ']'
						// follows. Example: "[image *]" becomes "[image]".
						int head = j;
						int foot = j;
						while (head > 1)
						{
							if (semiresult[head-1] == ' ')
							{
								head--;
							}
							else
							{
								break;
							}
						}
						
						foot++;
						while (foot < semiresult.Length)
						{
							if (semiresult[foot] == ' ')
							{
								foot++;
							}
							else
							{
								break;
							}
						}
						
						semiresult = semiresult.Substring(0, head);
						if (foot < macroLine.Length)
						{
							if (macroLine[foot] != ']')
							{
								semiresult += " ";
							}
							semiresult += macroLine.Substring(foot, (macroLine.Length - foot));
						}
						
						string scommand = string.Empty;
						string sformer  = string.Empty;
						string sbackword  = string.Empty;
						// []と@があるかどうか
						{
							// Removes the brackets or '@' so the inner text can be parsed, and
							// restores them after rebuilding.
							if ((semiresult.Length > 0) && (semiresult[0] == '[' && semiresult[semiresult.Length-1] == ']'))
							{
								semiresult = semiresult.Substring(1, semiresult.Length-2);
								sformer = "[";
								sbackword = "]";
							}
							else if ((semiresult.Length > 0) && (semiresult[0] == '@'))
							{
								semiresult = semiresult.Substring(1);
								sformer = "@";
							}
						}
                        ArrayList rapper = GetCommandNameAttributes(semiresult);
                        string sCommandName     = (string)rapper[0];
                        Dictionary<string, string> sAttributes = (Dictionary<string, string>)rapper[1];
						
						scommand = sformer + sCommandName;
						
						// Call attributes override attributes of the same name written in the
						// line.
						foreach (KeyValuePair<string, string> pr in attributes)
						{
							sAttributes[pr.Key] = attributes[pr.Key];
						}
						foreach (KeyValuePair<string, string> pr in sAttributes)
						{
							// Written as "key = value"; eraseBlank removes those spaces again when
							// the line is parsed.
							scommand += " " + pr.Key + " = " + sAttributes[pr.Key];
						}
						
						scommand += sbackword;
						
						tmp = scommand;
						
						// The rebuilt command already holds the rest of the line, so the character
						// scan stops here.
						break;
					}

					
					tmp += macroLine[j];
				}
			}
			
			macroData[i] = tmp;
		}

		// Index equals mCommandItr, so the index is not shifted and the expansion runs before the
		// following entries.
		MergeCommands(macroData, mCommandItr);
	}

	/// <summary>
	/// Converts the file's lines in the same way as Init and inserts them at the read index.
	/// Returns false and inserts nothing when the file is invalid or its macro pairing fails.
	/// </summary>
	private bool doImport(Dictionary<string, string> attributes)
	{
		string storage = string.Empty;
		foreach (KeyValuePair<string, string> pair in attributes)
		{
			if (pair.Key == "storage")
			{
				storage = pair.Value;
			}
		}
		
		ScriptReader imported = new ScriptReader(storage);
		
		if (imported.IsValid())
		{
			List<string> commands = new List<string>();
			string line = imported.getNextLine();
			while (line != null)
			{
				checkPushCommand(commands, line);
				line = imported.getNextLine();
			}
			
			if (CheckMacroValidate(commands))
			{
				MergeCommands(commands, mCommandItr);
				imported = null;
				
				return true;
			}
			else
			{
				Debug.LogError("Macro Validate Failed at file: " + imported.GetFilePath());
				imported = null;
				return false;
			}
		}
		
		return false;
	}
	
	//ウェイト命令をかけておく
	//waitタグ内のtime属性で待ち時間を決定できる
	private bool doWait(Dictionary<string, string> attributes)
	{
		if (attributes.ContainsKey("time"))
		{
			// Time is in Update frames. Without a time attribute the previous value stays, which
			// is 0 after a finished wait; int.Parse throws on non-numeric text.
			mWaitTime = int.Parse(attributes["time"]);
		}
		
		// Only the exact value "false" makes the wait unskippable.
		mWaitSkippable = !attributes.ContainsKey("canskip") || attributes["canskip"] != "false";
		
		return true;
	}

	/// <summary>
	/// bool.TryParse accepts "true" and "false" in any case; other values leave the setting
	/// unchanged.
	/// </summary>
	private void doSkipallenable(Dictionary<string, string> attributes)
	{
		if (attributes.ContainsKey("value"))
		{
			bool bvalue;
			// boolに変換できたら
			bool isConvert = bool.TryParse(attributes["value"], out bvalue);
			
			if (isConvert)
			{
				mIsAllSkipEnable = bvalue;
				
				// 無効化した段階で全スキップ中ならスキップを解除する
				if (!mIsAllSkipEnable && mSkipLevel == eSkipLevel.eAllSkip)
				{
					mState = eState.eEnable;
					mSkipLevel = eSkipLevel.eNoSkip;
				}
			}
		}
	}
	
	private void ExecNovelEvent(NovelEventCallback callback, Dictionary<string, string> attributesM)
	{
		StartCoroutine(ExecNovelEvent_IE(callback, attributesM));
	}

	private IEnumerator ExecNovelEvent_IE(NovelEventCallback callback, Dictionary<string, string> attributesM)
	{
		// The saved state is restored after the callback, overwriting any state set meanwhile.
		// Example: a callback run from the read loop returns the engine to eEnable.
		eState tmpState = mState;
		mState = eState.eEventerWait;

		yield return StartCoroutine(callback(attributesM));

		mState = tmpState;
	}

	// マクロの有効チェックを行う
	private bool CheckMacroValidate(List<string> commands)
	{
		bool nowMacro = false;
		
		for (int i=0; i<commands.Count; ++i)
		{
			// コマンドであるかどうか
			string cm = string.Empty;
			string tmp = commands[i];
			if ((tmp[0] == '@'))
			{
                ArrayList rapper = GetCommandNameAttributes(tmp.Substring(1, (tmp.Length - 1)));
				cm = (string)rapper[0];
			}
			else if ((tmp[0] == '[' && tmp[tmp.Length-1] == ']'))
			{
                ArrayList rapper = GetCommandNameAttributes(tmp.Substring(1, (tmp.Length - 2)));
				cm = (string)rapper[0];
			}
			else
			{
				continue;
			}
			
			// ネストをチェックしていく
			
			if (cm == "macro")
			{
				if (!nowMacro)
				{
					nowMacro = true;
				}
				else
				{
					// 既にネスト始まってたら
					return false;
				}
			}
			else if (cm == "endmacro")
			{
				if (nowMacro)
				{
					nowMacro = false;
				}
				else
				{
					// マクロ開始していないのに終了が来たらエラー
					return false;
				}
			}
		}
		if (nowMacro)
		{
			return false;
		}
		return true;
	}
	
	// 結合していく
	private void MergeCommands(List<string> commands, int index)
	{
		// Example: [A,B,C] with index 2 and inserted [X,Y] gives [A,B,X,Y,C]. An index before
		// mCommandItr shifts the read index by the inserted count so it still points at the same
		// entry.
		List<string> left  = mCommands.GetRange(0, index);
		List<string> right = mCommands.GetRange(index, (mCommands.Count - index));
		
		mCommands = left;
		mCommands.AddRange(commands);
		mCommands.AddRange(right);

		if (index < mCommandItr)
		{
			// インポート位置がコマンド進行より前の場合はインポートで増えた分コマンドを増やす
			mCommandItr += commands.Count;
		}
	}
	
	/// <summary>
	/// Example: "  layer = 1 " becomes "layer=1". Only space characters are removed, at both ends
	/// and beside each '='.
	/// </summary>
	private static string eraseBlank(string source)
	{
		string str = source;
		
		// 文頭にあるものを消す
		while(str.Length > 0 && str[0] == ' ')
		{
			str = str.Remove(0, 1);
		}
		
		// 文末にあるものを消す
		while(str.Length > 0 && str[str.Length - 1] == ' ')
		{
			str = str.Remove((str.Length - 1), 1);
		}
		
		// イコールを挟む空白を除く
		int eqPos = str.IndexOf("=", 0);
		while (eqPos != -1)
		{
			while (eqPos != 0 && (str[eqPos - 1] == ' '))
			{
				str = str.Remove((eqPos - 1), 1);
				eqPos--;
			}
			while (eqPos != (str.Length - 1) && (str[eqPos + 1] == ' '))
			{
				str = str.Remove((eqPos + 1), 1);
			}
			
			eqPos = str.IndexOf("=", (eqPos + 1));
		}
		return str;
	}
	
	/// <summary>
	/// Removes any run of single or double quotes from each end, so mismatched pairs are stripped
	/// as well.
	/// </summary>
	private static string eraseQuatation(string source)
	{
		string str = source;
		
		// 文頭にあるものを消す
		while((str.Length > 0 ) && isQuotation(str[0]))
		{
			str = str.Remove(0, 1);
		}
		
		// 文末にあるものを消す
		while((str.Length > 0 ) && isQuotation(str[str.Length - 1]))
		{
			str = str.Remove((str.Length - 1), 1);
		}
		
		return str;
	}
	
	private static bool isQuotation(char character)
	{
		return (character == '"') || (character == '\'');
	}


	// NOTE: ここで文字列のスキャンをしていく
	// この方式上、半角スペースを含んだ文字列は次の文字列との切れ目が'"'で無いと機能しないので注意
	// fmt: &tf.(variable-name)で格納される。

	// 指定された文字列にTempVariableの値があるならそっちに置き換える
	private void loadTempVariable(Dictionary<string, string> attributes)
	{
		Dictionary<string, string> strList = new Dictionary<string, string>();

		foreach (KeyValuePair<string, string> pair in attributes)
		{
			if(pair.Value.Length >= 5 && pair.Value.Substring(0, 4) == "&tf.")
			{
				// &tf.は無視する
				string keyName = pair.Value.Substring(4, pair.Value.Length - 4);
				if(mTempVariable.ContainsKey(keyName))
				{
					strList.Add(pair.Key, mTempVariable[keyName]);
				}
			}
		}

		foreach (KeyValuePair<string, string> pair in strList)
		{
			attributes[pair.Key] = pair.Value;
		}
	}

	public string GetCurrentCommand()
	{
		// The read index is advanced before execution, so this is the entry that runs next.
		if((mCommands != null) && (mCommandItr < mCommands.Count))
		{
			return mCommands[mCommandItr];
		}
		return string.Empty;
	}

	public void SetNextImageStorage(string storage)
	{
		// Only the second-to-last path segment is checked; paths with fewer than three segments
		// run nothing.
		string[] storages = storage.Split('/');
		string voiceRank = string.Empty;
		if(storages.Length > 2)
		{
			string str = storages[storages.Length - 2];
			if((str == "kineto") || (str == "filie") || (str == "yuan"))
			{
				voiceRank = "high";
			}
			else if((str == "yunho") || (str == "pisces") || (str == "libra") || (str == "virgo"))
			{
				voiceRank = "middle";
			}
			else if((str == "leo") || (str == "scorpius") || (str == "sagittarius"))
			{
				voiceRank = "low";
			}
		}
		if(voiceRank != string.Empty)
		{
			bool dummy = false;
			// Runs "voice" plus the rank through doCommand, so it resolves as a callback or macro;
			// the break flag is discarded.
			doCommand("voice" + voiceRank, ref dummy);
		}
	}

}
