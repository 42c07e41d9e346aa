// Stand-in for Unity's Object, which cannot run here: plain C# objects kept in a list of the scene; destroyed ones compare equal to null.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		internal bool mDestroyed;
		string mName = "";

		public virtual string name { get { return mName; } set { mName = value ?? ""; } }

		/// <summary>
		/// Uses the runtime's identity hash, which two live objects can share, unlike Unity's
		/// instance IDs, which are unique per object.
		/// </summary>
		public int GetInstanceID() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.mDestroyed; }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public override bool Equals(object o) { return o is Object ob ? this == ob : (o == null && IsNull(this)); }

		public override int GetHashCode() { return GetInstanceID(); }

		public static void Destroy(Object obj, float t = 0f) { World.DestroyLater(obj, t); }

		public static void DestroyObject(Object obj, float t = 0f) { World.DestroyLater(obj, t); }

		public static void DestroyImmediate(Object obj) { World.DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.mDontDestroy = true;
		}

		public static Object Instantiate(Object original) { return Cloner.Clone(original, null, null); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Clone(original, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, null); }

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static Object[] FindObjectsOfType(Type type) { return FindObjectsOfType(type, false); }

		public static Object[] FindObjectsOfType(Type type, bool includeInactive)
		{
			var found = new List<Object>();
			foreach (GameObject go in World.sObjects.ToArray())
			{
				if (!go.activeInHierarchy && !includeInactive) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.mComps) if (type.IsInstanceOfType(c) && !c.mDestroyed) found.Add(c);
			}
			Array arr = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) arr.SetValue(found[i], i);
			return (Object[])arr;
		}

		public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object { return (T[])FindObjectsOfType(typeof(T), includeInactive); }
	}
}
