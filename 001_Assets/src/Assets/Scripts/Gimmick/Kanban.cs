/*
 * Shows a readable sign. Checking it from the front opens the shared dialog with its text, or a
 * need-extra-item label when the forbidden-clear gate applies. With a cube linked and a path set,
 * Init moves the cube to its hidden offset until this stage's sign is read. The first qualifying
 * read then slides it back and rebuilds field edges. Each read with a path adds to the saved
 * count, saving only on the first.
 */
using UnityEngine;
using System.Collections;

public class Kanban : Gimmick
{
	public TextAsset mSourceText;
	public Plane mMoveOnReadCube;
	public Vector3 mRelativeHiddenMove;
	public bool mIsUseAsExtraOpenKey;
    [SerializeField] private string mSourcePath;
    

    public override void Init()
	{
        
		if(mMoveOnReadCube != null) {
			
		}

		if(string.IsNullOrEmpty(mSourcePath))
		{
			// The cube is left in place and base.Init still runs.
			Debug.LogErrorFormat(this,"Kanban Path is null or empty. [Alt+C]: create cache.");
		}
		else if(IsReadyMoveCube()) {
			// The forbidden gate also keeps the cube hidden, even after a read.
			if(Global.gi().saveData.IsKanbanRead(Global.gi().GetStageName()) == false ||
                IsThroughForbidden())
			{	// 見つかった看板ならすでに動いた位置に配置する
				mMoveOnReadCube.transform.position += mRelativeHiddenMove * Global.scTileSize; // Hiddenに移動
			}
		}

		base.Init();
	}

	/// <summary>
	/// Left empty so the base Update never runs for signs.
	/// </summary>
	protected override void Update()
	{
	}

	protected override bool IsCanWalkInOutLocal(eDirection dir, bool isToOut)
	{
		return false;
	}

	public override bool IsCanGrab()
	{
		return false;
	}

	public override bool IsCanLandWithHuman() {
		return false;
	}

	protected override bool IsCanCheckLocal(eDirection dir)
	{
		return (dir == eDirection.Forward);
	}

	public override bool IsCanCheck()
	{
		return true;
	}

	// 調べられるときに外からCallされる
	public override void OnCheck()
	{
		StartCoroutine(OnCheckCR());
	}

	IEnumerator OnCheckCR()
	{
		Transform dialogTran
			= GameUIPanel.gi().transform.parent.Find("KanbanDialogPanel");
		// Gray-out is turned off for the dialog and back on after it and any cube motion finish.
		GameUIPanel.gi().SetGrayOut(false);
		KanbanDialogPanel dialog
			= dialogTran.GetComponent<KanbanDialogPanel>();
        dialog.SetupAsKanban();
        if (IsThroughForbidden())
        {
            dialog.transform.Find("Message/Label").GetComponent<UILabel>().text = LC.Label("Kanban_NeedExtraItem");
        }
        else
        {
            dialog.transform.Find("Message/Label").GetComponent<UILabel>().text = mSourceText.text;
        }

        TutorialPanel.gi().TrySuccessTutorial(TutorialItem.Kanban);

		yield return StartCoroutine(dialog.StartDialog());
		
		// The read flag is still unset here because the count is only added below, so only the
		// first qualifying read moves the cube.
		if(IsReadyMoveCube() && 
           Global.gi().saveData.IsKanbanRead(Global.gi().GetStageName()) == false &&
          !IsThroughForbidden())
		{	// モーションして道をあける
			// The magnitude is cast to int before multiplying, so a length of 2.7 gives 120 frames
			// and anything under 1 gives 0, skipping straight to the snap.
			int frame = (int)mRelativeHiddenMove.magnitude * 60;
			Vector3 posTo = mMoveOnReadCube.transform.position - mRelativeHiddenMove * Global.scTileSize;
            Vector3 posFrom = mMoveOnReadCube.transform.position;
			
            for (int i=0; i < frame; i++)
			{
                mMoveOnReadCube.transform.position = Vector3.Lerp(posFrom, posTo, (float)i / (float)frame);
				MainCamera.gi().Quake(2, 0.9f, 1);	// カメラ揺らすだけ
				yield return new WaitForEndOfFrame();
			}
			// Snap to the end, since the last Lerp step stops at (frame-1)/frame.
			mMoveOnReadCube.transform.position = posTo;
			FieldManager.gi().UpdateAllEdge();
		}

        TutorialPanel.gi().TrySuccessTutorial(TutorialItem.Kanban);
        GameUIPanel.gi().SetGrayOut(true);
		if(IsReadyPath() && !IsThroughForbidden())
		{	// 読んだ回数を増やす
			// Read state is captured before adding, so the save happens only on the first read.
			bool isRead = Global.gi().saveData.IsKanbanRead(Global.gi().GetStageName());
            Global.gi().saveData.AddKanbanReadCount(Global.gi().GetStageName());
			if(isRead == false) {
				Global.gi().Save();	// 一回目だけセーブ
			}
		}
	}

	bool IsReadyMoveCube()
	{
		return mMoveOnReadCube != null && IsReadyPath();
	}

	bool IsReadyPath()
	{
		return !string.IsNullOrEmpty(mSourcePath);
	}

	bool IsThroughForbidden()
	{
		return mIsUseAsExtraOpenKey && StageManager.gi().IsClearForbidden();
	}

	public string GetSourcePath()
	{
		return mSourcePath;
	}
}
