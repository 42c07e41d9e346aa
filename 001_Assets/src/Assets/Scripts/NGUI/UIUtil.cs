using UnityEngine;

public static class UIUtil
{
	// 3DのUIパネルをNGUIカメラのピクセルに合わせる拡縮
	public static Vector3 UI3DDefaultScale()
	{
		// SCREEN_HEIGHT_DEFAULT pixels span 2 units at this scale.
		float s = 2f / Global.SCREEN_HEIGHT_DEFAULT;
		return new Vector3(s, s, s);
	}

	// 中のウィジェット全てのアルファを設定
	public static void SetUIAlpha(GameObject go, float alpha)
	{
		// Inactive children are included as well.
		foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(true))
		{
			w.alpha = alpha;
		}
	}
}
