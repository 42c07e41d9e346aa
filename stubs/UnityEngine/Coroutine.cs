// Stand-in for Unity's coroutines, which cannot run here: each is stepped by the frame loop of HostHook when what it waits for is over.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float mSeconds;
		public WaitForSeconds(float seconds) { mSeconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour mOwner;
		internal IEnumerator mRoutine;
		internal bool mDone;
		object mWait;
		int mYieldFrame;
		double mWake;
		List<Coroutine> mWaiters;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			mOwner = owner;
			mRoutine = routine;
		}

		internal bool Ready()
		{
			if (mWait is WaitForSeconds) return World.sTime >= mWake - 1e-6;
			if (mWait is Coroutine c) return c.mDone;
			// Any other yield, WaitForEndOfFrame included, resumes in a later frame here; Unity
			// resumes WaitForEndOfFrame at the end of the same frame.
			return World.sFrame > mYieldFrame;
		}

		internal void Step()
		{
			if (mDone) return;
			bool more;
			try
			{
				more = mRoutine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (mDone) return;
			if (!more)
			{
				mDone = true;
				if (mWaiters != null) foreach (Coroutine w in mWaiters) if (w.mWait == this) w.Step();
				return;
			}
			mWait = mRoutine.Current;
			mYieldFrame = World.sFrame;
			if (mWait is WaitForSeconds s) mWake = World.sTime + s.mSeconds;
			if (mWait is IEnumerator e2) mWait = mOwner.StartCoroutine(e2);
			if (mWait is Coroutine sub && !sub.mDone) (sub.mWaiters ??= new List<Coroutine>()).Add(this);
		}
	}
}
