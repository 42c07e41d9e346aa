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
			if (src == null) return original;
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<(Component, Component)>();
			GameObject root = CopyTree(src, null, map, pairs);
			root.name = src.name + "(Clone)";
			Func<object, object> remap = v => v != null && map.TryGetValue(v, out object m) ? m : v;
			foreach (var (from, to) in pairs)
			{
				CopyFields(from, to, remap);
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

		static void CopyFields(Component from, Component to, Func<object, object> remap)
		{
			bool stub = from.GetType().Assembly == sStubs;
			foreach (FieldInfo f in Fields(from.GetType()))
			{
				if (f.IsInitOnly) continue;
				object v = f.GetValue(from);
				Type ft = f.FieldType;
				if (v is Array a)
				{
					var n = Array.CreateInstance(ft.GetElementType() ?? typeof(object), a.Length);
					for (int i = 0; i < a.Length; i++) n.SetValue(remap(a.GetValue(i)), i);
					v = n;
				}
				else if (v != null && IsList(ft))
				{
					var n = (IList)Activator.CreateInstance(ft);
					foreach (object x in (IList)v) n.Add(remap(x));
					v = n;
				}
				else if (v == null || v is string || ft.IsValueType || v is Object) v = remap(v);
				else if (!stub && !ft.IsDefined(typeof(SerializableAttribute), false)) continue;
				f.SetValue(to, v);
			}
		}
	}
}
