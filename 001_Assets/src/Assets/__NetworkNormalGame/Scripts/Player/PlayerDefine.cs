/*
 * Builds a lookup from each animation index name, lowercased, to its int value, for example
 * "titlesit" to 9; Max is left out.
 */
using System.Collections.Generic;

public static class PlayerDefine
{
	// AnimatorのAnimIdx
	public enum Idx
	{
		Idle,
		Run,
		Ball,
		OneLeg,			// 片足立ち (エンディング)
		GrabPush,
		GrabPull,
		Talk,
		/// <summary>
		/// This value skips 7 and 8, so TitleStand is 10 and Max is 11.
		/// </summary>
		TitleSit = 9,	// タイトル
		TitleStand,		// タイトルから開始
		Max,
	}

	// ノベルの anim key= からIdxへ (Idxの名前の小文字)
	public static readonly Dictionary<string, int> KeyToIdx = MakeKeyToIdx();

	static Dictionary<string, int> MakeKeyToIdx()
	{
		Dictionary<string, int> dic = new Dictionary<string, int>();
		foreach (Idx idx in System.Enum.GetValues(typeof(Idx)))
		{
			if (idx != Idx.Max)
			{
				dic.Add(idx.ToString().ToLower(), (int)idx);
			}
		}
		return dic;
	}
}
