/*
 * Starts an NcmbTest component under a fresh root and counts the HighScore records with name Taro!
 * and score 9999. Idle frames add none, while holding key A for three frames and then releasing it
 * adds exactly one.
 */
using NCMB;
using UnityEngine;
using Xunit;

public class NcmbTests : GameTest
{
	static int SavedScores()
	{
		int count = -1;
		var query = new NCMBQuery<NCMBObject>("HighScore");
		query.WhereEqualTo("name", "Taro!");
		query.WhereEqualTo("score", 9999);
		// count stays -1 unless Find's callback runs before the method returns.
		query.Find((list, e) => count = list.Count);
		return count;
	}

	[Fact]
	public void KeyASavesOneHighScorePerPress()
	{
		var root = Root("NcmbTest");
		root.AddComponent<NcmbTest>();
		root.SetActive(true);
		Assert.NotNull(GameObject.Find("UIRoot2DNovel"));
		int before = SavedScores();
		Frames(2);
		Assert.Equal(before, SavedScores());
		HostHook.SetKey(KeyCode.A, true);
		Frames(3);
		HostHook.SetKey(KeyCode.A, false);
		Frames(1);
		Assert.Equal(before + 1, SavedScores());
	}
}
