// ツールチップの展開方向 (パネルの半分の大きさに掛ける)
public enum eAlignH
{
	/// <summary>
	/// The sign sets the direction: -1 extends left and +1 extends right.
	/// </summary>
	eLeft = -1,
	eAuto = 0,
	eRight = 1,
}

public enum eAlignV
{
	eBottom = -1,
	eAuto = 0,
	eTop = 1,
}

// デバッグ表示の切り替えを受け取る
public interface IUseToggleDebug
{
	void SetDebugMode(bool isDebug);
}
