using UnityEngine;

public static class Util
{
	const int cRepeatStart = 15;	// 押しっぱなしでリピートが始まるフレーム
	const int cRepeatInterval = 5;	// リピートの間隔

	// 秒 → フレーム数 (負は無制限)
	public static int Count(float sec)
	{
		// Rounds to the nearest frame; Sec converts back without rounding.
		return Mathf.RoundToInt(sec * Global.FRAMERATE_DEFAULT);
	}

	// フレーム数 → 秒
	public static float Sec(int frame)
	{
		// The cast avoids integer division.
		return frame / (float)Global.FRAMERATE_DEFAULT;
	}

	// 0..255 → 0..1
	public static float Normal(int val)
	{
		return val / 255f;
	}

	// 0..1 → 0..255
	public static int InvNormal(float val)
	{
		return Mathf.RoundToInt(val * 255f);
	}

	// 強調色のNGUIカラータグ
	public static string KeyLabelColorMarkup()
	{
		return "[ffcc33]";
	}

	public static string EndLabelColorMarkup()
	{
		return "[-]";
	}

	// ローカルの位置・回転・拡縮を保ったまま親を付け替える
	public static void SetParentWithLocal(GameObject child, GameObject parent)
	{
		Transform t = child.transform;
		Vector3 pos = t.localPosition;
		Quaternion rot = t.localRotation;
		Vector3 scale = t.localScale;
		t.parent = parent.transform;
		t.localPosition = pos;
		t.localRotation = rot;
		t.localScale = scale;
	}

	// 方向入力を押し続けたカウントで、最初のフレームとリピート時にtrue
	public static bool IsUIControllButtonCount(int count)
	{
		// True at counts 1, 15, 20, 25 and so on; counts 2 to 14 give false.
		return count == 1 || (count >= cRepeatStart && (count - cRepeatStart) % cRepeatInterval == 0);
	}
}
