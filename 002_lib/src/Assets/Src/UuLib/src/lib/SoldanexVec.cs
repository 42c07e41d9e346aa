/*
 * Grid and vector helpers built on eDirection. Forward, Left, Back and Right index sDirectionXZ as
 * +Z, -X, -Z and +X. Adding 2 modulo 4 therefore reverses a direction, and subtracting modulo 4
 * gives one direction relative to another. The other helpers reset or set transform parts, project
 * vectors, compare within SoldanexMath tolerances and solve a launch velocity.
 */
using UnityEngine;

// グリッド座標
public struct Point2D {
    public int x;
    public int z;

    public Point2D(int x, int z) {
        this.x = x;
        this.z = z;
    }

    public static eDirection GetReverseDirection(eDirection dir) {
        // Length and wrong come back unchanged.
        if (dir >= eDirection.Length) {
            return dir;
        }
        return (eDirection)(((int)dir + 2) % 4);
    }
}

public static class SoldanexVec {
    static readonly Vector3[] sDirectionXZ = {
        new Vector3(0f, 0f, 1f), new Vector3(-1f, 0f, 0f), new Vector3(0f, 0f, -1f), new Vector3(1f, 0f, 0f),
    };

    public static void LocalAllIdentity(Transform t) {
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
    }

    public static Vector3 V3(Vector2 v) {
        return new Vector3(v.x, v.y, 0f);
    }

    public static void localX(Transform t, float x) {
        Vector3 p = t.localPosition;
        p.x = x;
        t.localPosition = p;
    }

    public static void localY(Transform t, float y) {
        Vector3 p = t.localPosition;
        p.y = y;
        t.localPosition = p;
    }

    // XZ平面で最も近い軸の方向 (XZ成分がなければwrong)
    public static eDirection GetDirectionXZ(Vector3 v) {
        if (SoldanexMath.NearZero(v.x) && SoldanexMath.NearZero(v.z)) {
            return eDirection.wrong;
        }
        if (Mathf.Abs(v.z) >= Mathf.Abs(v.x)) {
            return v.z > 0f ? eDirection.Forward : eDirection.Back;
        }
        return v.x > 0f ? eDirection.Right : eDirection.Left;
    }

    // 方向の単位ベクトル
    public static Vector3 GetDirectionXZ(int dir) {
        // dir must be 0 to 3; Length or wrong index past the array and throw.
        return sDirectionXZ[dir];
    }

    // facingを向いたものから見たdirの方向
    public static eDirection GetLocalDirectionXZ(eDirection dir, eDirection facing) {
        if (dir >= eDirection.Length || facing >= eDirection.Length) {
            return eDirection.wrong;
        }
        // Adding 4 keeps the sum non-negative: Forward relative to facing Right gives (0 - 3 + 4)
        // % 4 = 1, Left.
        return (eDirection)(((int)dir - (int)facing + 4) % 4);
    }

    public static eDirection GetInvDir(eDirection dir) {
        return Point2D.GetReverseDirection(dir);
    }

    // vからnに沿った成分を除いたもの（垂線の足）
    public static Vector3 GetVFoot(Vector3 v, Vector3 n) {
        // Example: v (3, 4, 0) and n (0, 2, 0) give 8 / 4 = 2, n × 2 = (0, 4, 0), and a result of
        // (3, 0, 0).
        return v - n * (Vector3.Dot(v, n) / n.sqrMagnitude);
    }

    public static bool NearEquals(Vector3 a, Vector3 b) {
        return SoldanexMath.NearEquals(a.x, b.x) && SoldanexMath.NearEquals(a.y, b.y) && SoldanexMath.NearEquals(a.z, b.z);
    }

    // 1ステップ毎の初速: 頂点はheightよりapexBuffer上、そこから落ちてupにheight・forwardにdistanceの点を通る
    // (1ステップ毎に速度からgravityを引いてから、速度だけ進む)
    public static Vector3 GetParabollicShootV0(Vector3 forward, Vector3 up, float height, float distance, float apexBuffer, float gravity) {
        // u is the upward speed that rises height + apexBuffer. steps adds that rise time to the
        // fall time from the apex down apexBuffer. The extra gravity × 0.5 makes up for
        // subtracting gravity before each move. Example: gravity 1, height 0, buffer 2 and
        // distance 8 give u 2 and 4 steps, so 2 forward and 2.5 up.
        float u = Mathf.Sqrt(2f * gravity * (height + apexBuffer));
        float steps = u / gravity + Mathf.Sqrt(2f * apexBuffer / gravity);
        return forward * (distance / steps) + up * (u + gravity * 0.5f);
    }
}
