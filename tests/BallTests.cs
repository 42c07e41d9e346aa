/*
 * Plays ball mode on small test stages built from ground tiles, cubes and a free ball. The tests
 * press the on-screen mode button and corner arrows and tap tiles. They then check where the
 * player or ball ends up, which corner arrows show, and that the player respawns after rolling off
 * the field.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BallTests : GameTest
{
	// The player on (0, 0, 0) of a row of ground x = 0..x1, in ball mode
	static Ball BallMode(int x1)
	{
		var root = FieldTests.Stage("ballblock_easy", Vector3.zero);
		FieldTests.Ground(root, 0, x1, 0, 0);
		root.SetActive(true);
		Frames(2);
		Press(GameObject.Find("ModeButton"));
		Frames(2);
		return PlayerController.gi().GetComponent<Ball>();
	}

	[Fact]
	public void TheModeButtonMakesABallThatACornerArrowShootsAndThatStandsUpWhereItRolls()
	{
		var ball = BallMode(3);
		Assert.True(PlayerController.gi().IsPlayerState(PlayerController.ePlayerState.Ball));
		Assert.True(ball.enabled);
		// RBA is expected to show while the ball waits and to hide once the shot has it rolling.
		Assert.True(GameObject.Find("RBA").GetComponent<OnPressCaller>().IsVisible());
		Press(GameObject.Find("RBA"));
		Frames(10);
		Assert.True(ball.transform.position.x > 5f);
		Assert.False(GameObject.Find("RBA").GetComponent<OnPressCaller>().IsVisible());
		Press(GameObject.Find("ModeButton"));
		Frames(2);
		var player = PlayerController.gi().transform;
		Assert.True(PlayerController.gi().IsStateIdle());
		Assert.False(ball.enabled);
		// Leaving ball mode stands the player on the landed point of the ball's last plane, facing
		// +x, the way it rolled.
		Assert.Equal(PlayerController.GetPlaneLandedPosition(ball.mLandPlane), player.position);
		Assert.Equal(1f, player.forward.x, 3);
		Assert.Empty(Errors());
	}

	// The ball's motion as the stage camera shows it (along its right and up) goes toward the arrow's corner; the box, on the
	// screen's right of the player, shows on RB alone
	[Fact]
	public void EachCornerArrowRollsTheBallItsWayOnScreenAndABoxShowsOnTheCornerOfItsSide()
	{
		var root = FieldTests.Stage("ballblock_easy", Vector3.zero);
		FieldTests.Ground(root, 0, 2, 0, 0);
		FieldTests.Cube<Box>(root, 2, 1, 0);
		root.SetActive(true);
		Frames(2);
		Transform player = PlayerController.gi().transform, cam = MainCamera.gi().transform;
		string[] corners = { "RT", "LT", "LB", "RB" };
		foreach (string c in corners)
		{
			Press(GameObject.Find("ModeButton"));
			Frames(2);
			Vector3 from = player.position, arrow = GameObject.Find(c).transform.localPosition;
			Press(GameObject.Find(c + "A"));
			Frames(3);
			Vector3 d = player.position - from;
			// The arrow's localPosition carries its corner's signs. The two dot products give the
			// move along the camera's right and up, and their sum weighted by those signs must be
			// positive, so the motion leans toward that corner.
			Assert.True(Vector3.Dot(d, cam.right) * arrow.x + Vector3.Dot(d, cam.up) * arrow.y > 0f, c);
			Press(GameObject.Find("ModeButton"));
			Frames(2);
		}
		// The player walks to tile (1, 0), beside the box that Cube placed at (2, 1, 0). Only RB
		// should then show, with its Icon texture on.
		FieldTests.Tap(1, 0);
		Frames(20);
		Assert.Equal(new[] { "RB" }, corners.Where(c => GameObject.Find(c).GetComponent<OnPressCaller>().IsVisible()));
		Assert.True(GameObject.Find("RB").transform.Find("Icon").GetComponent<UITexture>().enabled);
		Assert.Empty(Errors());
	}

	[Fact]
	public void AShotBallFallsOntoThePlaneBelowRollsOnAndIsGoneOffTheFieldsEdge()
	{
		// Stage origin at z 2, ground at x 0 on row 2 and at x 1..2 on row 0, and a Plane cube at
		// (0, 1, 0). The ball starts 20 up with a move of 0.7 along x.
		var root = FieldTests.Stage("ballblock_easy", new Vector3(0, 0, 2));
		FieldTests.Ground(root, 0, 0, 2, 2);
		FieldTests.Ground(root, 1, 2, 0, 0);
		FieldTests.Cube<Plane>(root, 0, 1, 0);
		var ball = FieldTests.NewBall(root.transform, new Vector3(0f, 20f, 0f));
		ball.SetMoveVector(new Vector3(0.7f, 0f, 0f));
		root.SetActive(true);
		Frames(2);
		Assert.Equal(FieldTests.At(0, 1, 0), ball.mLandPlane);
		// Steps one frame at a time, at most 30, until the ball is grounded below 15. It is then
		// expected at height 10 on a plane at 0, still moving 0.7 along x.
		for (int i = 0; i < 30 && !(ball.IsGrounded() && ball.transform.position.y < 15f); i++) Frames(1);
		Assert.Equal(10f, ball.transform.position.y);
		Assert.Equal(0f, ball.mLandPlane.transform.position.y);
		Assert.Equal(new Vector3(0.7f, 0f, 0f), ball.GetMoveVector());
		Frames(60);
		// Sixty more frames carry it off the field's edge, where its object is expected to be
		// destroyed, so the null comparison holds.
		Assert.True(ball == null);
	}

	[Fact]
	public void ThePlayersBallOffTheEdgeRespawnsOnTheLastPlaneItStoodOn()
	{
		BallMode(1);
		Press(GameObject.Find("ModeButton"));
		Frames(2);
		// The tap is made standing, so tile (1, 0) becomes the last plane stood on before LTA
		// shoots the ball off the edge.
		FieldTests.Tap(1, 0);
		Frames(20);
		Press(GameObject.Find("ModeButton"));
		Frames(2);
		Press(GameObject.Find("LTA"));
		bool respawning = false;
		// Up to 60 frames until idle again. On at least one frame, the respawn wait, the camera's
		// focus point and a BlackOut object must all be seen together.
		for (int i = 0; i < 60 && !PlayerController.gi().IsStateIdle(); i++)
		{
			Frames(1);
			respawning |= StageManager.gi().IsWillRespawn() && MainCamera.gi().IsFocusPoint() && GameObject.Find("BlackOut") != null;
		}
		Assert.True(respawning);
		// The player is expected back at (10, 10, 0) on tile (1, 0), the last plane stood on, and
		// 30 frames later BlackOut is gone.
		Assert.Equal(new Vector3(10f, 10f, 0f), PlayerController.gi().transform.position);
		Frames(30);
		Assert.Null(GameObject.Find("BlackOut"));
		Assert.Empty(Errors());
	}
}
