using UnityEngine;
using System.Collections.Generic;

public class StageList
{
    /// <summary>
    /// Stage counts per skin. The third block (indices 22-32) includes EndingLevel, and everything
    /// from 33 onward is the fourth skin.
    /// </summary>
    public const int cSkin0Num = 11;
    public const int cSkin1Num = 11;
    public const int cSkin2Num = 11;

    private static Dictionary<string, int> mStageIDToIdx = null;

        // プレイヤー側で表示する名前
    public static string[] StageIDs = new string[]
    {
        /*  0: skin : A-1  */ "IntroCurve",
        /*  1: skin : A-2  */ "IntroElevator",
        /*  2: skin : A-3  */ "IntroBox",
        /*  3: skin : A-4  */ "ballsupport",
        /*  4: skin : A-5  */ "soukobanlike_easy",
        /*  5: skin : A-6  */ "BoxHill",
        /*  6: skin : A-7  */ "IntroBurstBar",
        /*  7: skin : A-8  */ "Stage3",
        /*  8: skin : A-9  */ "jumpstop",
        /*  9: skin : A-10 */ "jumpover_easy",
        /* 10: skin : A-11 */ "juggling_easy",

        /* 11: skin : B-1  */ "Layer2Lobby",
        /* 12: skin : B-2  */ "IntroBallChange",
        /* 13: skin : B-3  */ "ballblock",
        /* 14: skin : B-4  */ "boostroom_easy",
        /* 15: skin : B-5  */ "onecurve",
        /* 16: skin : B-6  */ "IntroTenbin",
        /* 17: skin : B-7  */ "TenbinRaise",
        /* 18: skin : B-8  */ "ballblock_easy",
        /* 19: skin : B-9  */ "tenbinpath",
        /* 20: skin : B-10 */ "boostroom",
        /* 21: skin : B-11 */ "juggling_medium",

        /* 22: skin : C-1  */ "Layer3Lobby",
        /* 23: skin : C-2  */ "IntroCatapult",
        /* 24: skin : C-3  */ "sniper",
        /* 25: skin : C-4  */ "Stage6",
        /* 26: skin : C-5  */ "hopstepcatapult",
        /* 27: skin : C-6  */ "boxmaze_easy",
        /* 28: skin : C-7  */ "soukobanlike",
        /* 29: skin : C-8  */ "jumpover",
        /* 30: skin : C-9  */ "totempole",
        /* 31: skin : C-10 */ "juggling",

        /* 32: skin : Ex-1 */ "EndingLevel",

        /* 33: skin : D-1  */ "Layer4Lobby",
        /* 34: skin : D-2  */ "flipflop",
        /* 35: skin : D-3  */ "doublecatapult",
        /* 36: skin : D-4  */ "tenbinboxelevator",
        /* 37: skin : D-5  */ "ternary_small",
        /* 38: skin : D-6  */ "islands",
        /* 39: skin : D-7  */ "boxmaze",
        /* 40: skin : D-8  */ "burstarea",
        /* 41: skin : D-9  */ "ternary",
        /* 42: skin : D-10 */ "fourislands",
        /* 43: skin : D-11*/  "smallworld",
        /* 44: skin : D-12*/  "passordrop",
        /* 45: skin : D-13*/  "rellay",
        /* 46: skin : Ex-2 */ "juggling_difficult"
    };

    /// <summary>
    /// Zero, so GetProductStageNum is the full array length.
    /// </summary>
    private static int cDevelopStageNum = 0;

    /**
	 * Return LevelID based on LevelIndex array's index
	 */
    public static string GetStageID(int stageIdx)
    { return StageIDs[stageIdx]; }

    public static int GetProductStageNum()
    { return StageIDs.Length - cDevelopStageNum; }

    /**
	 * Return the stage index of the stage ID, -1 if it is not registered
	 */
    public static int GetStageIdx(string stageID)
    {
        // Built lazily on first call. A duplicate entry in StageIDs would make Add throw.
        if (mStageIDToIdx == null)
        {
            mStageIDToIdx = new Dictionary<string, int>();
            for (int i = 0; i < StageIDs.Length; i++)
            { mStageIDToIdx.Add(StageIDs[i], i); }
        }

        if (mStageIDToIdx.ContainsKey(stageID))
        { return mStageIDToIdx[stageID]; }
        else
        {
            Debug.LogWarning("Stage: " + stageID + " is not registered to StageList");
            return -1;
        }
    }

	public static string GetNextLevel(int stageIdx)
	{
        if (0 <= stageIdx && stageIdx < StageIDs.Length)
        {
            // The last stage returns itself. An index outside the array returns the active scene
            // name instead.
            stageIdx = Mathf.Clamp(stageIdx + 1, 0, StageIDs.Length - 1);
            return StageIDs[stageIdx];
        }
        else
        {
            return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        }
	}

	/** 
	 * Get skin by stage index
	 */
	public static eStageSkin GetStageSkin(int stageIdx)
	{
        // Negative indices fall into the first skin, and everything at 33 or above into the
        // fourth, including index 46.
        if (stageIdx < cSkin0Num)
        { return eStageSkin.eFirst; }
        else if (stageIdx < cSkin0Num + cSkin1Num)
        { return eStageSkin.eSecond; }
        else if (stageIdx < cSkin0Num + cSkin1Num + cSkin2Num)
        { return eStageSkin.eThird; }
        else
        { return eStageSkin.eForth; }
	}

    /// <summary>
    /// ユーザーが確認出来る表示する場合に使用する
    /// </summary>
    public static string GetStageViewName(int stageIdx)
    {
        // Examples: 15 gives B-5, 31 gives C-10, 32 gives Ex-1, 40 gives D-8 and 46 gives Ex-2.
        int levelIdx;
        string levelSkinChar;

        if (stageIdx < cSkin0Num)
        {
            levelSkinChar = "A";
            levelIdx = stageIdx;
        }
        else if (stageIdx < (cSkin0Num + cSkin1Num))
        {
            levelSkinChar = "B";
            levelIdx = stageIdx - cSkin0Num;
        }
        else if (stageIdx < (cSkin0Num + cSkin1Num + cSkin2Num - 1))
        {
            levelSkinChar = "C";
            levelIdx = stageIdx - cSkin0Num - cSkin1Num;
        }
        else if (stageIdx == (cSkin0Num + cSkin1Num + cSkin2Num - 1) || stageIdx == StageIDs.Length - 1)
        {
            // 第3スキンの最後(エンディング)と最後のステージは番外
            levelSkinChar = "Ex";
            levelIdx = (stageIdx == StageIDs.Length - 1) ? 1 : 0;
        }
        else
        {
            levelSkinChar = "D";
            levelIdx = stageIdx - cSkin0Num - cSkin1Num - cSkin2Num;
        }
        return string.Format("{0}-{1}", levelSkinChar, (levelIdx + 1).ToString());
    }

    /**
	 * Check if the stage will open the Key Store
	 */
	public static bool IsExtraOpenKeyStage(int stage_idx)
	{
		// Hard-coded index 34 ("flipflop", D-2); must be updated if StageIDs is reordered.
		return stage_idx == 34;
	}
}
