/*
 * Snaps a rotation toward axis-aligned Euler angles and compares two rotations by the angle
 * between them, with the rounding and tolerance checks delegated to SoldanexMath helpers.
 */
using UnityEngine;

public static class SoldanexQuat {
    // 座標軸に沿った数値に補正する
    public static Quaternion GetNearAxisRotation(Quaternion rot) {
        Vector3 euler = rot.eulerAngles;
        euler.x = SoldanexMath.GetNearNormalEulerAngle(euler.x);
        euler.y = SoldanexMath.GetNearNormalEulerAngle(euler.y);
        euler.z = SoldanexMath.GetNearNormalEulerAngle(euler.z);
        rot.eulerAngles = euler;
        return rot;
    }

    /// <summary>
    /// Compares the angle in degrees between the two rotations rather than their raw components.
    /// </summary>
    public static bool NearEquals(ref Quaternion lhs, ref Quaternion rhs, float epsilon = SoldanexMath.cEpsilon) {
        return SoldanexMath.NearZero(Quaternion.Angle(lhs, rhs), epsilon);
    }

    public static bool NearEquals(Quaternion lhs, Quaternion rhs, float epsilon = 0.01f) {
        return SoldanexQuat.NearEquals(ref lhs, ref rhs, epsilon);
    }

}
