/*
 * Builds stage scenes by hand (StageManager, the stage camera, the player, the UI panels the field
 * code looks up, and 10-unit cubes on a tile grid) and drives them with mouse and touch input from
 * HostHook. Tap turns a tile into a screen point through the stage camera's 60-degree vertical
 * view, and CornerTouch turns a shutter corner button into one through the 2D camera, which shows
 * 2 units in 720 pixels. Tests cover walking and routing over planes, boxes and hills, pushing a
 * box by dragging a corner, camera pitch, look, zoom and pan, and the next scene and skin of a
 * level. Stage, Cube, Thing, NewBall, Ground, At, Tap and CornerTouch are internal helpers other
 * test classes reuse.
 */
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
		// The stage camera looks 60 degrees down, and the MainCamera component goes on the same
		// object.
		Add<Camera>(root, "MainCamera").transform.rotation = Quaternion.Euler(60f, 0f, 0f);
		Add<MainCamera>(root, "MainCamera");
		var pl = Add<PlayerController>(root, "Player");
		pl.gameObject.AddComponent<Ball>();
		pl.gameObject.AddComponent<Rigidbody>();
		pl.gameObject.AddComponent<Collider>();
		pl.tag = "Chara";
		pl.mPushEffect = Fx();
		// Tiles are 10 units, and the player stands 10 above a tile's centre, so tile (0, 0, 1)
		// puts the player at (0, 10, 10).
		pl.transform.position = at * 10f + Vector3.up * 10f;
		Add<Animator>(pl.transform, "HumanModel").gameObject.AddComponent<AudioSource>();
		var ui = Add<Transform>(root, "UI");
		// A scale of 1/360 makes 720 UI pixels span 2 world units, matching the 2D camera's
		// orthographic size of 1 below; Corner relies on this.
		ui.localScale = Vector3.one / 360f;
		var game = Panel<GameUIPanel>(ui, "GameUIPanel");
		foreach (string n in new[] { "GoalBarLB", "GoalBarLF", "GoalBarRB", "GoalBarRF" }) Add<UISprite>(game.transform, n);
		Add<UITexture>(game.transform, "PointPos");
		Add<UILabel>(game.transform, "LevelNameLabel");
		foreach (string n in new[] { "PitchUp", "PitchDown", "MenuButton", "FocusButton", "LookButton", "RetryButton", "HintButton", "NextButton", "CameraButton" })
			Button(game, n).mIsUseHold = n.StartsWith("Pitch");
		Add<MeshRenderer>(ui, "TowerIn");
		Add<UISprite>(ui, "BlackOut/Black").transform.parent.gameObject.SetActive(false);
		var cam2d = Add<Camera>(ui, "2DCamera");
		cam2d.orthographic = true;
		cam2d.orthographicSize = 1f;
		Add<Light>(ui, "DownLight");
		Add<Light>(ui, "UpLight").gameObject.SetActive(false);
		foreach (string n in new[] { "FlameFire", "LightUp" }) Add<Transform>(ui, n).gameObject.SetActive(false);
		foreach (string n in new[] { "GrayPanel/GrayBack", "YesNoDialogPanel", "PausePanel" }) Add<Transform>(ui, n);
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
			// The first letter picks the x side (R at +400, L at -400) and the second the y side
			// (T at +200, B at -200), so RB sits at (400, -200), which is (1.11, -0.56) world
			// units after the UI's scale.
			corner.localPosition = new Vector3(c[0] == 'R' ? 400f : -400f, c[1] == 'T' ? 200f : -200f, 0f);
			corner.localScale = Vector3.one * 100f;
			corner.gameObject.AddComponent<BoxCollider2D>();
			corner.gameObject.layer = Global.LAYER_UI;
			foreach (string n in new[] { "Back", "Hand", "ArrowI", "ArrowO" }) Add<UISprite>(corner, n);
			Add<UITexture>(corner, "Icon");
			Add<UISprite>(Button(shutter, "CornerButton/" + c + "A").transform, "Back");
			// Every corner button and its A variant start hidden through mFirstVisible false; the
			// drag test expects RB to be visible after setup.
			foreach (string n in new[] { c, c + "A" }) Add<OnPressCaller>(shutter.transform, "CornerButton/" + n).mFirstVisible = false;
		}
		Add<UITexture>(Button(shutter, "ModeButton").transform, "Icon");
		game.mpShutterUI = shutter;
		var tutorial = Panel<TutorialPanel>(ui, "TutorialPanel");
		Add<UISprite>(tutorial.transform, "Sprite0");
		Add<UILabel>(tutorial.transform, "Label");
		Add<UILabel>(tutorial.transform, "Header");
		Add<NGUIComponent>(tutorial.transform, "CheckMark");
		// The three panels get their caches filled once their child objects exist and before the
		// root is activated.
		foreach (TransCacheBehaviour b in new TransCacheBehaviour[] { game, shutter, tutorial }) b.InitCacheField();
		return root.gameObject;
	}

	// An effect's template, as a prefab holds it
	internal static GameObject Fx()
	{
		var go = new GameObject("Fx");
		// The template stays inactive, so only the copies made from it play.
		go.SetActive(false);
		go.AddComponent<ParticleSystem>();
		return go;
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
		// The name carries the tile coordinates that At looks up, so tile (1, 0, 1) is
		// "Cube1_0_1".
		var go = new GameObject("Cube" + x + "_" + y + "_" + z);
		go.transform.SetParent(root.transform, false);
		go.transform.position = new Vector3(x, y, z) * 10f;
		go.transform.localScale = Vector3.one * 10f;
		go.layer = Global.LAYER_PLANE;
		go.AddComponent<Collider>();
		Add<MeshRenderer>(go.transform, "Top");
		// Reusing an existing component means Cube<Plane> holds a single Plane, and a cube of any
		// other T also gets a Plane when it has none.
		var t = go.GetComponent<T>() ?? go.AddComponent<T>();
		var p = go.GetComponent<Plane>() ?? go.AddComponent<Plane>();
		p.InitCacheField();
		return t;
	}

	// A gimmick (not a plane) at tile (x, y, z)
	internal static T Thing<T>(GameObject root, float x, float y, float z) where T : Component
	{
		var t = Add<T>(root.transform, typeof(T).Name + x + "_" + y + "_" + z);
		t.transform.position = new Vector3(x, y, z) * 10f;
		return t;
	}

	// A rolling ball of 10 units at `pos`
	internal static Ball NewBall(Transform parent, Vector3 pos)
	{
		var b = Add<Ball>(parent, "Ball");
		b.gameObject.AddComponent<Collider>();
		b.gameObject.AddComponent<Rigidbody>();
		b.gameObject.AddComponent<TrailRenderer>();
		b.tag = "Chara";
		b.transform.position = pos;
		b.transform.localScale = Vector3.one * 10f;
		return b;
	}

	// Ground planes at y = 0 over x in [x0, x1], z in [z0, z1]
	internal static void Ground(GameObject root, int x0, int x1, int z0, int z1)
	{
		// Both ranges are inclusive, so Ground(root, 0, 2, 0, 2) makes 3 x 3 = 9 planes.
		for (int x = x0; x <= x1; x++)
			for (int z = z0; z <= z1; z++)
				Cube<Plane>(root, x, 0, z);
	}

	// The screen point where the stage camera sees the top of tile (x, 0, z)
	static Vector3 ScreenOf(float x, float z)
	{
		Transform cam = MainCamera.gi().transform;
		// d runs from the camera to the top of tile (x, 0, z), which is 5 above its centre because
		// the cube is 10 units.
		Vector3 d = new Vector3(x * 10f, 5f, z * 10f) - cam.position;
		float f = Vector3.Dot(d, cam.forward), h = (float)System.Math.Tan(System.Math.PI / 6);
		// f is depth along the view, and h = tan 30 degrees is the half-height of the view at
		// depth 1; dividing the right and up parts by f and by h (times the aspect for x) gives -1
		// to 1, which is mapped to 0 to the screen width and height, so a point straight ahead
		// lands at the screen centre.
		return new Vector3((Vector3.Dot(d, cam.right) / f / (h * Screen.width / Screen.height) + 1f) * Screen.width / 2f, (Vector3.Dot(d, cam.up) / f / h + 1f) * Screen.height / 2f, 0f);
	}

	static void Touch(Vector3 screen, bool held)
	{
		HostHook.SetMouse(screen, held);
		Frames(1);
	}

	// The screen point of a corner button of the shutter UI, dragged outward by `drag` (the 2D camera shows 2 units in 720 px)
	static Vector3 Corner(string c, float drag = 0f)
	{
		Transform t = GameObject.Find(c).transform;
		// w pushes the button outward from its parent by the drag fraction, and the result maps to
		// a 1280 x 720 screen at 360 pixels per unit; RB at (1.11, -0.56) gives (1040, 160), and
		// with drag 0.2 (1.33, -0.67) gives (1120, 120).
		Vector3 g = t.parent.position, w = g + (t.position - g) * (1f + drag);
		return new Vector3(w.x * 360f + 640f, w.y * 360f + 360f, 0f);
	}

	// A touch on a corner button (pressed as NGUI would), dragged outward by `drag`, then let go
	internal static void CornerTouch(string c, float drag)
	{
		var b = GameObject.Find(c);
		// The mouse goes down on the button and OnPress(true) is sent as NGUI would, then a frame
		// later the mouse moves out while held, and OnPress(false) is sent before the release at
		// the dragged point.
		HostHook.SetMouse(Corner(c), true);
		b.SendMessage("OnPress", true);
		Frames(1);
		Touch(Corner(c, drag), true);
		b.SendMessage("OnPress", false);
		Touch(Corner(c, drag), false);
	}

	internal static void Tap(float x, float z)
	{
		// The touch is held for three frames in all, then released at the same point.
		Touch(ScreenOf(x, z), true);
		Frames(2);
		Touch(ScreenOf(x, z), false);
	}

	// Ground of 3 x 3 tiles with a box in the middle, the player on (0, 0, 1)
	static void BoxField(string scene = "ballblock_easy")
	{
		var root = Stage(scene, new Vector3(0, 0, 1));
		Ground(root, 0, 2, 0, 2);
		Cube<Box>(root, 1, 1, 1);
		root.SetActive(true);
		Frames(2);
	}

	internal static Plane At(float x, float y, float z)
	{
		// GameObject.Find returns only active objects, so this finds cubes only once their root is
		// active.
		return GameObject.Find("Cube" + x + "_" + y + "_" + z).GetComponent<Plane>();
	}

	[Fact]
	public void ATouchOnAPlaneWalksThePlayerThereAroundABox()
	{
		BoxField();
		// The player starts on (0, 0, 1), and the box on (1, 0, 1) sits between it and (2, 0, 1),
		// so the walk has to go around it.
		Tap(2, 1);
		Assert.True(PlayerController.gi().IsPlayerState(PlayerController.ePlayerState.Walking));
		Frames(60);
		Assert.True(PlayerController.gi().IsStateIdle());
		Assert.Equal(new Vector3(20f, 10f, 10f), PlayerController.gi().transform.position);
		Assert.Equal("B-8", GameObject.Find("LevelNameLabel").GetComponent<UILabel>().text);
		Assert.Empty(Errors());
	}

	[Fact]
	public void ATouchThatAButtonUsedStartsNoWalk()
	{
		BoxField();
		var focus = GameObject.Find("FocusButton");
		// The touch begins while FocusButton is pressed, so its release starts no walk and the
		// player stays at (0, 10, 10).
		HostHook.SetMouse(ScreenOf(2, 1), true);
		focus.SendMessage("OnPress", true);
		Frames(3);
		focus.SendMessage("OnPress", false);
		Touch(ScreenOf(2, 1), false);
		Frames(30);
		Assert.True(PlayerController.gi().IsStateIdle());
		Assert.Equal(new Vector3(0f, 10f, 10f), PlayerController.gi().transform.position);
	}

	[Fact]
	public void RoutesGoAroundABoxAndOverAHillButNotAcrossAGap()
	{
		var root = Stage("ballblock_easy", new Vector3(0, 0, 1));
		Ground(root, 0, 2, 0, 2);
		Cube<Box>(root, 1, 1, 1);
		// The hill turned 180 degrees links the ground at (2, 0, 0) to the raised plane at (4, 1,
		// 0).
		Cube<Hill>(root, 3, 1, 0).transform.rotation = Quaternion.Euler(0f, 180f, 0f);
		Cube<Plane>(root, 4, 1, 0);
		Cube<Plane>(root, 4, 0, 2);
		root.SetActive(true);
		Frames(1);
		List<Plane> route;
		Assert.True(FieldManager.gi().IsCanWalkTo(At(0, 0, 1), At(2, 0, 1), out route));
		// Five planes go around the box through row 0 or row 2, for example (0,0,1), (0,0,0),
		// (1,0,0), (2,0,0), (2,0,1), never through the plane under the box.
		Assert.Equal(5, route.Count);
		Assert.DoesNotContain(At(1, 0, 1), route);
		Assert.True(FieldManager.gi().IsCanWalkTo(At(2, 0, 0), At(4, 1, 0), out route));
		Assert.Equal(new[] { At(2, 0, 0), At(3, 1, 0), At(4, 1, 0) }, route);
		// Tile (3, 0, 2) has no cube, so the gap cuts (4, 0, 2) off; the box's own top at (1, 1,
		// 1) is not reachable from the plane under it either.
		Assert.False(FieldManager.gi().IsCanWalkTo(At(2, 0, 2), At(4, 0, 2), out route));
		Assert.False(FieldManager.gi().IsCanWalkTo(At(1, 0, 1), At(1, 1, 1), out route));
		Tap(3, 0);
		Frames(60);
		// On the hill the player stands at y 15, 5 above the hill cube's centre, while on the
		// raised plane it stands at 20, the usual 10 above.
		Assert.Equal(new Vector3(30f, 15f, 0f), PlayerController.gi().transform.position);
		Tap(4, 0);
		Frames(30);
		Assert.Equal(new Vector3(40f, 20f, 0f), PlayerController.gi().transform.position);
		Assert.Empty(Errors());
	}

	[Fact]
	public void DraggingACornerButtonOutPushesTheBoxAndThePlayerOneTile()
	{
		var root = Stage("ballblock_easy", new Vector3(0, 0, 1));
		// A single row of ground at z = 1 from x 0 to 3 leaves no way around the box.
		Ground(root, 0, 3, 1, 1);
		var box = Cube<Box>(root, 1, 1, 1);
		root.SetActive(true);
		Frames(2);
		var player = PlayerController.gi();
		Assert.True(GameObject.Find("RB").GetComponent<OnPressCaller>().IsVisible());
		// Dragging RB outward by 20% grabs the box, and 40 frames later player and box have each
		// moved one tile along +x and the box's landing moved from (1, 0, 1) to (2, 0, 1); on the
		// single row, the box then blocks the walk from (1, 0, 1) to (3, 0, 1).
		CornerTouch("RB", 0.2f);
		Assert.Same(box, player.GetGrabGimmick());
		Frames(40);
		Assert.Null(player.GetGrabGimmick());
		Assert.Equal(new Vector3(10f, 10f, 10f), player.transform.position);
		Assert.Equal(new Vector3(20f, 10f, 10f), box.transform.position);
		Assert.Same(box, At(2, 0, 1).GetLandedGimmick());
		Assert.Null(At(1, 0, 1).GetLandedGimmick());
		List<Plane> route;
		Assert.False(FieldManager.gi().IsCanWalkTo(At(1, 0, 1), At(3, 0, 1), out route));
		Assert.Empty(Errors());
	}

	static float Pitch()
	{
		return MainCamera.gi().transform.rotation.eulerAngles.x;
	}

	static void Hold(string button, int frames)
	{
		var b = GameObject.Find(button);
		b.SendMessage("OnPress", true);
		Frames(frames);
		b.SendMessage("OnPress", false);
		Frames(40);
	}

	static float ToPlayer()
	{
		return (MainCamera.gi().transform.position - PlayerController.gi().transform.position).magnitude;
	}

	[Fact]
	public void CameraButtonsAndTwoFingersMoveTheStageCamera()
	{
		BoxField();
		var cam = MainCamera.gi().transform;
		Assert.Equal(120f, ToPlayer(), 1);
		// The pitch starts at 60 degrees; holding PitchUp for 15 frames reads 80, then holding
		// PitchDown for 5 frames reads 70, each after 40 frames to settle.
		Hold("PitchUp", 15);
		Assert.Equal(80f, Pitch(), 1);
		Hold("PitchDown", 5);
		Assert.Equal(70f, Pitch(), 1);
		Press(GameObject.Find("LookButton"));
		Frames(40);
		Assert.Equal(MainCamera.eFocusMode.eOverLook, MainCamera.gi().GetFocusMode());
		Vector3 centre = FieldManager.gi().GetOverlookTargetPos();
		// A dot product above 0.9999 means the camera looks at the overlook centre to within about
		// 0.8 degrees.
		Assert.True(Vector3.Dot((centre - cam.position).normalized, cam.forward) > 0.9999f);
		Press(GameObject.Find("FocusButton"));
		Frames(40);
		Assert.Equal(120f, ToPlayer(), 1);
		// CameraButton switches between focus and overlook with each press.
		Press(GameObject.Find("CameraButton"));
		Assert.Equal(MainCamera.eFocusMode.eOverLook, MainCamera.gi().GetFocusMode());
		Press(GameObject.Find("CameraButton"));
		Assert.Equal(MainCamera.eFocusMode.eFocus, MainCamera.gi().GetFocusMode());
		HostHook.SetTouches(new Vector2(600, 360), new Vector2(680, 360));
		Frames(1);
		// Two touches 80 pixels apart spread to 160 pixels; once the camera settles its distance
		// to the player has gone from 120 to 60.
		HostHook.SetTouches(new Vector2(560, 360), new Vector2(720, 360));
		Frames(1);
		HostHook.SetTouches();
		Frames(40);
		Assert.Equal(60f, ToPlayer(), 1);
		Vector3 before = cam.position;
		HostHook.SetTouches(new Vector2(600, 360), new Vector2(680, 360));
		Frames(1);
		// Moving both touches up by 72 pixels moves the camera 6 units down along its up axis and
		// none sideways.
		HostHook.SetTouches(new Vector2(600, 432), new Vector2(680, 432));
		Frames(1);
		HostHook.SetTouches();
		Frames(40);
		Assert.Equal(-6f, Vector3.Dot(cam.position - before, cam.up), 1);
		Assert.Equal(0f, Vector3.Dot(cam.position - before, cam.right), 1);
	}

	[Fact]
	public void TheNextLevelAndTheSkinFollowTheStageList()
	{
		BoxField("EndingLevel");
		// UpLight was built inactive and GameObject.Find skips inactive objects, so finding it
		// shows the third skin turned it on.
		Assert.Equal(eStageSkin.eThird, StageManager.gi().GetStageSkin());
		Assert.NotNull(GameObject.Find("UpLight"));
		StageManager.gi().LoadNextLevel();
		Frames(100);
		Assert.Equal("Layer4Lobby", SceneManager.GetActiveScene().name);
		BoxField("juggling_difficult");
		Assert.Equal(eStageSkin.eForth, StageManager.gi().GetStageSkin());
		// Under the fourth skin neither TowerIn nor UpLight can be found, and the next level after
		// it is the after-ending scene.
		Assert.Null(GameObject.Find("TowerIn"));
		Assert.Null(GameObject.Find("UpLight"));
		StageManager.gi().LoadNextLevel();
		Frames(100);
		Assert.Equal("EndingAft", SceneManager.GetActiveScene().name);
		Assert.Empty(Errors());
	}
}
