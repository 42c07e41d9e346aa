/*
 * A YesNoDialogPanel subclass that opens its confirmation through StartDialog.
 */
using UnityEngine;

// メニューの確認ダイアログ
public class MenuYesNoDialogPanel : YesNoDialogPanel
{
	// ステージに入るかの確認
	public Coroutine StartDialogAsStage(string stageID, string message)
	{
		return StartDialog(message);
	}
}
