/*
 * Moves a ball once per physics step. Gravity is added to a move vector measured in distance per
 * step, and rays against the plane layer stop the ball at walls and land it on floors. The Plane
 * it lands on, if any, scales the horizontal speed and is told each step that the ball rests on
 * it. When the ball leaves the field bounds, a plain ball is destroyed and a player's ball is
 * handed to PlayerController.
 */
using UnityEngine;

// 転がるボール: 重力で落ち、下のPlaneに乗って転がる。フィールド外に出たら消える
public class Ball : AbstractController
{
	public const float GRAVITY = 120f;	// 毎秒毎秒 (Catapult, BurstBarの狙いと同じ)
	public const float RADIUS = 5f;		// 中心から床まで (PlayerController.CENTER_HEIGHT)

	public GameObject mEraseEffect;
	public Plane mLandPlane;

	bool mIsGrounded;
	int mNoCollisionWait;
	bool mIsPlayer;
	TrailRenderer mTrail;

	void Awake()
	{
		mIsPlayer = GetComponent<PlayerController>() != null;
		mTrail = GetComponent<TrailRenderer>();
	}

	void FixedUpdate()
	{
		if (mIsPassiveMove)
		{
			return;
		}
		float dt = Time.fixedDeltaTime;
		// The move vector is distance per step, so the acceleration is multiplied by dt twice;
		// with dt 0.02 each step lowers it by 120 × 0.0004 = 0.048.
		mMoveVector -= Vector3.up * (GRAVITY * dt * dt);

		Vector3 pos = transform.position;
		Vector3 next = pos + mMoveVector;
		bool wasGrounded = mIsGrounded;
		mIsGrounded = false;
		mLandPlane = null;
		if (mNoCollisionWait > 0)
		{
			mNoCollisionWait--;
		}
		else
		{
			RaycastHit hit;
			Vector3 side = new Vector3(mMoveVector.x, 0f, mMoveVector.z);
			// 転がっている先の壁で止まる
			if (wasGrounded && side.sqrMagnitude > 0f &&
				Physics.Raycast(new Ray(pos, side), out hit, RADIUS + side.magnitude, Global.GetPlaneLayerMask()))
			{
				next = new Vector3(pos.x, next.y, pos.z);
				mMoveVector = new Vector3(0f, mMoveVector.y, 0f);
			}
			// 下の床に乗る
			if (mMoveVector.y <= 0f &&
				Physics.Raycast(new Ray(new Vector3(next.x, pos.y, next.z), -Vector3.up), out hit, RADIUS - mMoveVector.y, Global.GetPlaneLayerMask()))
			{
				next.y = hit.point.y + RADIUS;
				mLandPlane = hit.collider.GetComponent<Plane>();
				mIsGrounded = true;
				float slip = mLandPlane ? mLandPlane.GetSlipAccelRate() : 1f;
				mMoveVector = new Vector3(mMoveVector.x * slip, 0f, mMoveVector.z * slip);
			}
		}
		transform.position = next;

		if (mLandPlane)
		{
			mLandPlane.OnLandedStay(gameObject);
		}

		if (FieldManager.gi() != null && !FieldManager.gi().IsInFieldBounds(next))
		{
			if (mIsPlayer)
			{
				PlayerController.gi().OnOutBounds();
			}
			else
			{
				Destroy(gameObject);
			}
		}
	}

	public bool IsGrounded()
	{
		return mIsGrounded;
	}

	// 指定ステップの間は床に乗らない(カタパルトの板から離れるため)
	public void SetNoCollisionWait(int steps)
	{
		mNoCollisionWait = steps;
	}

	public TrailRenderer GetTrail()
	{
		return mTrail;
	}

	// プレイヤーのボールはゴールの力にならない
	public bool IsIgnoreGoal()
	{
		return mIsPlayer;
	}
}
