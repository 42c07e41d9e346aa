/*
 * These xUnit tests build small NGUI trees under a root and drive them through frames and
 * simulated input. They check how menu dialogs, eased components, toggle labels, scroll bars and
 * the coroutine dialog respond. The Panel, YesNo and Dialog helpers build the same child layout
 * the components look up by path. Each test adds its parts, then activates the root through Load
 * or SetActive, and only then presses buttons or sets keys and axes.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using Xunit;

public class UiPartsTests : GameTest
{
	// A menu panel T at `path` with its NGUIPanelManager and buttons (OnPressCaller children), as the menu scenes hold them
	internal static T Panel<T>(Transform parent, string path, params string[] buttons) where T : MenuPanel
	{
		var panel = Add<T>(parent, path);
		// Each button name becomes an OnPressCaller child, and mPointControlls keeps them in the
		// order the names were passed.
		panel.gameObject.AddComponent<NGUIPanelManager>().mPointControlls =
			buttons.Select(b => Add<OnPressCaller>(panel.transform, b)).ToArray();
		return panel;
	}

	internal static T YesNo<T>(Transform parent) where T : YesNoDialogPanel
	{
		var panel = Panel<T>(parent, "YesNoDialogPanel", "Yes", "No");
		// The labels sit one level under their parents, so Text reads them as "Yes/Label" and the
		// like.
		foreach (string n in new[] { "Message", "Yes", "No" }) Add<UILabel>(panel.transform, n + "/Label");
		return panel;
	}

	internal static DialogPanel Dialog(Transform parent, string name)
	{
		var panel = Panel<DialogPanel>(parent, name, "Close");
		Add<UILabel>(panel.transform, "MessageLabel");
		return panel;
	}

	// The editor's InitCacheField on every screen under the root, then the scene's load
	internal static void Load(GameObject root)
	{
		// Passing true also reaches components on inactive objects, so every cache is filled
		// before SetActive first wakes the tree.
		foreach (var c in root.GetComponentsInChildren<TransCacheBehaviour>(true)) c.InitCacheField();
		root.SetActive(true);
		Frames(1);
	}

	internal static GameObject Find(Component panel, string path)
	{
		// Transform.Find returns null for an unknown path, so a wrong path throws here rather than
		// returning null.
		return panel.transform.Find(path).gameObject;
	}

	static string Text(Component panel, string path)
	{
		return panel.transform.Find(path).GetComponent<UILabel>().text;
	}

	[Fact]
	public void DialogsShowTheirTextAndEndOnTheirButtonOrShortcutButIgnoreDisabledButtons()
	{
		var root = Root("UI");
		var yesNo = YesNo<YesNoDialogPanel>(root.transform);
		var dialog = Dialog(root.transform, "DialogPanel");
		Find(yesNo, "Yes").GetComponent<OnPressCaller>().mShortCutKey = KeyCode.A;
		Load(root);

		// Pressing Yes before StartDialog leaves IsYes false, so a press only counts while the
		// dialog runs.
		Press(Find(yesNo, "Yes"));
		Assert.False(yesNo.IsYes());
		yesNo.StartDialog("Q");
		Assert.Equal(new[] { "Q", "はい", "いいえ" }, new[] { "Message", "Yes", "No" }.Select(n => Text(yesNo, n + "/Label")));
		Assert.True(yesNo.IsYield() && yesNo.nguiPanelManager.IsVisible());
		// While controls are disabled, pressing No does not end the dialog.
		yesNo.nguiPanelManager.SetControllEnable(false);
		Press(Find(yesNo, "No"));
		Assert.True(yesNo.IsYield());
		yesNo.nguiPanelManager.SetControllEnable(true);
		// The shortcut key is down for one frame and then up for one, and that ends the dialog as
		// a Yes.
		HostHook.SetKey(KeyCode.A, true);
		Frames(1);
		HostHook.SetKey(KeyCode.A, false);
		Frames(1);
		Assert.False(yesNo.IsYield());
		Assert.True(yesNo.IsYes());

		dialog.StartDialog("Hello");
		Assert.Equal("Hello", Text(dialog, "MessageLabel"));
		Assert.True(dialog.IsYield() && dialog.nguiPanelManager.IsVisible());
		Press(Find(dialog, "Close"));
		// The dialog is hidden and no longer yielding two frames after Close.
		Frames(2);
		Assert.False(dialog.IsYield() || dialog.nguiPanelManager.IsVisible());
		Assert.Empty(Errors());
		// An empty message is logged as an error line.
		dialog.StartDialog("");
		Assert.Contains("Error: msg is NullOrEmpty.", HostHook.LogLines);
	}

	[Fact]
	public void AComponentEasesInFromItsHiddenPlaceAndAlphaAndBackOut()
	{
		var root = Root("UI");
		var c = Add<NGUIComponent>(root.transform, "Part");
		var label = Add<UILabel>(root.transform, "Part");
		var later = Add<NGUIComponent>(root.transform, "Later");
		c.transform.localPosition = new Vector3(10f, 0f, 0f);
		c.mRelativeHiddenPosition = new Vector3(0f, -100f, 0f);
		c.mHiddenAlpha = 0f;
		later.mFirstVisible = false;
		root.SetActive(true);
		// On activation the part jumps to its place plus mRelativeHiddenPosition: (10,0,0) +
		// (0,-100,0) = (10,-100,0), with alpha at mHiddenAlpha.
		Assert.Equal(new Vector3(10f, -100f, 0f), c.transform.localPosition);
		Assert.Equal(0f, label.alpha);

		Frames(1);
		Assert.True(c.IsVisible() && c.IsEasing());
		// The ease-in finishes within ten frames, back at (10,0,0) with alpha 1, while Later stays
		// hidden because mFirstVisible is false.
		Frames(10);
		Assert.False(c.IsEasing());
		Assert.Equal(new Vector3(10f, 0f, 0f), c.transform.localPosition);
		Assert.Equal(1f, label.alpha);
		Assert.False(later.IsVisible());

		c.SetVisible(false);
		Frames(10);
		Assert.False(c.IsVisible());
		Assert.Equal(new Vector3(10f, -100f, 0f), c.transform.localPosition);
		Assert.Equal(0f, label.alpha);
	}

	[Fact]
	public void AToggleLabelStepsWithTheAxisToItsEndsOrLoops()
	{
		var root = Root("UI");
		var toggle = Add<NGUIToggleLabel>(root.transform, "Toggle");
		foreach (string n in new[] { "LeftArrow", "RightArrow" }) Add<NGUIComponent>(toggle.transform, n);
		foreach (string n in new[] { "Label", "FadeoutLabel" }) Add<UILabel>(toggle.transform, n);
		toggle.mLabels = new[] { "a", "b" };
		toggle.mFirstIndex = 1;
		root.SetActive(true);
		Frames(1);
		Assert.Equal("b", Text(toggle, "Label"));

		HostHook.SetAxis("Horizontal", 1f);
		// At the last index, with looping still off, a right step stays at 1.
		toggle.OnControll();
		Assert.Equal(1, toggle.GetToggleIndex());
		toggle.mIsLoop = true;
		HostHook.SetAxis("Horizontal", 0f);
		toggle.OnControll();
		HostHook.SetAxis("Horizontal", 1f);
		toggle.OnControll();
		// With mIsLoop set, the right step wraps from 1 to 0, and FadeoutLabel keeps the previous
		// text "b".
		Assert.Equal(0, toggle.GetToggleIndex());
		Assert.Equal(1, toggle.GetLastToggleIndex());
		Assert.Equal("a", Text(toggle, "Label"));
		Assert.Equal("b", Text(toggle, "FadeoutLabel"));
	}

	[Fact]
	public void AScrollBarMapsItsRangeAndMovesWhileHorizontalIsHeld()
	{
		var root = Root("UI");
		var bar = Add<NGUIScrollBar>(root.transform, "Bar");
		var ui = bar.gameObject.AddComponent<UIScrollBar>();
		Add<UILabel>(bar.transform, "Label");
		bar.mMinValue = 10f;
		bar.mMaxValue = 20f;
		root.SetActive(true);
		bar.InitValue(15f);
		// barSize maps the value into the range: (15-10)/(20-10) = 0.5.
		Assert.Equal(0.5f, ui.barSize);
		Assert.Equal("15", Text(bar, "Label"));

		HostHook.SetButton("Horizontal", true);
		HostHook.SetAxis("Horizontal", 1f);
		Frames(1);
		bar.OnControll();
		bar.OnControll();
		// Two calls with the axis held raise the value by 0.15 in total, so barSize is
		// (15.15-10)/10 = 0.515.
		Assert.Equal(0.515f, ui.barSize, 3);
		Assert.Equal(15.15f, bar.mValue, 3);
	}

	[Fact]
	public void ANguiDialogEndsOnDecideOnlyAfterItsWaitCount()
	{
		var root = Root("UI");
		var dialog = Add<NGUIDialog>(root.transform, "Dialog");
		dialog.mDialogWaitCount = 3;
		root.SetActive(true);
		bool done = false;
		IEnumerator Run()
		{
			// done is set only after the inner StartDialog coroutine completes.
			yield return dialog.StartCoroutine(dialog.StartDialog());
			done = true;
		}
		dialog.StartCoroutine(Run());
		HostHook.SetButton("Decide", true);
		Frames(2);
		HostHook.SetButton("Decide", false);
		Frames(4);
		// Holding Decide for two frames is not enough when mDialogWaitCount is 3.
		Assert.False(done);
		HostHook.SetButton("Decide", true);
		Frames(3);
		Assert.True(done);
	}
}
