// Stand-in for Unity's Instantiate, which cannot run here: copies a GameObject tree, its components and their serialized fields, pointing references into the source tree at the copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	static class Cloner
	{
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			// An Object that is neither a GameObject nor a Component is returned as it is, not
			// copied; Unity's Instantiate makes a copy of it.
			if (src == null) return original;
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<(Component, Component)>();
			GameObject root = CopyTree(src, null, map, pairs);
			root.name = src.name + "(Clone)";
			Func<object, object> remap = v => v != null && map.TryGetValue(v, out object m) ? m : v;
			foreach (var (from, to) in pairs)
			{
				CopyFields(from, to, remap, 0);
				to.CopyFrom(from);
			}
			root.transform.position = position ?? src.transform.position;
			root.transform.rotation = rotation ?? src.transform.rotation;
			root.transform.localScale = src.transform.lossyScale;
			if (root.activeInHierarchy) World.Activate(root);
			return (Object)remap(original);
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
		{
			var go = new GameObject(src.name, false);
			go.tag = src.tag;
			go.layer = src.layer;
			go.mActiveSelf = src.mActiveSelf;
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			if (parent != null)
			{
				go.transform.mParent = parent;
				parent.mChildren.Add(go.transform);
			}
			foreach (Component c in src.mComps)
			{
				if (c is Transform || c.mDestroyed) continue;
				Component n = New(go, c.GetType());
				if (c is Behaviour b) ((Behaviour)n).mEnabled = b.mEnabled;
				map[c] = n;
				pairs.Add((c, n));
			}
			foreach (Transform t in src.transform.mChildren) CopyTree(t.gameObject, go.transform, map, pairs);
			return go;
		}

		// コンポーネントを作るだけ (Awake は呼ばない)
		internal static Component New(GameObject go, Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.mGameObject = go;
			FillEmptyLists(c);
			go.mComps.Add(c);
			return c;
		}

		static readonly Assembly sStubs = typeof(Object).Assembly;

		internal static IEnumerable<FieldInfo> Fields(Type type)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (t.Assembly == sStubs || Serialized(f)) yield return f;
		}

		internal static bool Serialized(FieldInfo f)
		{
			return (f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute), false)) || f.IsDefined(typeof(SerializeField), true);
		}

		internal static void FillEmptyLists(Component c)
		{
			foreach (FieldInfo f in Fields(c.GetType()))
			{
				if (!Serialized(f) || f.GetValue(c) != null) continue;
				if (f.FieldType.IsArray) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
				else if (IsList(f.FieldType)) f.SetValue(c, Activator.CreateInstance(f.FieldType));
			}
		}

		static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

		static readonly MethodInfo sShallow = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		static bool Plain(Type t) { return t.IsPrimitive || t.IsEnum || t == typeof(string) || t.Assembly == sStubs; }

		// [Serializable] なゲームのクラスは Unity と同じく中身ごと写す
		static bool Deep(Type t) { return !Plain(t) && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System"); }

		static void CopyFields(object from, object to, Func<object, object> remap, int depth)
		{
			bool stub = from.GetType().Assembly == sStubs;
			foreach (FieldInfo f in Fields(from.GetType()))
			{
				if (f.IsInitOnly) continue;
				object v = f.GetValue(from);
				if (stub || v == null || v is Array || IsList(v.GetType()) || Plain(v.GetType()) || Deep(v.GetType()))
					f.SetValue(to, Copy(v, remap, depth));
			}
		}

		static object Copy(object v, Func<object, object> remap, int depth)
		{
			if (v is Object) return remap(v);
			if (v is Array a)
			{
				Array n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(Copy(a.GetValue(i), remap, depth), i);
				return n;
			}
			if (v != null && IsList(v.GetType()))
			{
				var n = (IList)Activator.CreateInstance(v.GetType());
				foreach (object x in (IList)v) n.Add(Copy(x, remap, depth));
				return n;
			}
			if (v == null || depth > 7 || !Deep(v.GetType())) return v;
			object c = sShallow.Invoke(v, null);
			CopyFields(v, c, remap, depth + 1);
			return c;
		}
	}
}
