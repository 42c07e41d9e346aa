// Stand-in for Unity's player loop, which cannot run here: the scene's objects, the frame order (each physics step ends with the trigger messages), destroys and scene changes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	static class World
	{
		internal static List<GameObject> sObjects = new List<GameObject>();
		internal static List<Coroutine> sRoutines = new List<Coroutine>();
		static List<(Object obj, double time)> sPending = new List<(Object, double)>();
		internal static string sNextScene;
		internal static double sTime, sFixedTime;
		internal static int sFrame;
		internal static bool sInFixed;

		internal static float FrameDelta { get { return 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30); } }

		internal static void Reset()
		{
			foreach (GameObject go in sObjects)
			{
				go.mDestroyed = true;
				foreach (Component c in go.mComps) c.mDestroyed = true;
			}
			sObjects.Clear();
			sRoutines.Clear();
			sPending.Clear();
			sNextScene = null;
			sTime = sFixedTime = 0;
			sFrame = 0;
		}

		internal static void ActiveChanged(GameObject go, bool was)
		{
			bool now = go.activeInHierarchy;
			if (!was && now) Activate(go);
			else if (was && !now) Deactivate(go);
		}

		internal static void Activate(GameObject go)
		{
			foreach (Component c in go.mComps.ToArray())
			{
				if (!go.activeInHierarchy) return;
				if (!c.mDestroyed) c.Activated();
			}
			foreach (Transform t in go.transform.mChildren.ToArray())
				if (t.gameObject.activeInHierarchy) Activate(t.gameObject);
		}

		static void Deactivate(GameObject go)
		{
			foreach (Component c in go.mComps.ToArray()) c.Deactivated();
			foreach (Transform t in go.transform.mChildren.ToArray())
				if (t.gameObject.mActiveSelf) Deactivate(t.gameObject);
		}

		internal static void DestroyLater(Object obj, float t)
		{
			if (!ReferenceEquals(obj, null)) sPending.Add((obj, sTime + t));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null) return;
			if (obj is GameObject go)
			{
				if (go.mTemplate)
				{
					Debug.LogError("Destroying assets is not permitted to avoid data loss.");
					return;
				}
				Transform p = go.transform.mParent;
				DestroyTree(go, go.activeInHierarchy);
				if (p != null) p.mChildren.Remove(go.transform);
			}
			else if (obj is Transform) Debug.LogError("Destroying the transform component is not permitted.");
			else if (obj is Component c)
			{
				if (c.gameObject.activeInHierarchy) c.Deactivated();
				c.Destroyed();
				c.mDestroyed = true;
				c.gameObject.mComps.Remove(c);
			}
			else obj.mDestroyed = true;
		}

		static void DestroyTree(GameObject go, bool active)
		{
			if (go.mDestroyed) return;
			foreach (Component c in go.mComps.ToArray())
			{
				if (active) c.Deactivated();
				c.Destroyed();
			}
			foreach (Transform t in go.transform.mChildren.ToArray()) DestroyTree(t.gameObject, active && t.gameObject.mActiveSelf);
			foreach (Component c in go.mComps) c.mDestroyed = true;
			go.mDestroyed = true;
			sObjects.Remove(go);
		}

		// 1 フレーム: Start, FixedUpdate, Update, コルーチン, LateUpdate, アニメーション, 破棄
		internal static void RunFrame()
		{
			Input.NextFrame();
			foreach (MonoBehaviour mb in Behaviours())
			{
				if (mb.mStarted || !mb.mAwoken || !Live(mb)) continue;
				mb.mStarted = true;
				Messages.Call(mb, "Start");
			}
			float fixedDelta = Time.fixedDeltaTime;
			sInFixed = true;
			while (sFixedTime + fixedDelta <= sTime + 1e-6)
			{
				sFixedTime += fixedDelta;
				Send("FixedUpdate");
				Physics.SendTriggers();
			}
			sInFixed = false;
			Send("Update");
			foreach (Coroutine c in sRoutines.ToArray())
			{
				if (c.mDone) continue;
				if (c.mOwner.mDestroyed || !c.mOwner.gameObject.activeInHierarchy) c.mDone = true;
				else if (c.Ready()) c.Step();
			}
			sRoutines.RemoveAll(c => c.mDone);
			Send("LateUpdate");
			// Animations advance after LateUpdate here, unlike Unity, which evaluates them before
			// LateUpdate.
			foreach (GameObject go in sObjects.ToArray())
				foreach (Component c in go.mComps.ToArray())
					if (c is Animation a && a.isActiveAndEnabled && !a.mDestroyed) a.Advance(Time.deltaTime);
			foreach (var p in sPending.ToArray())
			{
				if (p.time > sTime + 1e-6) continue;
				sPending.Remove(p);
				DestroyNow(p.obj);
			}
			if (sNextScene != null) SceneManagement.SceneManager.Switch();
			sFrame++;
			// Time moves by exactly one frame of the target rate (30 when it is 0 or below),
			// unlike Unity, which measures real elapsed time.
			sTime += 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30);
		}

		static bool Live(MonoBehaviour mb) { return mb.mEnabled && !mb.mDestroyed && mb.gameObject.activeInHierarchy; }

		static List<MonoBehaviour> Behaviours()
		{
			var l = new List<MonoBehaviour>();
			foreach (GameObject go in sObjects.ToArray())
				if (go.activeInHierarchy)
					foreach (Component c in go.mComps) if (c is MonoBehaviour mb) l.Add(mb);
			return l;
		}

		static void Send(string message)
		{
			foreach (MonoBehaviour mb in Behaviours())
				if (mb.mStarted && Live(mb)) Messages.Call(mb, message);
		}
	}
}
