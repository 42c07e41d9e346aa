/*
 * Holds a per-step move vector and a passive flag for subclasses; while passive is set, Ball skips
 * its own movement each physics step.
 */
using UnityEngine;

// 1物理ステップ毎の移動量で動くもの(ボール、ボール時のプレイヤー)
public abstract class AbstractController : MonoBehaviour
{
	protected Vector3 mMoveVector;
	protected bool mIsPassiveMove;	// エレベーターに運ばれている間は自分で動かない

	public void SetMoveVector(Vector3 move)
	{
		mMoveVector = move;
	}

	public Vector3 GetMoveVector()
	{
		return mMoveVector;
	}

	public void SetPassiveMove(bool isPassive)
	{
		mIsPassiveMove = isPassive;
	}

	public bool IsPassiveMove()
	{
		return mIsPassiveMove;
	}
}
