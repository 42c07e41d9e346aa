/*
 * Checks text lookup in a fresh save, whose language string is JpJa. Known label and common keys
 * return their Japanese text with no warning or error logged. An unknown key comes back as itself
 * with a warning that names it, and every kanban text and the credit load as non-blank.
 */
using UnityEngine;
using Xunit;

public class LocalizeTests : GameTest
{
	[Fact]
	public void TextsComeFromTheSaveLanguageDictionary()
	{
		Global.gi();
		Assert.Equal("JpJa", Global.gi().GetLanguateStr());
		Assert.Equal("無効なIDです。", LC.Label("Privilege_Invalid"));
		Assert.Equal("はい", LC.Common("Yes"));
		Assert.Equal("石碑の文字はかすれていて読めない。\n何かが足りないようだ…", LC.Label("Kanban_NeedExtraItem"));
		Assert.DoesNotContain(HostHook.LogLines, l => l.StartsWith("Warning") || l.StartsWith("Error"));
	}

	[Fact]
	public void AnUnknownKeyGivesTheKeyItselfWithAWarning()
	{
		Global.gi();
		Assert.Equal("No_Such_Key", LC.Label("No_Such_Key"));
		Assert.Contains(HostHook.LogLines, l => l.StartsWith("Warning") && l.Contains("No_Such_Key"));
	}

	[Fact]
	public void EveryKanbanAndTheCreditHaveTheirText()
	{
		var g = Global.gi();
		for (int i = 0; i < g.GetKanbanNum(); i++)
			Assert.False(string.IsNullOrWhiteSpace(g.LoadKanbanText(i).text));
		Assert.False(string.IsNullOrWhiteSpace(g.LoadCreditText().text));
		Assert.Empty(Errors());
	}
}
