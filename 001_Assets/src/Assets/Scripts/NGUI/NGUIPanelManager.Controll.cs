public partial class NGUIPanelManager
{
	// 操作の可否 (無効のOnPressCallerは押下を無視する)
	public void SetControllEnable(bool isEnable)
	{
		// Every entry of mPointControlls is dereferenced, so none may be null.
		this.mIsControllable = isEnable;
		foreach (OnPressCaller onPressCaller in this.mPointControlls)
		{
			onPressCaller.enabled = isEnable;
		}
	}
}
