/*
 * One plate of a balance. It compares its settled load with the opposite plate's and glides its
 * Plane one tile up, one tile down, or back to level. OnLandedStay records what stands on the
 * plate; Update reads that record and then clears it, so the load must be reported every frame to
 * keep counting. A new load is adopted only after it has differed from the settled value for a
 * full second. Movement per frame is capped, and the field edges and the player's neighbour list
 * are refreshed while the plate moves.
 */
using UnityEngine;

public class TenbinSide : Gimmick
{
	public const int LAND_WAIT = 30;

	public TenbinSide mpOpponent;

	Transform mpLandChara;
	float mLandWait;
	public Plane mpPlane;
	
	/* Heightdiff = ouponent'sMass - mine'sMass [-1, 0, 1] */
	int mHeightDiff;

	int mLandMass;
	int mEvaluateLandMass;

	/**
	 * @override Gimmick#InitCacheField()
	 */
	public override bool InitCacheField()
	{
		// The opponent is whichever sibling, LeftPlate or RightPlate, is not this plate, so the
		// parent must hold both names.
		mpOpponent = transform.parent.Find("LeftPlate").GetComponent<TenbinSide>();
		if (mpOpponent == this)
		{ mpOpponent = transform.parent.Find("RightPlate").GetComponent<TenbinSide>(); }
		mpPlane = GetComponent<Plane>();
		return true;
	}

	/**
	 * @override Gimmick#Init()
	 */
	public override void Init()
	{
		mLandMass = 0;
		mEvaluateLandMass = 0;
		base.Init();
	}

	/**
	 * @override Gimmick#IsCanGrab()
	 */
	public override bool IsCanGrab()
	{ return false; }

	/**
	 * タップ可能か？
	 */
	public override bool OnReceiveEventMessage(eEventMessage message)
	{ return false; }
	
	/**
	 * @override Gimmick#IsCanWalkInOutLocal()
	 */
	protected override bool IsCanWalkInOutLocal(eDirection dir, bool isToOut)
	{ return false; }

	void OnTriggerEnter(Collider col)
	{
	}

	protected override void Update()
	{
		/* Update LandMass per second */
		if (mEvaluateLandMass != mLandMass)
		{
			mLandWait += Time.deltaTime;
			if (mLandWait >= 1.0f)
			{ mEvaluateLandMass = mLandMass; }
		}
		else
		{ mLandWait = 0f; }

		Vector3 nextPos;
		Vector3 diffVec;
		float   diffLen;
		Vector3 diffUpdate;
		Vector3 diffUpdateNormalized;

		// The target height is tileSize times the sign of the mass difference. For example, mine 1
		// and opponent 0 gives -tileSize, so the heavier plate sinks.
		nextPos = new Vector3(transform.localPosition.x,
			                Global.scTileSize * GetWeightedHeightDiff(), /* 全ブロックはLocal 座標上では10スケールになる前提 */
			                transform.localPosition.z);

		diffVec = nextPos - transform.localPosition;
		if (diffVec.sqrMagnitude > Mathf.Epsilon)
		{
			diffLen = diffVec.magnitude;
			// t = min(0.5 / distance, 1) caps each step at 0.5 units. At 2 units away the plate
			// moves 0.5 (t is 0.25); at 0.3 away it snaps in one step.
			diffUpdate = Vector3.Lerp(transform.localPosition, nextPos,
			                       Mathf.Min(0.5f / diffLen, 1f));
			/* 正規化された移動量 */
			diffUpdateNormalized = diffUpdate - transform.localPosition;

			mpPlane.Translate(diffUpdateNormalized);

			/* 自分の上に乗っているキャラだけ一緒に移動させる */
			if (mpLandChara)
			{ mpLandChara.position = (mpLandChara.position + diffUpdateNormalized); }

			/* 長い長さを移動する際には、移動毎にマップが更新されることが望ましい */
			if (diffLen <= 0.5f || Time.frameCount % 10 == 0)
			{
				FieldManager.gi().UpdateAllEdge();
				PlayerController.gi().RefleshNeighberGimmicks(PlayerController.gi().GetGroundedPlane());
			}
		}

		// These are cleared after use, so a plate that stops receiving OnLandedStay falls back to
		// mass 0.
		mLandMass = 0;
		mpLandChara = null;
		base.Update();
	}

	/// <summary>
	/// Only the sign of the difference matters: 3 against 1 and 1 against 0 both give 1.
	/// </summary>
	public int GetWeightedHeightDiff()
	{
		int ret = mpOpponent.GetEvaluateMass() - GetEvaluateMass();
		if (ret == 0)
		{ return 0; }
		else if (ret > 0)
		{ return 1; }
		else /* < 0 */
		{ return -1; }
	}

	public override void OnLandedStay(GameObject landObject)
	{
		Gimmick gimmick = landObject.GetComponent<Gimmick>();
		if (landObject.tag == "Chara" || gimmick)
		{
			/* 人間の乗り上げ検出 */
			if (landObject.tag == "Chara" && landObject != PlayerController.gi().gameObject)
			{
				mpLandChara = landObject.transform;
				mLandMass = 1;
			}
			/* ギミックの乗り上げ検出 */
			else if (gimmick)
			{ mLandMass = gimmick.GetMass(); }
			/* 乗り物の乗り上げ検出 */
			else
			{ mLandMass = 1; }
		}
		base.OnLandedStay(landObject);
	}

	public int GetEvaluateMass()
	{ return mEvaluateLandMass; }

	protected override bool IsPlaneLandGimmick()
	{ return false; }
}
