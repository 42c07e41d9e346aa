/*
 * Small numeric helpers: a modulo that stays non-negative, interpolation rates chosen by eIPType,
 * sigmoid and sine shaping, grid snapping, tolerance compares and amplitude-to-decibel conversion.
 */
using UnityEngine;

public static class SoldanexMath {
    public const float cEpsilon = 0.0001f; // 1/10^(4)

    /// <summary>
    /// valが負数になった場合正しく計算ができないので
    /// 正しいモジュロ計算
    /// </summary>
    /// <param name="val"></param>
    /// <param name="module"></param>
    /// <returns></returns>
    public static int Mod(int val, int module) {
        // Adds module until val is no longer negative, then takes %. Mod(-7, 3) goes -7, -4, -1, 2
        // and returns 2.
        for (; val < 0; val += module) ;
        return val % module;
    }

    public static float Mod(float val, float module) {
        for (; val < 0; val += module) ;
        return val % module;
    }

    ////////////////////////////////////////////
    /// 内分計算

    public static float GetIpRate(float rate, eIPType type, float param) {
        // Maps 0-1 progress to an eased rate for CalcIpLerp.
        switch (type) {
            case eIPType.eSmooth: {
                    return Mathf.SmoothStep(0f, 1f, rate);
                }
            case eIPType.eLinear: {
                    return rate;
                }
            case eIPType.eParabola: {
                    float r = rate;
                    float k = param;
                    // Parabola: rate 0 gives 0 and rate 1 gives k*(2 - k), so only k 1 ends at 1
                    // (as r squared); k 0.5 ends at 0.75.
                    return k * r * (r + 1f - k);
                }
            case eIPType.eConstant: {
                    // Constant always returns rate 0, so CalcIpLerp returns from.
                    return 0;
                }
            default: {
                    return rate;
                }
        }
    }

    public static float CalcIpLerp(float from, float to, float rate, eIPType ipType, float ipParam = 0) {
        float r = GetIpRate(rate, ipType, ipParam);
        // Mathf.Lerp clamps r to 0-1, so rates outside that range stop at from or to.
        return Mathf.Lerp(from, to, r);
    }

    public static float SigmoidLearp(float val, float gain) {
        // Moves the midpoint to 0.5, so val 0.5 maps to 0.5. With gain 10, val 0 maps to about
        // 0.007 and val 1 to about 0.993.
        val -= 0.5f;
        return Sigmoid(val, gain);
    }

    public static float Sigmoid(float val, float gain) {
        return 1f / (1f + Mathf.Exp(-val * gain));
    }

    // きれいな法線軸に位置補正
    public static float GetNearNormalEulerAngle(float angle) {
        return GetNearGridCoordinate(angle, 90f);
    }

    // gridWidth間隔の格子上で最も近い座標を返す
    public static float GetNearGridCoordinate(float coordinate, float gridWidth) {
        // The int cast truncates toward zero, so for negative input the bounds shift down one
        // cell. 130 with width 90 gives lower 90 and upper 180 and snaps to 90; -100 gives lower
        // -180 and upper -90 and snaps to -90. A tie goes to lower.
        int i = (int)(coordinate / gridWidth);
        int j = i + 1;
        if (coordinate < 0) {
            j = i;
            i = j - 1;
        }

        float lower = i * gridWidth;
        float upper = j * gridWidth;
        if (coordinate - lower > upper - coordinate) {
            coordinate = upper;
        } else {
            coordinate = lower;
        }
        return coordinate;
    }

    // ゼロとみなせる数値か
    public static bool NearZero(float val, float epsilon = cEpsilon) {
        return Mathf.Abs(val) < epsilon;
    }

    // 同じとみなせる数値か
    public static bool NearEquals(float a, float b, float epsilon = cEpsilon) {
        return Mathf.Abs(a - b) < epsilon;
    }

    public static float RateToDecibel(float rate) {
        if (rate > 0f) {
            // Amplitude ratio to dB: 1 gives 0 and 0.5 about -6.02; zero or negative returns the
            // floor of -80.
            return 20f * Mathf.Log10(rate);
        }
        return -80f;
    }

    // 数列 valをモジュールで割った余り
    // 例 8 % 3 = 2 -> 2 / 3 でレンジ0 - 1に収める
    public static float ModuleRate(int val, int module) {
        // C# % keeps the sign of val, so a negative val gives a negative rate: -1 with module 3
        // gives about -0.33.
        float mod = val % module;
        return mod / (float)module;
    }

    public static float CalcSinWave(float rad, float min, float max) {
        // Oscillates around the midpoint with half the range as amplitude: rad 0 gives the
        // midpoint, π/2 gives max and 3π/2 gives min.
        float half = (max - min) * 0.5f;
        return (min + max) * 0.5f + Mathf.Sin(rad) * half;
    }
}
