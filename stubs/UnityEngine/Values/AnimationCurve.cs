// Stand-in for Unity's AnimationCurve and Keyframe, which cannot run here: keys in time order, evaluated as Hermite curves through their tangents.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;

		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }
	}

	public class AnimationCurve
	{
		List<Keyframe> mKeys = new List<Keyframe>();

		// SoldanexAnim の Set*WrapMode が書くだけ (呼ぶ者はない): 両端は常に止まる
		public WrapMode preWrapMode, postWrapMode;

		public AnimationCurve(params Keyframe[] keys) { foreach (var k in keys) AddKey(k); }

		public Keyframe[] keys { get { return mKeys.ToArray(); } }

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		}

		// Returns the index of the new key, or -1 when a key already has that time.
		public int AddKey(Keyframe key)
		{
			int i = 0;
			while (i < mKeys.Count && mKeys[i].time < key.time) i++;
			if (i < mKeys.Count && mKeys[i].time == key.time) return -1;
			mKeys.Insert(i, key);
			return i;
		}
		// As Unity: a key added by time and value gets smooth tangents.
		public int AddKey(float time, float value)
		{
			int i = AddKey(new Keyframe(time, value));
			if (i >= 0) SmoothTangents(i, 0f);
			return i;
		}

		public int MoveKey(int index, Keyframe key)
		{
			float old = mKeys[index].time;
			mKeys.RemoveAt(index);
			int i = AddKey(key);
			if (i >= 0) return i;
			key.time = old;
			return AddKey(key);
		}

		// Tangent from the neighbours' slope (one-sided at the ends); weight flattens it.
		public void SmoothTangents(int index, float weight)
		{
			Keyframe k = mKeys[index];
			Keyframe p = mKeys[Math.Max(index - 1, 0)], n = mKeys[Math.Min(index + 1, mKeys.Count - 1)];
			float t = n.time > p.time ? (n.value - p.value) / (n.time - p.time) * (1f - weight) : 0f;
			k.inTangent = k.outTangent = t;
			mKeys[index] = k;
		}

		public float Evaluate(float time)
		{
			int c = mKeys.Count;
			if (c == 0) return 0f;
			float t0 = mKeys[0].time, t1 = mKeys[c - 1].time;
			if (c == 1) return mKeys[0].value;
			if (time <= t0) return mKeys[0].value;
			if (time >= t1) return mKeys[c - 1].value;
			int i = 1;
			while (mKeys[i].time < time) i++;
			Keyframe a = mKeys[i - 1], b = mKeys[i];
			float dt = b.time - a.time, s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent
				+ (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * dt * b.inTangent;
		}
	}
}
