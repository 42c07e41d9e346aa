/*
 * Curve variant that cannot be grabbed and need not be landed on.
 */
using UnityEngine;

//
// Curveの固定タイプ
// 
public class CurveFixed : Curve
{
	public override bool IsCanGrab()
	{
		return false;
	}

	public override bool IsMustLanded()
	{
		return false;
	}
}
