/*
 * Places the camera behind a smoothed focus point, at the aim distance along the aim rotation, or
 * at a fixed pose once one is set. The focus follows, in order of priority, a timed focus point,
 * the field's overlook target, or the player, and always adds the pan offset; with none of these
 * it stays where it is. LateUpdate eases the focus, position and rotation toward their aims by
 * mCameraLerp each frame, then adds shake on top without storing it. Public setters change only
 * the aims; Start snaps the camera to them once.
 */
using UnityEngine;
using System.Collections;

// ステージのカメラ: 注視点からの距離と向きで狙い、LateUpdateで寄せる
public class MainCamera : MonoBehaviour
{
	public enum eFocusMode
	{
		eFocus,		// プレイヤーを追う
		eOverLook,	// ステージ全体を見渡す
	}

	public const float PITCH_MIN = 10f;
	public const float PITCH_MAX = 80f;
	public const float DISTANCE_MIN = 40f;
	public const float DISTANCE_MAX = 500f;
	public const float DISTANCE_DEFAULT = 120f;
	public const float OVERLOOK_DISTANCE_RATE = 1.8f;	// 画角60度で境界球が収まる距離(1/tan30°)に余裕

	static MainCamera instance;

	public static MainCamera gi()
	{
		// This is null until some MainCamera's Awake has run.
		return instance;
	}

	Camera mCamera;
	eFocusMode mFocusMode = eFocusMode.eFocus;
	Quaternion mAimRotation;
	float mAimDistance = DISTANCE_DEFAULT;
	float mFocusDistance = DISTANCE_DEFAULT;	// 見渡し中に覚えておく追従時の距離
	Vector3 mPanOffset;
	Vector3 mFocusPoint;
	float mFocusPointTime;
	bool mIsFixedPose;
	Vector3 mFixedPos;
	float mCameraLerp = 0.2f;
	Vector3 mCurrentFocus;
	Vector3 mBasePos;		// 揺れを除いた位置
	Quaternion mBaseRot;
	int mQuakeFrame, mQuakeFrameMax, mQuakeKind;
	float mQuakePower;
	float mBloom;			// 描画はないので値だけ持つ
	float mBloomFallSpeed;

	void Awake()
	{
		instance = this;
		mCamera = GetComponent<Camera>();
		mAimRotation = mBaseRot = transform.rotation;
		mBasePos = transform.position;
		// This starts the focus at the default distance in front of the camera, which
		// GetTargetFocus keeps while nothing else can be followed.
		mCurrentFocus = mBasePos + mAimRotation * Vector3.forward * mAimDistance;
	}

	void Start()
	{
		// 最初は狙いへすぐに置く
		mCurrentFocus = GetTargetFocus();
		// GetAimPosition reads the mCurrentFocus set on the line before, so these two lines must
		// stay in this order.
		mBasePos = GetAimPosition();
		mBaseRot = mAimRotation;
		transform.position = mBasePos;
		transform.rotation = mBaseRot;
	}

	void LateUpdate()
	{
		if (mFocusPointTime > 0f)
		{
			mFocusPointTime -= Time.deltaTime;
		}
		// The ease is a fixed fraction per frame, not per second: a value of 0.2 closes 20% of the
		// gap each frame, about 89% after 10 frames.
		mCurrentFocus = Vector3.Lerp(mCurrentFocus, GetTargetFocus(), mCameraLerp);
		mBasePos = Vector3.Lerp(mBasePos, GetAimPosition(), mCameraLerp);
		mBaseRot = Quaternion.Slerp(mBaseRot, mAimRotation, mCameraLerp);

		Vector3 quake = Vector3.zero;
		if (mQuakeFrame > 0)
		{
			// The amplitude shrinks linearly: power 2 over 10 frames gives 2 on the first frame
			// and 0.2 on the last. Kind 0 shakes all three axes; other kinds shake only
			// vertically.
			float p = mQuakePower * mQuakeFrame / mQuakeFrameMax;
			quake = new Vector3(0f, Random.Range(-p, p), 0f);
			if (mQuakeKind == 0)
			{
				quake += new Vector3(Random.Range(-p, p), 0f, Random.Range(-p, p));
			}
			mQuakeFrame--;
		}
		// The shake goes only onto the transform, so mBasePos keeps easing without it and the
		// shake never builds up.
		transform.position = mBasePos + quake;
		transform.rotation = mBaseRot;

		mBloom = Mathf.Max(0f, mBloom - mBloomFallSpeed * Time.deltaTime);
	}

	Vector3 GetTargetFocus()
	{
		if (mFocusPointTime > 0f)
		{
			return mFocusPoint + mPanOffset;
		}
		// Without a FieldManager, overlook mode follows the player.
		if (mFocusMode == eFocusMode.eOverLook && FieldManager.gi() != null)
		{
			return FieldManager.gi().GetOverlookTargetPos() + mPanOffset;
		}
		if (PlayerController.gi())
		{
			return PlayerController.gi().transform.position + mPanOffset;
		}
		return mCurrentFocus;
	}

	Vector3 GetAimPosition()
	{
		if (mIsFixedPose)
		{
			return mFixedPos;
		}
		// With a distance of 120, the camera sits 120 units back from the focus, opposite the
		// aim's forward direction.
		return mCurrentFocus - mAimRotation * Vector3.forward * mAimDistance;
	}

	public Camera GetCamera()
	{
		return mCamera;
	}

	public eFocusMode GetFocusMode()
	{
		return mFocusMode;
	}

	public void SetModeToFocus()
	{
		// The distance is swapped only on a real mode change, so repeated calls keep the
		// remembered distance.
		if (mFocusMode == eFocusMode.eOverLook)
		{
			mAimDistance = mFocusDistance;
		}
		mFocusMode = eFocusMode.eFocus;
		mPanOffset = Vector3.zero;
		mIsFixedPose = false;
	}

	public void SetModeToOverLook()
	{
		if (mFocusMode == eFocusMode.eFocus)
		{
			mFocusDistance = mAimDistance;
		}
		mFocusMode = eFocusMode.eOverLook;
		mPanOffset = Vector3.zero;
		mIsFixedPose = false;
		if (FieldManager.gi() != null)
		{
			// extents.magnitude is half the bounds' diagonal; extents (30, 40, 0) give 50, then 90
			// after the rate, which lies inside the clamp range.
			float dist = FieldManager.gi().GetLookBounds().extents.magnitude * OVERLOOK_DISTANCE_RATE;
			mAimDistance = Mathf.Clamp(dist, DISTANCE_MIN, DISTANCE_MAX);
		}
	}

	public void ToggleFocusMode()
	{
		if (mFocusMode == eFocusMode.eFocus)
		{
			SetModeToOverLook();
		}
		else
		{
			SetModeToFocus();
		}
	}

	// 指定した点をしばらく見る
	public void SetFocusPoint(Vector3 position, float seconds)
	{
		mFocusPoint = position;
		mFocusPointTime = seconds;
		mPanOffset = Vector3.zero;
	}

	public bool IsFocusPoint()
	{
		return mFocusPointTime > 0f;
	}

	public Vector3 GetCurrentFocus()
	{
		return mCurrentFocus;
	}

	public void AddAimPitch(float degrees)
	{
		Vector3 e = mAimRotation.eulerAngles;
		// eulerAngles.x lies in [0, 360), so 350 becomes -10 before the clamp instead of passing
		// through as a large pitch.
		float pitch = e.x > 180f ? e.x - 360f : e.x;
		pitch = Mathf.Clamp(pitch + degrees, PITCH_MIN, PITCH_MAX);
		mAimRotation = Quaternion.Euler(pitch, e.y, e.z);
	}

	// ピンチの比で距離を縮める(広げると寄る)
	public void Zoom(float rate)
	{
		if (rate > 0f)
		{
			// rate 2 halves 120 to 60, and rate 0.1 gives 1200, clamped to 500; a rate of zero or
			// less changes nothing. TutorialPanel.gi() must exist once the distance changes.
			mAimDistance = Mathf.Clamp(mAimDistance / rate, DISTANCE_MIN, DISTANCE_MAX);
			if (rate != 1f)
			{
				TutorialPanel.gi().TrySuccessTutorial(TutorialItem.CameraZoom);
			}
		}
	}

	// 画面の高さ比の移動: 指と一緒に景色が動くよう注視点を逆へずらす
	public void Pan(Vector2 delta)
	{
		Vector3 right = mAimRotation * Vector3.right;
		Vector3 up = mAimRotation * Vector3.up;
		// delta is a fraction of the screen height: 0.1 upward at distance 120 moves the offset 12
		// units down along the camera's up axis.
		mPanOffset -= (right * delta.x + up * delta.y) * mAimDistance;
		if (delta.sqrMagnitude > 0f)
		{
			TutorialPanel.gi().TrySuccessTutorial(TutorialItem.CameraPan);
		}
	}

	public void SetAimDistance(float distance)
	{
		mAimDistance = distance;
	}

	public void SetAimRotation(Quaternion rotation)
	{
		mAimRotation = rotation;
	}

	// 決まった位置と向き(エンディング用)
	public void SetAimPosRot(Vector3 position, Quaternion rotation)
	{
		mIsFixedPose = true;
		mFixedPos = position;
		mAimRotation = rotation;
	}

	public void SetCameraLerp(float lerp)
	{
		mCameraLerp = lerp;
	}

	public float GetCameraLerp()
	{
		return mCameraLerp;
	}

	public Coroutine WaitForStable()
	{
		return StartCoroutine(WaitForStable_IE());
	}

	IEnumerator WaitForStable_IE()
	{
		// The camera counts as stable once the position is within 0.1 units (0.01 squared) and the
		// rotation within 0.1 degrees of the aim.
		while ((mBasePos - GetAimPosition()).sqrMagnitude > 0.01f || Quaternion.Angle(mBaseRot, mAimRotation) > 0.1f)
		{
			yield return null;
		}
	}

	public void Quake(int frames, float power, int kind)
	{
		mQuakeFrame = mQuakeFrameMax = frames;
		mQuakePower = power;
		mQuakeKind = kind;
	}

	// ゴールの力の光を強め、secondsかけて戻す
	public void StartBloom(float intensity, float seconds)
	{
		mBloom = intensity;
		// The bloom falls linearly to zero: intensity 2 over 0.5 s drops by 4 per second. The 0.01
		// floor keeps zero seconds from dividing by zero.
		mBloomFallSpeed = intensity / Mathf.Max(seconds, 0.01f);
	}
}
