/*
 * The phase runs from 0 to 2π over each period of seconds × FRAMERATE_DEFAULT frames, then wraps.
 */
using UnityEngine;

public static class MathUtil {
    // seconds秒周期の波の、frameでの位相(rad)
    public static float CalcPhaseRad(int frame, float seconds) {
        float period = seconds * Global.FRAMERATE_DEFAULT;
        return Mathf.PI * 2f * (frame % period) / period;
    }
}
