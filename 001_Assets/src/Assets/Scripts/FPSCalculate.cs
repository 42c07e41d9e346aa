/*
 * Shows a frame-rate readout on the attached UILabel, recomputing FPS every 60 frames from real
 * time. When debug drawing is on, it also appends the duration of the last frame in milliseconds.
 */
using UnityEngine;
public class FPSCalculate : MonoBehaviour {

	UILabel mLabel;
	float mLastFPSTookTime;
	float mLastRealTime;
	string mLastLabel;
	int mCount;

	void Awake() {
		mLastFPSTookTime = Time.realtimeSinceStartup;
		mLabel = transform.GetComponent<UILabel>();
		mCount = 0;
		mLastLabel = string.Empty;
		mLastRealTime = 0.0f;
	}
	
	void Update () {
		float rt = Time.realtimeSinceStartup;
		string deltaString = ((rt - mLastRealTime) * 1000f).ToString ("F2");
		mLastRealTime = rt;
		++mCount;
		int T = 60;
		if (mCount % T == 0) {
			float t = Time.realtimeSinceStartup;
			// Example: 60 frames over 1.2 real seconds gives 50.00.
			float f = T / (t - mLastFPSTookTime);
			mLastLabel = "FPS:" + f.ToString ("F2");
			mLastFPSTookTime = t;
		}
		if (Global.gi ().isDebugUiOff) {
			mLabel.text = string.Empty;
		} else {
			mLabel.text = mLastLabel + ( Global.gi().isDebugDraw ? "   delta:" + deltaString : string.Empty);
		}
	}
}
