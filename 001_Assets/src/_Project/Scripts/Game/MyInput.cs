/*
 * Reads touch and mouse state at most once per frame. Update and every getter call Refresh, which
 * returns early once this frame is read, so all callers see the same values. From the previous
 * frame it derives a press edge and, for two fingers, a pan and a pinch ratio. The first
 * two-finger frame only records positions.
 */
using UnityEngine;

// タッチ・マウス・ボタン入力をフレームに一度だけ読んでまとめる
public class MyInput : MonoBehaviour
{
	static MyInput instance;

	int mFrame = -1;
	bool mIsTouch;
	bool mIsTouchDown;
	bool mIsTouchDownUsed;	// UIボタンが今のタッチを使った (離すまで)
	bool mIsTwoTouch;
	Vector2 mTouch0, mTouch1;
	Vector2 mPanMove;
	float mPinchRate = 1f;

	public static MyInput gi()
	{
		if (!instance)
		{
			GameObject go = new GameObject("MyInput");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<MyInput>();
		}
		return instance;
	}

	void Update()
	{
		Refresh();
	}

	void Refresh()
	{
		if (mFrame == Time.frameCount)
		{
			return;
		}
		mFrame = Time.frameCount;

		bool isTouch = Input.touchCount > 0 || Input.GetMouseButton(0);
		// This is true only on the first frame of contact.
		mIsTouchDown = isTouch && !mIsTouch;
		mIsTouch = isTouch;
		if (!isTouch)
		{
			mIsTouchDownUsed = false;
		}

		// 2本指: 中点の移動と指の間隔の比
		bool isTwo = Input.touchCount >= 2;
		mPanMove = Vector2.zero;
		mPinchRate = 1f;
		if (isTwo)
		{
			Vector2 p0 = Input.GetTouch(0).position;
			Vector2 p1 = Input.GetTouch(1).position;
			if (mIsTwoTouch)
			{
				// Halving the sum difference gives the midpoint's move, divided by screen height;
				// both fingers moving 100 px up on a 1000 px screen give (0, 0.1).
				mPanMove = ((p0 + p1) - (mTouch0 + mTouch1)) * (0.5f / Screen.height);
				float last = (mTouch0 - mTouch1).magnitude;
				if (last > 0f)
				{
					// A finger gap growing from 200 to 300 gives 1.5; a previous gap of zero
					// leaves 1.
					mPinchRate = (p0 - p1).magnitude / last;
				}
			}
			mTouch0 = p0;
			mTouch1 = p1;
		}
		mIsTwoTouch = isTwo;
	}

	public bool IsDecideDown()
	{
		return Input.GetButton("Decide") || IsTouch();
	}

	public bool IsSkipHold()
	{
		return Input.GetButton(NovelEngine.cSkipButton);
	}

	public bool IsSkipDown()
	{
		return Input.GetButtonDown(NovelEngine.cSkipButton);
	}

	public bool IsTouch()
	{
		Refresh();
		return mIsTouch;
	}

	// UIボタンが使ったタッチは数えない
	public bool IsTouchDown()
	{
		Refresh();
		return mIsTouchDown && !mIsTouchDownUsed;
	}

	// UIボタンが使ったタッチも数える (ShutterUIPanelの四隅のボタンは自分で押されてからつかむ・調べる)
	public bool IsTouchDownAny()
	{
		Refresh();
		return mIsTouchDown;
	}

	public void SetTouchDownUsed()
	{
		mIsTouchDownUsed = true;
	}

	public bool IsTwoTouch()
	{
		Refresh();
		return mIsTwoTouch;
	}

	public Vector2 GetPanMoveNormalized()
	{
		Refresh();
		return mPanMove;
	}

	public float GetPinchRate()
	{
		Refresh();
		return mPinchRate;
	}

	public static bool IsKeyShift()
	{
		return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
	}
}
