/*
 * Checks parts of the overlay UI: how a tooltip sizes its parts and where it opens relative to a
 * tap, how long the save indicator stays up, and the FPS label's refresh and its debug-only delta.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class OverlayTests : GameTest
{
	// A tooltip as its prefab holds it: header, message and their backs, 300 wide
	static TooltipPanel Tooltip()
	{
		var root = Root("Tooltip");
		Add<UILabel>(root.transform, "Header/Label");
		Add<UILabel>(root.transform, "Message/Label");
		Add<UISprite>(root.transform, "Message/Back");
		Add<UISprite>(root.transform, "Back").width = 300;
		var panel = root.AddComponent<TooltipPanel>();
		root.SetActive(true);
		panel.SetHeaderMessage("Header", "Message");
		return panel;
	}

	[Fact]
	public void TooltipOpensAwayFromTheTapAndReplacesTheLastOne()
	{
		Global.gi();
		var first = Tooltip();
		Assert.Equal(new Vector2(300, 200), first.GetSize());
		Assert.Equal(140, first.transform.Find("Message/Back").GetComponent<UISprite>().height);
		Assert.Equal(75f, first.transform.Find("Header").localPosition.y);
		Assert.Equal(50f, first.transform.Find("Message").localPosition.y);

		// The tooltip is moved under the novel panel and grows from a flat (0, 0, 1) scale to full
		// size within 10 frames.
		Global.gi().SetTooltipPanel(first.gameObject, new Vector3(100, 100, 0));
		Assert.Same(Global.gi().GetNovelPanel(), first.transform.parent);
		Assert.Equal(new Vector3(0, 0, 1), first.transform.localScale);
		Frames(10);
		Assert.Equal(Vector3.one, first.transform.localScale);
		// Positions are compared as strings, so only the digits Vector3.ToString prints must
		// match.
		Assert.Equal(new Vector3(-390, -160, 0).ToString(), first.transform.localPosition.ToString());

		var second = Tooltip();
		Global.gi().SetTooltipPanel(second.gameObject, new Vector3(1200, 700, 0));
		Frames(10);
		// Opening a second tooltip destroys the first, so the Unity object tests false.
		Assert.False(first);
		Assert.Equal(new Vector3(410, 240, 0).ToString(), second.transform.localPosition.ToString());
		Assert.Empty(Errors());
	}

	[Fact]
	public void SavingShowsTheIndicatorForThirtyFrames()
	{
		Global.gi();
		var icon = FPSPanel.gi().transform.Find("SaveIcon");
		var label = FPSPanel.gi().transform.Find("SaveLabel");
		Frames(1);
		Assert.False(icon.gameObject.activeSelf);
		Global.gi().Save();
		Frames(1);
		Assert.True(icon.gameObject.activeSelf);
		Assert.True(label.gameObject.activeSelf);
		var turn = icon.rotation;
		Frames(1);
		Assert.NotEqual(turn, icon.rotation);
		// The indicator shows on the frame after Save, spins, and is still on 29 frames later; it
		// is gone two frames after that.
		Frames(28);
		Assert.True(icon.gameObject.activeSelf);
		Frames(2);
		Assert.False(icon.gameObject.activeSelf);
		Assert.False(label.gameObject.activeSelf);
	}

	[Fact]
	public void FpsLabelShowsTheRateEverySixtyFramesAndTheDeltaOnlyInADebugBuild()
	{
		Global.gi();
		var label = GameObject.Find("FPSLabel").GetComponent<UILabel>();
		Frames(59);
		Assert.Equal("", label.text);
		Frames(1);
		Assert.StartsWith("FPS:", label.text);
		// Substring(4) skips "FPS:"; a rate near 30 matches the 33.33 ms delta the debug label
		// reports.
		Assert.InRange(float.Parse(label.text.Substring(4)), 29f, 31f);

		HostHook.Reset(Path.Combine(System.AppContext.BaseDirectory, "Resources"), mSaveDir);
		HostHook.IsDebugBuild = true;
		Global.gi();
		Frames(2);
		Assert.Contains("delta:33.33", GameObject.Find("FPSLabel").GetComponent<UILabel>().text);
	}
}
