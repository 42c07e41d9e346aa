/*
 * Shared enums and a delegate. eDirection values 0 to 3 index the four XZ directions, and Length
 * and wrong lie past them.
 */
using UnityEngine;

// グリッド上の4方向 (上から見て反時計回り、(d + 2) % 4 が逆向き)
public enum eDirection {
    Forward,
    Left,
    Back,
    Right,
    Length, // 方向なし
    wrong,  // グリッド方向を持たないベクトル
}

// Gimmick間のイベントメッセージ
public enum eEventMessage {
    ToggleSwitch,
    eTrigger,
    eStop,
}

// 補間の種類
public enum eIPType {
    eSmooth,
    eLinear,
    eParabola,
    eConstant,
}

public delegate void TransformProcess(Transform transform);
