// Stand-in for Unity's legacy Animation, which cannot run here: a playing state moves on with game time and writes its clip's curves into the transform; a clip made at runtime takes curves only when marked legacy.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		internal List<(string path, string property, AnimationCurve curve)> mCurves = new List<(string, string, AnimationCurve)>();

		public WrapMode wrapMode { get; set; }
		public bool legacy { get; set; }

		public float length
		{
			get
			{
				float l = 0f;
				foreach (var c in mCurves)
				{
					Keyframe[] keys = c.curve.keys;
					if (keys.Length > 0) l = Math.Max(l, keys[keys.Length - 1].time);
				}
				return l;
			}
		}

		// 実行中に曲線を置けるのはレガシーのクリップだけ (Unity と同じく、ほかは拒んでエラーを出す)
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
		{
			if (!legacy)
			{
				Debug.LogError("AnimationClip.SetCurve: a clip made at runtime must be marked legacy");
				return;
			}
			mCurves.RemoveAll(c => c.path == relativePath && c.property == propertyName);
			if (curve != null) mCurves.Add((relativePath, propertyName, curve));
		}
	}

	public sealed class AnimationState : Object
	{
		public AnimationClip clip { get; internal set; }
		public float time { get; set; }
		public bool enabled { get; set; }
		public float length { get { return clip.length; } }

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 1f; }
			set { time = value * length; }
		}
	}

	public sealed class Animation : Behaviour, IEnumerable
	{
		List<AnimationState> mStates = new List<AnimationState>();

		public AnimationClip clip { get; set; }

		public AnimationState this[string name] { get { return mStates.Find(s => s.name == name); } }

		public bool isPlaying { get { return mStates.Exists(s => s.enabled); } }

		public void AddClip(AnimationClip clip, string newName)
		{
			RemoveClip(newName);
			mStates.Add(new AnimationState { clip = clip, name = newName });
		}

		public void RemoveClip(string clipName)
		{
			AnimationState s = this[clipName];
			if (s == null) return;
			mStates.Remove(s);
			s.mDestroyed = true;
		}

		public AnimationClip GetClip(string name) { return this[name]?.clip; }

		public bool Play(string animation) { return Play(animation, PlayMode.StopSameLayer); }

		// レイヤーは使わないので、どちらのモードでも他を止める
		public bool Play(string animation, PlayMode mode)
		{
			AnimationState state = this[animation];
			if (state == null) return false;
			foreach (AnimationState s in mStates)
				if (s != state) s.enabled = false;
			if (!state.enabled) state.time = 0f;
			state.enabled = true;
			Sample(state);
			return true;
		}

		public IEnumerator GetEnumerator() { return mStates.ToArray().GetEnumerator(); }

		internal void Advance(float dt)
		{
			foreach (AnimationState s in mStates.ToArray())
			{
				if (!s.enabled) continue;
				s.time += dt;
				Sample(s);
				WrapMode w = s.clip.wrapMode;
				if (s.time >= s.length && w != WrapMode.Loop && w != WrapMode.ClampForever)
				{
					s.enabled = false;
					s.time = 0f;
				}
			}
		}

		void Sample(AnimationState s)
		{
			float len = s.length, t = s.time;
			WrapMode w = s.clip.wrapMode;
			if (len <= 0f) t = 0f;
			else if (w == WrapMode.Loop) t %= len;
			else t = Math.Min(t, len);
			foreach (var c in s.clip.mCurves)
			{
				Transform tr = string.IsNullOrEmpty(c.path) ? transform : transform.Find(c.path);
				if (tr == null) continue;
				float v = c.curve.Evaluate(t);
				string[] pc = c.property.Split('.');
				// Only Transform position, scale and rotation are written here, and SetCurve's
				// type is ignored; Unity also animates other components' properties.
				if (pc[0] == "localPosition") tr.localPosition = With(tr.localPosition, pc[1], v);
				else if (pc[0] == "localScale") tr.localScale = With(tr.localScale, pc[1], v);
				else if (pc[0] == "localRotation")
				{
					Quaternion q = tr.localRotation;
					if (pc[1] == "x") q.x = v; else if (pc[1] == "y") q.y = v; else if (pc[1] == "z") q.z = v; else q.w = v;
					tr.localRotation = q;
				}
			}
		}

		static Vector3 With(Vector3 p, string axis, float v)
		{
			if (axis == "x") p.x = v; else if (axis == "y") p.y = v; else p.z = v;
			return p;
		}

		internal override void CopyFrom(Component src)
		{
			mStates = new List<AnimationState>();
			foreach (AnimationState s in ((Animation)src).mStates)
				mStates.Add(new AnimationState { clip = s.clip, name = s.name, time = s.time, enabled = s.enabled });
		}
	}
}
