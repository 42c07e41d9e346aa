using UnityEngine;

// グリッド上の4方向 (+Y軸まわりの回転順、(d + 2) % 4 が逆向き)
public enum eDirection {
    Forward,
    Right,
    Back,
    Left,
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
