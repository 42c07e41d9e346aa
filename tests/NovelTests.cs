/*
 * Drives the novel script engine with scripts written as files into the build's JpJa NovelScript
 * folder. Play writes and loads a script and returns the message label. Decide holds the Decide
 * button for one frame, Text strips carriage returns, and Layers gathers the image-layer textures.
 * The tests then step frames and compare label text, layer depths, alphas, flips, positions and
 * logged errors.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class NovelTests : GameTest
{
	static readonly string sDir = Path.Combine(AppContext.BaseDirectory, "Resources", "Localization", "Text", "JpJa", "NovelScript");

	// A script written where ScriptReader reads them (the Resources beside the build), removed after the test
	static void Script(string name, string text)
	{
		File.WriteAllText(Path.Combine(sDir, name + ".txt"), text);
	}

	public override void Dispose()
	{
		// Only the T4-prefixed scripts are deleted, so the build's own scripts stay in place.
		foreach (string f in Directory.GetFiles(sDir, "T4*.txt")) File.Delete(f);
		base.Dispose();
	}

	static UILabel Play(string name, string text)
	{
		Script(name, text);
		NovelEngine.LoadInstance(name);
		return GameObject.Find("UIRoot2DNovel/NovelPanel/MessagePanel/Label").GetComponent<UILabel>();
	}

	static void Decide()
	{
		HostHook.SetButton("Decide", true);
		Frames(1);
		HostHook.SetButton("Decide", false);
	}

	static string Text(UILabel label)
	{
		return label.text.Replace("\r", "");
	}

	// The textures of the image layers (copies of NovelUITexture)
	static UITexture[] Layers()
	{
		return UnityEngine.Object.FindObjectsOfType<UITexture>().Where(t => t.transform.parent.name.StartsWith("NovelUITexture")).ToArray();
	}

	[Fact]
	public void AScriptShowsItsTextStepByStepWaitsAtLForDecideAndEndsByDestroyingTheEngine()
	{
		// [l] waits for Decide. The text appears over several frames and is whole by frame 70.
		// Reaching the script's end destroys the engine, hides the novel panel and counts T4Play
		// as read once.
		UILabel label = Play("T4Play", "[windowvisible visible=true]\n[cm]\nはじめの文です。[l]\n[cm]\nつぎの文。\n");
		NovelEngine engine = Global.gi().GetPlayingNovelEngine();
		Frames(10);
		Assert.StartsWith("はじ", Text(label));
		Assert.NotEqual("はじめの文です。\n", Text(label));
		Frames(60);
		Assert.Equal("はじめの文です。\n", Text(label));
		Assert.False(engine.isEnd());
		Decide();
		Frames(2);
		Assert.DoesNotContain("はじめ", Text(label));
		Frames(40);
		Assert.Equal("つぎの文。\n", Text(label));
		Frames(40);
		Assert.True(engine == null);
		Assert.False(Global.gi().GetNovelPanel().gameObject.activeSelf);
		Assert.Equal(1, Global.gi().GetNovelPathReadCounts("T4Play"));
		Assert.Empty(Errors());
	}

	[Fact]
	public void TagsInsideALineSplitItAndABareHalfWidthWordRunsAsACommand()
	{
		// Trace: the ; line is skipped and nl expands to [r]. The bare word xyz logs an
		// undefined-command error and adds nothing, and the spaces around the bare words are
		// expected to be gone.
		UILabel label = Play("T4Line", "[cm]\n;注釈\n[macro name=nl]\n[r]\n[endmacro]\n一行目[r]二行目 nl 三行目 xyz\n[l]\n");
		Frames(5);
		Decide();
		Assert.Equal("一行目\n二行目\n三行目\n", Text(label));
		Assert.Equal(new[] { "Error: Command or macro \"xyz\" is not defined." }, Errors());
	}

	[Fact]
	public void MacrosPassAttributesByPercentAndStarAndTempVariablesFillTf()
	{
		// Four routes to [image]: * forwards every attribute of the call, %st and %ly take named
		// attributes, &tf.tex reads the temp variable, and pic3 mixes % with *.
		Play("T4Macro", "[macro name=pic]\n[image *]\n[endmacro]\n[macro name=pic2]\n[image storage=%st layer=%ly]\n[endmacro]\n[macro name=pic3]\n[image storage=%st *]\n[endmacro]\n"
			+ "[settempvariable tex=Texture/Novel/TheEnd]\n[pic storage=Texture/Novel/TheEnd layer=1]\n[pic2 st=Texture/Novel/TheEnd ly=2]\n[image storage=&tf.tex layer=3]\n[pic3 st=Texture/Novel/TheEnd layer=4]\n[l]\n");
		Frames(5);
		UITexture[] layers = Layers();
		// Layer n sits at local z -n, so layers 1 to 4 give -1 to -4.
		Assert.Equal(new[] { -1f, -2f, -3f, -4f }, layers.Select(t => t.transform.localPosition.z).OrderByDescending(z => z));
		Assert.All(layers, t => Assert.Equal("TheEnd", t.mainTexture.name));
		Assert.Empty(Errors());
	}

	[Fact]
	public void ImportMergesAScriptRefusingABadMacroNestingAndJumpGoesOnInAnother()
	{
		// Nesting macro b inside a fails validation, so nothing of T4Bad is shown, while T4Good's
		// text is imported; the jump then skips the rest of T4Import.
		Script("T4Bad", "[macro name=a]\n悪い文\n[macro name=b]\n[endmacro]\n");
		Script("T4Good", "取り込んだ文\n");
		Script("T4Next", "飛んだ先[l]\n");
		UILabel label = Play("T4Import", "[cm]\n[import storage=T4Bad]\n[import storage=T4Good]\n[l]\n[cm]\n[jump storage=T4Next]\nここは飛ばす\n");
		Frames(50);
		Assert.Equal("取り込んだ文\n", Text(label));
		Decide();
		Frames(50);
		Assert.Equal("飛んだ先\n", Text(label));
		Assert.Equal(new[] { "Error: Macro Validate Failed at file: Localization/Text/JpJa/NovelScript/T4Bad" }, Errors());
	}

	[Fact]
	public void WaitHoldsTheScriptForItsTimeUnlessDecideSkipsIt()
	{
		UILabel label = Play("T4Wait", "[cm]\n[wait time=60]\nあと[l]\n[cm]\n[wait time=60]\nさいご[l]\n[cm]\n[wait time=60 canskip=false]\nおわり[l]\n");
		// Worked: at 50 frames the 60-frame wait still holds; by 80 frames it has passed.
		Frames(50);
		Assert.Equal("", Text(label));
		Frames(30);
		Assert.Equal("あと\n", Text(label));
		Decide();
		Frames(5);
		Assert.Equal("", Text(label));
		// Decide during the second wait skips it, and the text is whole within Decide's own single
		// frame.
		Decide();
		Assert.Equal("さいご\n", Text(label));

		// a wait that can't be skipped holds even while Decide is held down
		Frames(1);
		Decide();
		Frames(2);
		HostHook.SetButton("Decide", true);
		Frames(20);
		HostHook.SetButton("Decide", false);
		Assert.Equal("", Text(label));
		Frames(60);
		Assert.Equal("おわり\n", Text(label));
	}

	[Fact]
	public void MessageTagsTakeAStrayLayerABadSpeedAnEmptyTagAndTagsSideBySide()
	{
		// The stray layer and the unknown delay speed log no error; only the empty [] does.
		// keycolor and endcolor become the [ffcc33] and [-] color markup in the label.
		UILabel label = Play("T4Tags", "[cm]\n[current layer=1]\n[delay speed=fast]\n[]\n[keycolor]強調[endcolor][keycolor]次[endcolor]\n[l]\n");
		Frames(40);
		Assert.Equal("[ffcc33]強調[-][ffcc33]次\n", Text(label));
		Assert.Equal(new[] { "Error: Command or macro \"\" is not defined." }, Errors());
	}

	[Fact]
	public void AnImageLayerFadesInTakesLayoptAndFadesOutOnFreeimage()
	{
		Play("T4Layer", "[image storage=Texture/Novel/TheEnd layer=0 time=10]\n[wait time=20]\n[layopt layer=0 alpha=128]\n[wait time=10]\n[freeimage layer=0 time=10]\n[l]\n");
		Frames(6);
		UITexture tex = Layers().Single();
		// Fading in over 10 frames, the alpha is partway at frame 6 and full by frame 16; layopt
		// then sets it to 128 of 255.
		Assert.InRange(tex.alpha, 0.1f, 0.9f);
		Frames(10);
		Assert.Equal(1f, tex.alpha);
		Frames(10);
		Assert.Equal(128 / 255f, tex.alpha, 3);
		Frames(20);
		Assert.Empty(Layers());
		Assert.Empty(Errors());
	}

	/// <summary>
	/// A layer's flip shows as its uvRect and its y rotation rounded to whole degrees.
	/// </summary>
	static (Rect, int) Flip(UITexture t)
	{
		return (t.uvRect, Mathf.RoundToInt(t.transform.localRotation.eulerAngles.y));
	}

	[Fact]
	public void ImagesFlipAsAskedAndTheBackLayerIsFreedByItsName()
	{
		Play("T4Flip", "[image storage=Texture/Novel/TheEnd layer=1 fliplr=true time=0]\n[image storage=Texture/Novel/TheEnd layer=2 flipud=true]\n"
			+ "[image storage=Texture/Novel/TheEnd layer=3 fliplr=true flipud=true]\n[image  storage=Texture/Novel/TheEnd layer=back]\n[wait time=5]\n[freeimage layer=back]\n[l]\n");
		Frames(3);
		Assert.Equal(4, Layers().Length);
		Frames(10);
		UITexture[] layers = Layers().OrderByDescending(t => t.transform.localPosition.z).ToArray();
		Assert.Equal(3, layers.Length);
		// Sorted by z, the layers run 1, 2, 3. fliplr turns the texture 180° about y, flipud sets
		// the uvRect to (0, 1, 1, -1), and both together do both.
		Assert.Equal((new Rect(0, 0, 1, 1), 180), Flip(layers[0]));
		Assert.Equal(1f, layers[0].alpha);
		Assert.Equal((new Rect(0, 1, 1, -1), 0), Flip(layers[1]));
		Assert.Equal((new Rect(0, 1, 1, -1), 180), Flip(layers[2]));
		Assert.Empty(Errors());
	}

	[Fact]
	public void AMoveanimQuakeShakesALayerAndLeavesItWhereItStood()
	{
		Play("T4Quake", "[image storage=Texture/Novel/TheEnd layer=0 x=100 y=50]\n[wait time=5]\n[moveanim layer=0 type=quake x=20 y=20 time=30 damprate=0.5]\n[l]\n");
		Frames(3);
		Transform layer = Layers().Single().transform;
		var stood = new Vector3(100, 50, 0);
		Assert.Equal(stood, layer.localPosition);
		bool shaken = false;
		// The position is watched for 60 frames, which covers the 30-frame quake, and must end
		// back at (100, 50, 0).
		for (int i = 0; i < 60; i++)
		{
			Frames(1);
			shaken |= layer.localPosition != stood;
		}
		Assert.True(shaken);
		Assert.Equal(stood, layer.localPosition);
		Assert.Empty(Errors());
	}
}
