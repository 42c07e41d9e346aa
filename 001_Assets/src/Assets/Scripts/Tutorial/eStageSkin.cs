// ステージの見た目
public enum eStageSkin
{
	/// <summary>
	/// No values are given, so eFirst through eForth are 0 to 3.
	/// </summary>
	eFirst,
	eSecond,
	eThird,
	eForth,
}
