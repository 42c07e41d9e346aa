/*
 * Draws a line from pos to pos + direction, then two head strokes from the tip. Each stroke is
 * turned arrowHeadAngle degrees to either side of the reversed direction, for example 160 and 200
 * degrees for an angle of 20.
 */
using UnityEngine;

public static class DrawArrow {
    // 矢印をGizmoで描く
    public static void ForGizmo(Vector3 pos, Vector3 direction, Color color, float arrowHeadLength, float arrowHeadAngle) {
        Gizmos.color = color;
        Vector3 tip = pos + direction;
        Gizmos.DrawLine(pos, tip);
        Quaternion look = Quaternion.LookRotation(direction);
        Vector3 right = look * Quaternion.Euler(0f, 180f + arrowHeadAngle, 0f) * Vector3.forward;
        Vector3 left = look * Quaternion.Euler(0f, 180f - arrowHeadAngle, 0f) * Vector3.forward;
        Gizmos.DrawLine(tip, tip + right * arrowHeadLength);
        Gizmos.DrawLine(tip, tip + left * arrowHeadLength);
    }
}
