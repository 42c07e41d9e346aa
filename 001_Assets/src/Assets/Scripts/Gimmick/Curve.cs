/*
 * Redirects a character through a corner. The last character to enter the trigger is tracked, and
 * each physics step compares its offset now and after its next move. When that move crosses the
 * curve along its right or back axis, horizontal speed is turned to forward or left, the up part
 * kept, and tracking ends. A curve stood on its side refuses walking in and landing.
 */
using UnityEngine;

public class Curve : Gimmick
{
	private Transform mpWillCurve;
	private bool mIsUpToCurve;

	public override void Init()
	{
		base.Init();
		// True when the local up axis is within about 6 degrees of horizontal (|dot| < 0.1), i.e.
		// the curve is stood on its side.
		mIsUpToCurve = Mathf.Abs(Vector3.Dot(transform.up, Vector3.up)) < 0.1f;	// カーブの上部が滑らない板仕様に
	}


    protected void FixedUpdate()
    {
		if(mpWillCurve)
		{
			AbstractController control = mpWillCurve.GetComponent<AbstractController>();
			Vector3 v = control.GetMoveVector();
            
			Vector3 objToCrossX = mpWillCurve.position - transform.position;
			Vector3 objToCrossZ = mpWillCurve.position + v - transform.position;
			// Release when moving away (velocity and offset point the same way) and more than 20
			// units off, since 400 is 20 squared.
			if(Vector3.Dot(v,objToCrossX) > 0 && objToCrossX.sqrMagnitude > 400f)
			{
				Debug.Log(objToCrossX);
				mpWillCurve = null;
			}
			else
			{
				// このトンネルと法線に垂直なクロスポイントにしたい
				objToCrossX = SoldanexVec.GetVFoot(objToCrossX, transform.up);
				objToCrossZ = SoldanexVec.GetVFoot(objToCrossZ, transform.up);

				float diffX = Vector3.Dot(objToCrossZ, transform.right) - Vector3.Dot(objToCrossX, transform.right);
				float diffZ = Vector3.Dot(objToCrossZ, -transform.forward) - Vector3.Dot(objToCrossX, -transform.forward);
				// A product of zero or less means this step reaches or crosses the plane, e.g.
				// right offsets -0.3 then 0.2 give -0.06 with diffX 0.5; diffX must also beat
				// diffZ, so only the dominant axis turns.
				if(Vector3.Dot(objToCrossX, transform.right) * Vector3.Dot(objToCrossZ, transform.right) <= 0f &&
					diffX > 0.001f && diffX > diffZ)
				{
					// 乗ってる人に横方向のすりすりを持たせることで移動量を制御する
	                Vector3 vUp = Vector3.Project(v, transform.up);
	                Vector3 vSide = v-vUp;
					// The horizontal speed keeps its magnitude but now points along forward.
					control.SetMoveVector(transform.forward * vSide.magnitude + vUp);

					Rigidbody rigide = mpWillCurve.GetComponent<Rigidbody>();

					mpWillCurve.position -= objToCrossX;
					mpWillCurve = null;
				}
				else if(Vector3.Dot(objToCrossX, -transform.forward) * Vector3.Dot(objToCrossZ, -transform.forward) <= 0f &&
					diffZ > 0.001f && diffZ > diffX)
				{
	                Vector3 vUp = Vector3.Project(v, transform.up);
	                Vector3 vSide = v-vUp;
					control.SetMoveVector(-transform.right * vSide.magnitude + vUp);

					mpWillCurve.position -= objToCrossX;
					mpWillCurve = null;
				}
			}
		}
    }

	/// <summary>
	/// A later character replaces the tracked one.
	/// </summary>
	public void OnTriggerEnter(Collider col)
	{
		if(col.tag == "Chara")
		{
			// 乗っていると一度だけ判定してくれないのでTriggerEnter
			mpWillCurve = col.transform;
		}
	}

	public void OnTriggerExit(Collider col)
	{
		// 乗ってる時だけ処理をしたいので、OnTriggerExitで解消
		if(mpWillCurve == col.transform)
		{
			mpWillCurve = null;
		}
	}

	// 指示されたGimmickに向かう場所に突入することを許すか。
	protected override bool IsCanWalkInOutLocal(eDirection dir, bool isToOut)
	{
		if(mIsUpToCurve) {
			return false;
		}

		if(dir == eDirection.Right || dir == eDirection.Left) {
			return false; // 横から入ったとき
		}

		return true;
	}

	public override bool IsCanGrab()
	{
		return true;
	}

	public override bool IsCanLandWithHuman()
	{
		if(mIsUpToCurve) {
			return false;
		}
		else {
			return true;
		}
	}
}
