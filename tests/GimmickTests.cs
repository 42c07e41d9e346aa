using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class GimmickTests : GameTest
{
	static GameObject Stage(float x, float z)
	{
		var root = FieldTests.Stage("ballblock_easy", new Vector3(x, 0, z));
		FieldTests.Ground(root, (int)x, (int)x, (int)z, (int)z);
		return root;
	}

	static T Thing<T>(GameObject root, float x, float y, float z, string model = "model") where T : Gimmick
	{
		var t = FieldTests.Thing<T>(root, x, y, z);
		Add<Animator>(t.transform, model);
		t.gameObject.AddComponent<AudioSource>();
		if (t is Goal) Add<ParticleSystem>(t.transform, "LightUp");
		t.InitCacheField();
		return t;
	}

	static Ball[] Shots()
	{
		return Object.FindObjectsOfType<Ball>().Where(b => !b.GetComponent<PlayerController>()).ToArray();
	}

	static void Enter(Component trigger, Component ball)
	{
		trigger.SendMessage("OnTriggerEnter", ball.GetComponent<Collider>());
	}

	static int GoalBar()
	{
		return GameObject.Find("GoalBarLB").GetComponent<UISprite>().height;
	}

	// Frames until the ball, free, lands
	static void Land(Ball ball)
	{
		int i = 0;
		while (ball.IsPassiveMove() && i++ < 150) Frames(1);
		do Frames(1); while (!ball.IsGrounded() && i++ < 300);
	}

	[Fact]
	public void BallsThroughTheBackOfAGatePowerTheGoalWhichClearsTheStageForTheNext()
	{
		var root = Stage(0, 0);
		FieldTests.Ground(root, 1, 2, 0, 0);
		var goal = Thing<Goal>(root, 2, 1, 0);
		goal.mGoalPowerEffect = goal.mGoalInEffectOrigin = FieldTests.Fx();
		goal.mpSharedCubeMat = goal.mpSharedCubeBottomMat = goal.mpSharedCurveMat = new Material();
		var gate = Thing<StartGate>(root, 5, 1, 5);
		gate.mGatePowerEffect = FieldTests.Fx();
		var ball = FieldTests.NewBall(root.transform, gate.transform.position - gate.transform.forward * 5f);
		ball.SetPassiveMove(true);
		root.SetActive(true);
		Frames(2);
		Enter(gate, ball);
		Enter(gate, PlayerController.gi());
		Frames(1);
		Assert.InRange(GoalBar(), 310, 315);
		Enter(gate, ball);
		FieldTests.Tap(2, 0);
		Frames(40);
		Assert.Equal(new Vector3(20f, 10f, 0f), PlayerController.gi().transform.position);
		Assert.True(PlayerController.gi().IsStateIdle());
		ball.transform.position += gate.transform.forward * 10f;
		Enter(gate, ball);
		Frames(1);
		Assert.True(PlayerController.gi().IsStateIdle());
		ball.transform.position -= gate.transform.forward * 10f;
		Enter(gate, ball);
		Frames(1);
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
		Frames(15);
		Assert.Equal(2, Shots().Length);
	}

	[Fact]
	public void AnElevatorHoldsABallStillThenLetsItOutTwoTilesUp()
	{
		var root = Stage(0, 0);
		FieldTests.Ground(root, 2, 2, 0, 0);
		for (int z = 1; z <= 3; z++) FieldTests.Cube<Plane>(root, 2, 1, z);
		var lift = Thing<Elevator>(root, 2, 1, 0, "Plates/Plate0");
		var ball = FieldTests.NewBall(root.transform, new Vector3(18f, 10f, 0f));
		ball.SetMoveVector(new Vector3(0.7f, 0f, 0f));
		root.SetActive(true);
		Frames(2);
		Enter(lift, ball);
		Frames(40);
		Assert.True(ball.IsPassiveMove());
		Assert.Equal(new Vector3(20f, 15f, 0f), ball.transform.position);
		Assert.Equal(new Vector3(0.7f, 0f, 0f), ball.GetMoveVector());
		Land(ball);
		Assert.Equal(FieldTests.At(2, 1, 2), ball.mLandPlane);
		Assert.Equal(20f, ball.transform.position.y);
		Assert.Equal(0.7f, ball.GetMoveVector().z, 3);
	}

	[Fact]
	public void ACatapultShootsTheBallOntoThePlaneItAimsAt()
	{
		var root = Stage(3, 0);
		FieldTests.Ground(root, 0, 0, 0, 0);
		var target = FieldTests.Cube<Plane>(root, 0, 4, 2);
		var cat = Thing<Catapult>(root, 0, 1, 0);
		var ball = FieldTests.NewBall(root.transform, cat.transform.position);
		ball.SetPassiveMove(true);
		root.SetActive(true);
		Frames(2);
		ball.SetMoveVector(-Vector3.up);
		Enter(cat, ball);
		ball.SetPassiveMove(false);
		Land(ball);
		Assert.Same(target, ball.mLandPlane);
		Assert.Equal(50f, ball.transform.position.y);
	}

	[Fact]
	public void BallModeOnABurstBarShootsThePlayerToItsTarget()
	{
		var root = Stage(0, 0);
		var target = FieldTests.Cube<Plane>(root, 0, 1, 2);
		var bar = Thing<BurstBar>(root, 0, 1, 0);
		bar.gameObject.AddComponent<Collider>().isTrigger = true;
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
		Enter(curve, ball);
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
		Assert.False(FieldManager.gi().IsCanWalkTo(right.mpPlane, FieldTests.At(4, 1, 0), out route));
		Frames(40);
		Assert.Equal(-10f, left.transform.position.y);
		Assert.Equal(0f, box.transform.position.y);
		Assert.Equal(10f, right.transform.position.y);
		Assert.True(FieldManager.gi().IsCanWalkTo(right.mpPlane, FieldTests.At(4, 1, 0), out route));
		Assert.Empty(Errors());
	}
}
