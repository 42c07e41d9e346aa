/*
 * Collectible that opens a dialog and is saved once the player steps on it. Init removes pieces
 * already in the save data, except in patrol mode. OnPlayerWalkIn starts OnGetCR only while the UI
 * is controllable. OnGetCR shows the dialog, records the piece, saves, and destroys the object.
 * The static helpers pack a name and an index into one id, with four indices per name, and load
 * captions and textures.
 */
using UnityEngine;
using System.Collections;

public class Papyrus : Gimmick
{
	public ePapyrusName mPapyrusName;
	public int mPapyrusInIdx;

	public override void Init()
	{
		base.Init();
        if (Global.gi().saveData.IsHasPapyrus(mPapyrusName, mPapyrusInIdx))
        { // 獲得済みなら消滅する
            if (Global.gi().IsDebugPrint())
            {
                Debug.Log(mPapyrusName.ToString() + "_" + mPapyrusInIdx.ToString() + " is already got.");
            }
            if(!Global.gi().IsPatrolMode())
			{
				Destroy(gameObject);
			}
        }
	}

	protected override void Update()
	{
	}

	protected override bool IsCanWalkInOutLocal(eDirection dir, bool isToOut)
	{
		return true;
	}

	public override bool IsCanGrab()
	{
		return false;
	}

	public override bool IsCanLandWithHuman() {
		return true;
	}


	protected override bool IsCanCheckLocal(eDirection dir)
	{
	    return false;
	}

	public override bool IsCanCheck()
	{
		return false;
	}

	// Playerが乗っかった時
	public override bool OnPlayerWalkIn()
	{
		if(GameUIPanel.gi().IsControllable()) {
			// The piece is recorded only after the dialog coroutine finishes.
			StartCoroutine(OnGetCR());
			return true;
		}
		return true; // Playerがパピルスを読んだ時に別の動作をさせるのをいやなので
	}

	IEnumerator OnGetCR()
	{
		Transform dialogTran
			= GameUIPanel.gi().transform.parent.Find("PapyrusDialogPanel");
		GameUIPanel.gi().SetGrayOut(false);
		PapyrusDialogPanel dialog
			= dialogTran.GetComponent<PapyrusDialogPanel>();
		dialog.SetupAsPapyrus(mPapyrusName, mPapyrusInIdx);
		yield return StartCoroutine(dialog.StartDialog());
		GameUIPanel.gi().SetGrayOut(true);
		
        Global.gi().saveData.AddHasPapyrus(mPapyrusName,mPapyrusInIdx);
        Global.gi().Save();

		Destroy(gameObject);
	}

    public static string GetPapyrusCaption(ePapyrusName papyrusName)
    {
        // Casts the enum to an index into sCaptions, which has six entries, so only the first six
        // enum values have captions.
        return LC.Label(sCaptions[(int)papyrusName]);
    }

	public static Texture2D LoadPapyrusTexture(ePapyrusName papyrusName,int idx)
	{
		// The path is built from the enum name and index, for example name plus "_2".
		// Resources.Load returns null if no such texture exists.
		string textureName = "Texture/Papyrus/" + papyrusName.ToString() + "_" + idx.ToString();
		return Resources.Load<Texture2D>(textureName);
	}

    public static void IdToNameIdx(int id, out ePapyrusName name, out int idx)
    {
        // Four indices per name: id 9 gives name value 2 and index 1.
        name = (ePapyrusName)(id / 4);
        idx = id % 4;
    }

    public static int NameIdxToId(ePapyrusName name,int idx)
    {
        // Inverse of IdToNameIdx: name value 2 with index 1 gives 2 * 4 + 1 = 9. The index is
        // assumed to lie in 0..3.
        return ((int)name) * 4 + idx;
    }

    public static int GetPapyrusTotalSize()
    {
        // Six names with four indices each, matching the six captions.
        return 6 * 4;
    }

    private static string[] sCaptions =
    {
        "PapyrusCap1",
        "PapyrusCap2",
        "PapyrusCap3",
        "PapyrusCap4",
        "PapyrusCap5",
        "PapyrusCap6",
    };
}
