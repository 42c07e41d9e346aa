/*
 * Holds a player's persistent progress as one serializable object. Per-stage flags and counters
 * live in dictionaries keyed by stage ID, while movie view counts and papyrus ownership live in
 * fixed-size arrays. Tutorial states, owned store items, the language and a nested Settings object
 * with volumes and quality level are kept alongside them. Hint, skip and clear flags are recorded
 * by key presence alone, so their stored bool values are never read. Two static helpers build
 * debug saves by filling every array and marking stages up to an index as done.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;

// セーブデータ
[System.Serializable]
public class SaveData {
    /// <summary>
    /// Stamped into mSaveDataVersion by the constructor.
    /// </summary>
    public const int SAVE_VERSION = 1;

	public	DateTime	mTimeStamp;
	public	int			mSaveDataVersion;
	public	bool		mIsSeq1stDone; // 初回プロローグムービーが終わったか
	public	int			mScenarioProcess;

	public Dictionary<string, int> mNovelPathReadCounts;
	public Dictionary<string, int> mKanbanReadCounts;
    public Dictionary<string, int> mHintViewCounts;
	public Dictionary<string, bool> mIsHintOpen;
	public Dictionary<string, bool> mIsSkipUsed;
	public Dictionary<string, bool> mIsClearLevel;
	public int[] mMovieViewCounts;
	public	bool[/*ePapyrusName*/, /*複数ある同papyrusのindex*/]
					mPapyrusHas;
    public Dictionary<TutorialItem, TutorialSaveState> mTutorialState;
        
	public Settings mSettings = new Settings();

	public eLanguage	mLanguage = eLanguage.JpJa;

	public SaveData()
	{
		mSaveDataVersion = SAVE_VERSION;
		mIsSeq1stDone = false;
		mScenarioProcess = 0;
		mNovelPathReadCounts = new Dictionary<string, int>();
		mKanbanReadCounts = new Dictionary<string, int>();
		mIsHintOpen = new Dictionary<string, bool>();
		mIsSkipUsed = new Dictionary<string, bool>();
		mHintViewCounts = new Dictionary<string, int>();
		mIsClearLevel = new Dictionary<string, bool>();
		// One slot per MovieItem value, indexed by its int value, so only values 0 to 2 fit.
		mMovieViewCounts = new int[3];
		mPapyrusHas = new  bool[6, 4];
        mTutorialState = new Dictionary<TutorialItem, TutorialSaveState>();
	}

    public bool IsHasPapyrus( ePapyrusName name, int idx)
    {
        return mPapyrusHas[ (int)name, idx];
    }
    public void AddHasPapyrus( ePapyrusName name, int idx)
    {
        mPapyrusHas[ (int)name, idx] = true;
    }
    public string   GetLanguageStr()
    {
        return MyLocalize.GetLangStr( mLanguage);
    }

    Dictionary<eStoreItem, bool>  mHasItem = new Dictionary<eStoreItem, bool>();
    /// <summary>
    /// A missing key and a stored false both count as not owned.
    /// </summary>
    public bool     HasItem( eStoreItem item) {return mHasItem.ContainsKey( item) && mHasItem[ item];}


    public bool IsTutorialView(TutorialItem item)
    {
        // Success counts as viewed too, so a tutorial is viewed if it is in either the View or the
        // Success state.
        return IsTutorialSuccess(item) ||
        (mTutorialState.ContainsKey(item) && mTutorialState[item] == TutorialSaveState.View);
	}
	public bool IsTutorialSuccess(TutorialItem item)
	{
        return IsTutorialState(item, TutorialSaveState.Success);
	}
	private bool IsTutorialState(TutorialItem item, TutorialSaveState state)
	{
		if (!mTutorialState.ContainsKey(item)) return false;
		return mTutorialState[item] == state;
	}

	public void SuccessTutorial(TutorialItem item)
	{
        mTutorialState[item] = TutorialSaveState.Success;
	}
	public void ViewTutorial(TutorialItem item)
	{
		// Guards against downgrading: once a tutorial is in Success, ViewTutorial leaves it there.
		if (!IsTutorialSuccess(item))
		{
            mTutorialState[item] = TutorialSaveState.View;
		}
	}

	public void AddKanbanReadCount(string stage_name)
	{
		// The first read stores 1 and each later read adds 1, so IsKanbanRead is true from the
		// first call on.
		if (mKanbanReadCounts.ContainsKey(stage_name))
		{
			mKanbanReadCounts[stage_name]++;
		}
		else {
			mKanbanReadCounts[stage_name] = 1;
		}
	}
	public bool IsKanbanRead(string stage_name)
	{
		return (mKanbanReadCounts.ContainsKey(stage_name) && 0 < mKanbanReadCounts[stage_name]);
	}

	public bool AddMovieViewCount(MovieItem movie)
	{
		mMovieViewCounts[(int)movie]++;
		return true;
	}
	public bool IsViewMovie(MovieItem movie)
	{
		return mMovieViewCounts[(int)movie] > 0;
	}

    // debugVia用
    public static void  CompleteStages( ref SaveData sd, int stageMax)
    {
        // The bound is inclusive: stageMax 9 processes stage indexes 0 through 9, ten stages. A
        // kanban read is counted only for stages where Global reports one exists.
        for( int i = 0;i <= stageMax; i++) {
            String  stage_name = StageList.GetStageID( i);
            sd.ClearLevel( stage_name);
            sd.OpenHint( stage_name);
            sd.AddSkipUsed( stage_name);
            if( Global.gi().IsExistKanban( stage_name)) {
                sd.AddKanbanReadCount( stage_name);
            }
        }
    }

    // debugVia用
	public static SaveData MakeNamedSave(string name)
	{
		Debug.LogFormat("Load SaveData[{0}]", name);

		// All four names share this path. AllComplete completes up to the last product stage,
		// GetProductStageNum() - 1, and L1, L2 and L3 replace that index with 9, 20 and 31. Any
		// name other than these and Init returns null.
		if (name=="AllComplete" || name=="L1" || name=="L2" ||name=="L3") {
			SaveData ret = new SaveData();
			// The loop bounds 6 and 4 match the papyrus array sizes, and 3 matches the movie
			// array, so every slot is filled. Only store items 0 and 1 are enabled.
			for (int i = 0; i < 6; ++i)
			{
				for (int j = 0; j < 4; ++j)
				{
					ret.AddHasPapyrus((ePapyrusName)i, j);
				}
			}
			for (int i = 0; i < 3; ++i)
			{
				ret.AddMovieViewCount((MovieItem)i);
			}
            for (int i = 0; i < 2; ++i)
            {
				ret.EnableItem((eStoreItem)i);
            }
            for (int i = 0; i < (int)TutorialItem.Count; ++i)
            {
                ret.SuccessTutorial((TutorialItem)i);
            }
            int complete_stage_idx   = StageList.GetProductStageNum() - 1;
            if( name=="L1") { complete_stage_idx = 9;}
            if( name=="L2") { complete_stage_idx = 20;}
            if( name=="L3") { complete_stage_idx = 31;}
            CompleteStages( ref ret, complete_stage_idx);
			return ret;
		} else
		if (name=="Init")
		{
			return new SaveData();
		}
		return null;
	}

    public bool DisableItem( eStoreItem item)
    {
        // Writes false instead of removing the key; HasItem reads either as not owned. The method
        // always returns true.
        mHasItem[ item] = false;
        return true;
    }
    public bool EnableItem( eStoreItem item)
    {
        // Returns false, with no change, when the item is already owned.
        if( HasItem( item)) {return false;}
        mHasItem[ item] = true;
        return true;
    }

	public bool IsHintOpen(string stage_name)
	{
		return mIsHintOpen.ContainsKey(stage_name);
	}
	public bool OpenHint(string stage_name)
	{
		// Returns true only on the first call for a stage. The ContainsKey check keeps Add from
		// throwing on a duplicate key, and AddSkipUsed and ClearLevel follow the same pattern.
		if (mIsHintOpen.ContainsKey(stage_name)) {
			return false;
		}
		mIsHintOpen.Add(stage_name, true);
		return true;
	}

	public bool IsSkipUsed(string stage_name)
	{
		return mIsSkipUsed.ContainsKey(stage_name);
	}
	public bool AddSkipUsed(string stage_name)
	{
		if (mIsSkipUsed.ContainsKey(stage_name)) {
			return false;
		}
		mIsSkipUsed.Add(stage_name, true);
		return true;
	}

	public bool IsClearLevel(string stage_name)
	{
		return mIsClearLevel.ContainsKey(stage_name);
	}
	public bool ClearLevel(string stage_name)
	{
		if (mIsClearLevel.ContainsKey(stage_name)) {
			return false;
		}
		mIsClearLevel.Add(stage_name, true);
		return true;
	}

	public bool IsClearLevel(int stage_idx)
	{
		// Maps the index to its stage ID through StageList, then uses the string lookup.
		string stage_name = StageList.GetStageID(stage_idx);
		return IsClearLevel(stage_name);
	}

    public bool IsClearOrSkipped( string stage_name)
    {
        // A stage counts as passed if it was either cleared or skipped.
        return IsClearLevel( stage_name) || IsSkipUsed( stage_name);
    }

	public bool IsClearOrSkipped(int stage_idx)
	{
		string stage_name = StageList.GetStageID(stage_idx);
		return IsClearOrSkipped(stage_name);
	}
}

// 音量
[System.Serializable]
public class Settings
{
    public bool playAudio_ = true;
    // %数値で保持する。最大値は後で定数で調整できるように,100f;
    public float bgmVolume_ = 50f; 
    public float seVolume_ = 50f;

    public const float cVolumeMax = 100f;

    private eQualityLevel qualityLevel_ = eQualityLevel.Middle;
    public const int cQualityUseNum = 5;

    public float GetQualityLevelRate()
    {
        // Maps the enum value onto 0 to 1 by dividing by cQualityUseNum - 1, which is 4. For
        // example, a level value of 2 gives 0.5.
        return (float)qualityLevel_/(float)(cQualityUseNum-1);
    }

    public static eQualityLevel CalcQualityLevelFromRate(float rate)
    {
        // The inverse of GetQualityLevelRate, with rounding to the nearest step: rate 0.6 times 4
        // is 2.4, which gives level value 2.
        return (eQualityLevel)Mathf.RoundToInt(rate * (cQualityUseNum-1));
    }

	public void SetQualityLevel(eQualityLevel level)
	{
		qualityLevel_ = level;
	}
	public void SetQualityLevelIdx(int idx)
	{
		// Casts the index directly, with no range check against cQualityUseNum.
		qualityLevel_ = (eQualityLevel)idx;
	}
	public eQualityLevel GetQualityLevel()
	{
		return qualityLevel_;
	}

    // return isChanged
	public bool TrySyncQualityLevelWithUnityQualitySettings()
	{
		// オブジェクトをInstantiateした際、UnityのQualitySettingsに従ってしまうため、
		// 本来のQualityLevelと食い違っている場合はsyncする。
		if ((int)GetQualityLevel() != QualitySettings.GetQualityLevel())
		{
			// Unity's current index wins: the stored level is overwritten, not pushed to Unity.
			qualityLevel_ = (eQualityLevel)QualitySettings.GetQualityLevel();
			return true; // 特殊な仕様なので、qualityLevelを反映が必要だと呼元で判断してもらう
		}
		return false;
	}


}
