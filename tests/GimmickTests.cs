/*
 * Builds small stages in code for each field gimmick, runs frames, and checks positions, landing
 * planes, the goal bar, save data and scene changes. Stage lays ground on the tile under the
 * position it hands to FieldTests.Stage. Thing attaches what a gimmick uses at runtime: an
 * Animator at the model path, an AudioSource, and then either the goal's LightUp particles or, for
 * any gimmick but a land switch, a trigger box. Shots collects the balls the player doesn't carry,
 * and Land runs frames until a ball comes down.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class GimmickTests : GameTest
{
	static GameObject Stage(float x, float z)
	{
		var root = FieldTests.Stage("ballblock_easy", new Vector3(x, 0, z));
		// The float position is cast to int tile indices, so Stage(3, 0) lays ground on tile (3,
		// 0, 0) alone.
		FieldTests.Ground(root, (int)x, (int)x, (int)z, (int)z);
		return root;
	}

	static T Thing<T>(GameObject root, float x, float y, float z, string model = "model") where T : Gimmick
	{
		var t = FieldTests.Thing<T>(root, x, y, z);
		Add<Animator>(t.transform, model);
		t.gameObject.AddComponent<AudioSource>();
		if (t is Goal) Add<ParticleSystem>(t.transform, "LightUp");
		else if (!(t is LandSwitch)) Trigger(t, t is Catapult ? 5f : 10f);
		// Called after the Animator, AudioSource, particles and collider are attached, so the
		// cached fields are read from the finished object.
		t.InitCacheField();
		return t;
	}

	// The gimmick's trigger box: its tile; a catapult's only the tile's lower half, so that a falling ball enters it on reaching the catapult's middle, where Shoot looks for it
	static void Trigger(Component t, float height)
	{
		var box = t.gameObject.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(10f, height, 10f);
		// Worked: height 10 gives center 0, a box from -5 to 5 around the tile's middle; a
		// catapult's 5 gives center -2.5, a box from -5 to 0.
		box.center = new Vector3(0f, height / 2f - 5f, 0f);
	}

	static Ball[] Shots()
	{
		// The player also carries a Ball, so filtering on PlayerController leaves only the balls
		// placed by tests or shot by gimmicks.
		return Object.FindObjectsOfType<Ball>().Where(b => !b.GetComponent<PlayerController>()).ToArray();
	}

	static int GoalBar()
	{
		// The goal's power is read as the height of the GoalBarLB sprite: 8 while unpowered, and
		// 310 to 315 once powered in the first test.
		return GameObject.Find("GoalBarLB").GetComponent<UISprite>().height;
	}

	// Frames until the ball, free, lands
	static void Land(Ball ball)
	{
		// Both loops share i, so the whole wait is capped at about 300 frames; the do-while steps
		// at least one frame even when the ball already reports grounded.
		int i = 0;
		while (ball.IsPassiveMove() && i++ < 150) Frames(1);
		do Frames(1); while (!ball.IsGrounded() && i++ < 300);
	}

	[Fact]
	public void ABallOnASwitchMakesAGateShootBallsThatACurveTurnsIntoTheBackOfAGateWhichPowersTheGoalThatClearsTheStage()
	{
		// Trace: the ball dropped at (30, 40, 0) lands on the switch at tile (3, 1, 0), and the
		// switch drives the gate at (0, 1, 2). That gate shoots along +x down the z = 20 row. The
		// curve at (3, 1, 2) turns those shots to +z into the gate at (3, 1, 4), which powers the
		// goal at (1, 1, 0).
		var root = Stage(0, 0);
		FieldTests.Ground(root, 0, 3, 0, 4);
		var goal = Thing<Goal>(root, 1, 1, 0);
		goal.mGoalPowerEffect = goal.mGoalInEffectOrigin = FieldTests.Fx();
		goal.mpSharedCubeMat = goal.mpSharedCubeBottomMat = goal.mpSharedCurveMat = new Material();
		var shooter = Thing<StartGate>(root, 0, 1, 2);
		// Euler (0, 90, 0) turns the gate's forward from +z to +x.
		shooter.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
		shooter.mShootObjectOrigin = FieldTests.NewBall(Root("Prefabs").transform, Vector3.zero).gameObject;
		Thing<LandSwitch>(root, 3, 1, 0).mEventReceiver = shooter;
		Thing<Curve>(root, 3, 1, 2);
		Thing<StartGate>(root, 3, 1, 4).mGatePowerEffect = FieldTests.Fx();
		FieldTests.NewBall(root.transform, new Vector3(30f, 40f, 0f));
		root.SetActive(true);
		Frames(50);
		// A shot at x 30 with z past 25 has passed the curve's middle and is heading along +z.
		Assert.Contains(Shots(), b => b.transform.position.x == 30f && b.transform.position.z > 25f);
		Assert.Equal(8, GoalBar());
		Frames(5);
		Assert.InRange(GoalBar(), 310, 315);
		// Tile (1, 1, 0) is the goal; the expected player position (10, 10, 0) is that tile times
		// the 10-unit grid.
		FieldTests.Tap(1, 0);
		Frames(20);
		Assert.Equal(new Vector3(10f, 10f, 0f), PlayerController.gi().transform.position);
		Assert.True(PlayerController.gi().IsStateIdle());
		Frames(40);
		Assert.True(PlayerController.gi().IsPlayerState(PlayerController.ePlayerState.Goal));
		Frames(200);
		Assert.Equal("tenbinpath", SceneManager.GetActiveScene().name);
		Assert.True(Global.gi().saveData.IsClearLevel("ballblock_easy"));
		Assert.Empty(Errors());
	}

	[Fact]
	public void ASwitchUnderThePlayerMakesTheGateShootOnceASecond()
	{
		var root = Stage(0, 0);
		FieldTests.Ground(root, 0, 0, 1, 5);
		var sw = Thing<LandSwitch>(root, 0, 1, 0);
		var gate = Thing<StartGate>(root, 0, 1, 2);
		sw.mEventReceiver = gate;
		gate.mShootObjectOrigin = FieldTests.NewBall(Root("Prefabs").transform, Vector3.zero).gameObject;
		root.SetActive(true);
		Frames(1);
		Assert.Single(Shots());
		Assert.Equal(0.25f, sw.transform.Find("model").localScale.y);
		Frames(20);
		var shot = Assert.Single(Shots());
		Assert.True(shot.IsGrounded());
		Assert.Equal(10f, shot.transform.position.y);
		Assert.True(shot.transform.position.z > 35f);
		// At 30 frames a second, 1 + 20 + 15 = 36 frames is just past one second, when the second
		// shot is expected.
		Frames(15);
		Assert.Equal(2, Shots().Length);
	}

	[Fact]
	public void AnElevatorHoldsABallStillThenLetsItOutTwoTilesUp()
	{
		var root = Stage(0, 0);
		FieldTests.Ground(root, -1, 2, 0, 0);
		for (int z = 1; z <= 3; z++) FieldTests.Cube<Plane>(root, 2, 1, z);
		var lift = Thing<Elevator>(root, 2, 1, 0, "Plates/Plate0");
		var ball = FieldTests.NewBall(root.transform, new Vector3(10f, 10f, 0f));
		// Each ball rolls 0.7 units a frame along +x; the first reaches the elevator on tile (2,
		// 1, 0), world x 20.
		ball.SetMoveVector(new Vector3(0.7f, 0f, 0f));
		// two more come in while the first is carried up, the third while the second still waits
		var second = FieldTests.NewBall(Add<Transform>(root.transform, "Second"), new Vector3(0f, 10f, 0f));
		var third = FieldTests.NewBall(Add<Transform>(root.transform, "Third"), new Vector3(-10f, 10f, 0f));
		second.SetMoveVector(new Vector3(0.7f, 0f, 0f));
		third.SetMoveVector(new Vector3(0.7f, 0f, 0f));
		root.SetActive(true);
		Frames(10);
		Assert.True(ball.IsPassiveMove());
		Assert.Equal(new Vector3(20f, 15f, 0f), ball.transform.position);
		Assert.Equal(new Vector3(0.7f, 0f, 0f), ball.GetMoveVector());
		Land(ball);
		Assert.Equal(FieldTests.At(2, 1, 2), ball.mLandPlane);
		Assert.Equal(20f, ball.transform.position.y);
		Assert.Equal(0.7f, ball.GetMoveVector().z, 3);
		Land(second);
		Assert.Equal(FieldTests.At(2, 1, 2), second.mLandPlane);
	}

	[Fact]
	public void ACatapultShootsTheBallOntoThePlaneItAimsAt()
	{
		var root = Stage(3, 0);
		FieldTests.Ground(root, 0, 0, 0, 0);
		var target = FieldTests.Cube<Plane>(root, 0, 4, 2);
		var cat = Thing<Catapult>(root, 0, 1, 0);
		var ball = FieldTests.NewBall(root.transform, cat.transform.position + Vector3.up * 20f);
		root.SetActive(true);
		Land(ball);
		Assert.Same(target, ball.mLandPlane);
		// Tile y 4 is world 40, and a ball resting on a plane sits 10 above it, hence 50.
		Assert.Equal(50f, ball.transform.position.y);
	}

	[Fact]
	public void BallModeOnABurstBarShootsThePlayerToItsTarget()
	{
		var root = Stage(0, 0);
		var target = FieldTests.Cube<Plane>(root, 0, 1, 2);
		var bar = Thing<BurstBar>(root, 0, 1, 0);
		// The targets are the plane's tile (0, 1, 2) in world units: y 10 and z 20.
		bar.mTargetY = 10;
		bar.mTargetZ = 20;
		bar.mTargetYBuff = 10;
		root.SetActive(true);
		Frames(2);
		Press(GameObject.Find("ModeButton"));
		var ball = PlayerController.gi().GetComponent<Ball>();
		Assert.True(ball.GetMoveVector().z > 0f);
		Land(ball);
		Assert.Same(target, ball.mLandPlane);
		Assert.Equal(20f, ball.transform.position.y);
	}

	[Fact]
	public void ACurveTurnsARollingBallAtItsMiddle()
	{
		var root = Stage(3, 0);
		FieldTests.Ground(root, 0, 1, 0, 0);
		FieldTests.Ground(root, 1, 1, 1, 2);
		var curve = Thing<Curve>(root, 1, 1, 0);
		var ball = FieldTests.NewBall(root.transform, new Vector3(0f, 10f, 0f));
		ball.SetMoveVector(new Vector3(0.7f, 0f, 0f));
		root.SetActive(true);
		Frames(20);
		Assert.Equal(10f, ball.transform.position.x, 3);
		Assert.True(ball.transform.position.z > 5f);
		Assert.True((new Vector3(0f, 0f, 0.7f) - ball.GetMoveVector()).magnitude < 0.01f);
	}

	[Fact]
	public void ABoxOnOneTenbinPlateLowersItAndRaisesTheOtherAfterASecond()
	{
		var root = Stage(0, 0);
		FieldTests.Ground(root, 1, 1, 0, 0);
		FieldTests.Cube<Plane>(root, 4, 1, 0);
		var tenbin = Add<TenbinCenter>(root.transform, "Tenbin").transform;
		var left = FieldTests.Cube<TenbinSide>(root, 2, 0, 0);
		var right = FieldTests.Cube<TenbinSide>(root, 3, 0, 0);
		left.name = "LeftPlate";
		right.name = "RightPlate";
		left.transform.SetParent(tenbin, true);
		right.transform.SetParent(tenbin, true);
		left.InitCacheField();
		right.InitCacheField();
		var box = FieldTests.Cube<Box>(root, 2, 1, 0);
		root.SetActive(true);
		Frames(20);
		Assert.Equal(0f, right.transform.position.y);
		System.Collections.Generic.List<Plane> route;
		// The right plate at y 0 sits a tile below (4, 1, 0); once it is raised to 10 it is level,
		// and the route opens.
		Assert.False(FieldManager.gi().IsCanWalkTo(right.mpPlane, FieldTests.At(4, 1, 0), out route));
		Frames(40);
		Assert.Equal(-10f, left.transform.position.y);
		Assert.Equal(0f, box.transform.position.y);
		Assert.Equal(10f, right.transform.position.y);
		Assert.True(FieldManager.gi().IsCanWalkTo(right.mpPlane, FieldTests.At(4, 1, 0), out route));
		Assert.Empty(Errors());
	}
}
