// Stand-in for Unity's MonoBehaviour, which cannot run here: the by-name messages are found by reflection and called by the frame loop of HostHook.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool mAwoken, mStarted, mOnEnabled;

		internal override void Activated()
		{
			if (!mAwoken)
			{
				mAwoken = true;
				Messages.Call(this, "Awake");
			}
			if (mEnabled && !mOnEnabled && !mDestroyed && mGameObject.activeInHierarchy)
			{
				mOnEnabled = true;
				Messages.Call(this, "OnEnable");
			}
		}

		internal override void Deactivated()
		{
			StopAllCoroutines();
			if (!mOnEnabled) return;
			mOnEnabled = false;
			Messages.Call(this, "OnDisable");
		}

		internal override void EnabledChanged()
		{
			if (mEnabled) Activated();
			else if (mOnEnabled)
			{
				mOnEnabled = false;
				Messages.Call(this, "OnDisable");
			}
		}

		internal override void Destroyed()
		{
			StopAllCoroutines();
			if (mAwoken) Messages.Call(this, "OnDestroy");
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!mGameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var c = new Coroutine(this, routine);
			World.sRoutines.Add(c);
			c.Step();
			return c;
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in World.sRoutines) if (c.mOwner == this) c.mDone = true;
		}
	}

	// Unity が名前で呼ぶメソッドを探して呼ぶ
	static class Messages
	{
		static readonly Dictionary<(Type, string, bool), MethodInfo> sCache = new Dictionary<(Type, string, bool), MethodInfo>();

		internal static MethodInfo Find(Type type, string name, bool withValue)
		{
			var key = (type, name, withValue);
			if (sCache.TryGetValue(key, out MethodInfo found)) return found;
			MethodInfo zero = null, one = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && (zero == null || one == null); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					int n = m.GetParameters().Length;
					if (n == 0 && zero == null) zero = m;
					if (n == 1 && one == null) one = m;
				}
			}
			found = withValue ? (one ?? zero) : zero;
			sCache[key] = found;
			return found;
		}

		internal static object Call(MonoBehaviour mb, string name)
		{
			MethodInfo m = Find(mb.GetType(), name, false);
			if (m == null) return null;
			object r = Invoke(mb, m, null);
			// Any message returning an IEnumerator, Awake and OnEnable included, is run as a
			// coroutine here; Unity runs Start this way but not Awake or OnEnable.
			if (r is IEnumerator e) mb.StartCoroutine(e);
			return r;
		}

		internal static object Invoke(object target, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(target, args);
			}
			catch (Exception e)
			{
				Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
				return null;
			}
		}

		internal static object Convert(object value, Type to)
		{
			if (value == null || to.IsInstanceOfType(value)) return value;
			if (value is IConvertible && (to.IsPrimitive || to.IsEnum)) return to.IsEnum ? Enum.ToObject(to, value) : System.Convert.ChangeType(value, to);
			return value;
		}
	}
}
