using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class FieldTests : GameTest
{
	// A stage scene: StageManager, the camera, the player standing on tile `at`, the UI the field's code looks up
	internal static GameObject Stage(string scene, Vector3 at)
	{
		SceneManager.LoadScene(scene);
		Frames(1);
		var root = Root(scene).transform;
		Add<StageManager>(root, "StageManager");
		Add<Camera>(root, "MainCamera").transform.rotation = Quaternion.Euler(60f, 0f, 0f);
		Add<MainCamera>(root, "MainCamera");
		var pl = Add<PlayerController>(root, "Player");
		pl.gameObject.AddComponent<Ball>();
		pl.gameObject.AddComponent<Rigidbody>();
		pl.gameObject.AddComponent<Collider>();
		pl.tag = "Chara";
		pl.transform.position = at * 10f + Vector3.up * 10f;
		Add<Animator>(pl.transform, "HumanModel").gameObject.AddComponent<AudioSource>();
		var ui = Add<Transform>(root, "UI");
		var game = Panel<GameUIPanel>(ui, "GameUIPanel");
		foreach (string n in new[] { "GoalBarLB", "GoalBarLF", "GoalBarRB", "GoalBarRF" }) Add<UISprite>(game.transform, n);
		Add<UITexture>(game.transform, "PointPos");
		Add<UILabel>(game.transform, "LevelNameLabel");
		foreach (string n in new[] { "PitchUp", "PitchDown", "MenuButton", "FocusButton", "LookButton", "RetryButton", "HintButton", "NextButton", "CameraButton" })
			Button(game, n).mIsUseHold = n.StartsWith("Pitch");
		Add<MeshRenderer>(ui, "TowerIn");
		Add<UISprite>(ui, "BlackOut/Black");
		Add<Camera>(ui, "2DCamera").orthographic = true;
		foreach (string n in new[] { "DownLight", "UpLight" }) Add<Light>(ui, n);
		foreach (string n in new[] { "FlameFire", "LightUp", "GrayPanel/GrayBack", "YesNoDialogPanel", "PausePanel" }) Add<Transform>(ui, n);
		var kanban = Panel<KanbanDialogPanel>(ui, "KanbanDialogPanel");
		Add<UILabel>(kanban.transform, "Message/Label");
		Button(kanban, "Close");
		var papyrus = Panel<PapyrusDialogPanel>(ui, "PapyrusDialogPanel");
		for (int i = 0; i < 4; i++) Add<UITexture>(papyrus.transform, "Textures/" + i);
		Add<UILabel>(papyrus.transform, "TextureCaption/Label");
		Button(papyrus, "Close");
		var shutter = Panel<ShutterUIPanel>(ui, "ShutterUIPanel");
		foreach (string c in new[] { "RT", "LT", "LB", "RB" })
		{
			var corner = Button(shutter, "CornerButton/" + c).transform;
			corner.gameObject.AddComponent<BoxCollider2D>();
			corner.gameObject.layer = Global.LAYER_UI;
			foreach (string n in new[] { "Back", "Hand", "ArrowI", "ArrowO" }) Add<UISprite>(corner, n);
			Add<UITexture>(corner, "Icon");
			Add<UISprite>(Button(shutter, "CornerButton/" + c + "A").transform, "Back");
		}
		Add<UITexture>(Button(shutter, "ModeButton").transform, "Icon");
		game.mpShutterUI = shutter;
		var tutorial = Panel<TutorialPanel>(ui, "TutorialPanel");
		Add<UISprite>(tutorial.transform, "Sprite0");
		Add<UILabel>(tutorial.transform, "Label");
		Add<UILabel>(tutorial.transform, "Header");
		Add<NGUIComponent>(tutorial.transform, "CheckMark");
		foreach (TransCacheBehaviour b in new TransCacheBehaviour[] { game, shutter, tutorial }) b.InitCacheField();
		return root.gameObject;
	}

	static T Panel<T>(Transform ui, string name) where T : MenuPanel
	{
		var p = Add<T>(ui, name);
		p.gameObject.AddComponent<NGUIPanelManager>();
		return p;
	}

	static OnPressCaller Button(MenuPanel panel, string path)
	{
		var b = Add<OnPressCaller>(panel.transform, path);
		b.mpReceiver = panel;
		return b;
	}

	// A 10-unit cube of the field at tile (x, y, z), holding a T
	internal static T Cube<T>(GameObject root, float x, float y, float z) where T : Component
	{
		var go = new GameObject("Cube" + x + "_" + y + "_" + z);
		go.transform.SetParent(root.transform, false);
		go.transform.position = new Vector3(x, y, z) * 10f;
		go.transform.localScale = Vector3.one * 10f;
		go.layer = Global.LAYER_PLANE;
		go.AddComponent<Collider>();
		Add<MeshRenderer>(go.transform, "Top");
		var t = go.GetComponent<T>() ?? go.AddComponent<T>();
		var p = go.GetComponent<Plane>() ?? go.AddComponent<Plane>();
		p.InitCacheField();
		return t;
	}

	// Ground planes at y = 0 over x in [x0, x1], z in [z0, z1]
	internal static void Ground(GameObject root, int x0, int x1, int z0, int z1)
	{
		for (int x = x0; x <= x1; x++)
			for (int z = z0; z <= z1; z++)
				Cube<Plane>(root, x, 0, z);
	}

	// The screen point where the stage camera sees the top of tile (x, 0, z)
	static Vector3 ScreenOf(float x, float z)
	{
		Transform cam = MainCamera.gi().transform;
		Vector3 l = Quaternion.Inverse(cam.rotation) * (new Vector3(x * 10f, 5f, z * 10f) - cam.position);
		float h = Mathf.Tan(30f * Mathf.Deg2Rad);
		return new Vector3((l.x / l.z / (h * Screen.width / Screen.height) + 1f) * Screen.width / 2f, (l.y / l.z / h + 1f) * Screen.height / 2f, 0f);
	}

	static void Touch(Vector3 screen, bool held)
	{
		HostHook.SetMouse(screen, held);
		Frames(1);
	}

	[Fact]
	public void ATouchOnAPlaneWalksThePlayerThereAroundABox()
	{
		var root = Stage("ballblock_easy", new Vector3(0, 0, 1));
		Ground(root, 0, 2, 0, 2);
		Cube<Box>(root, 1, 1, 1);
		root.SetActive(true);
		Frames(2);
		Touch(ScreenOf(2, 1), true);
		Frames(2);
		Touch(ScreenOf(2, 1), false);
		Assert.True(PlayerController.gi().IsPlayerState(PlayerController.ePlayerState.Walking));
		Frames(60);
		Assert.True(PlayerController.gi().IsStateIdle());
		Assert.Equal(new Vector3(20f, 10f, 10f), PlayerController.gi().transform.position);
		Assert.Empty(Errors());
	}
}
