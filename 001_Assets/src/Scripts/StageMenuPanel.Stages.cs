public partial class StageMenuPanel
{
	// サブパネルを開いている間、ステージ一覧とその操作を隠す
	void SetStagesEnable(bool isEnable)
	{
		// Only the scroll panel's visibility changes here.
		mScrollPanel.SetVisible(isEnable);
	}
}
