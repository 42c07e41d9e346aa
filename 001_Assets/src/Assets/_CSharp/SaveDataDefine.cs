// セーブデータが持つ列挙

// ストアのアイテム
public enum eStoreItem
{
	ExtraStage,
	NoAd,
	/// <summary>
	/// Count is 2, the number of items declared before it.
	/// </summary>
	Count,
}

// ムービー
public enum MovieItem
{
	Opening,
	Ending,
	EndingAfter,
}

// チュートリアル (ステージで出てくる順)
public enum TutorialItem
{
	Walk,
	Kanban,
	Switch,
	Curve,
	Gate,
	Goal,
	CameraOverLook,
	CameraFocus,
	Pause,
	CameraPitchUpDown,
	CameraPan,
	CameraZoom,
	BallChange,
	HumanChange,
	Retry,
	/// <summary>
	/// Count is 15, the number of tutorials above it; Non comes after Count, so Count does not
	/// include it.
	/// </summary>
	Count,
	Non,
}

public enum TutorialSaveState
{
	View,
	Success,
}

// パピルス (6種 x 4枚)
public enum ePapyrusName
{
	Papyrus1,
	Papyrus2,
	Papyrus3,
	Papyrus4,
	Papyrus5,
	Papyrus6,
}

public enum eLanguage
{
	/// <summary>
	/// This is the only value, so MyLocalize loads just the JpJa dictionary folder.
	/// </summary>
	JpJa,
}

// 描画品質 (Settings.cQualityUseNum段階)
public enum eQualityLevel
{
	VeryLow,
	Low,
	Middle,
	High,
	VeryHigh,
}
