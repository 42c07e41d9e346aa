/*
 * A Gimmick that can't be grabbed, ignores every event message, refuses walking in or out in any
 * direction and doesn't count as a plane-land gimmick. Two public flags can turn off its
 * grid-position and axis-rotation requirements.
 */
using UnityEngine;

public class TenbinCenter : Gimmick
{
	public bool mIsNoGridPos;
	public bool mIsNoAxisRot;

	/**
	 * @override Gimmick#Init()
	 */
	public override void Init()
	{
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

	protected override void Update()
	{
		base.Update();
	}

	protected override bool IsPlaneLandGimmick()
	{ return false; }

	/// <summary>
	/// Both flags are inverted, so left at false the gimmick must keep grid position and axis
	/// rotation.
	/// </summary>
	public override bool IsMustGridPos()
	{ return !mIsNoGridPos; }

	public override bool IsMustAxisRot()
	{ return !mIsNoAxisRot; }
}
