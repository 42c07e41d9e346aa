// Stand-in for Unity's GameObject, which cannot run here: a name, a tag, a layer, an active flag and a list of components.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> mComps = new List<Component>();
		internal bool mActiveSelf = true;
		internal bool mTemplate;
		internal bool mDontDestroy;
		Transform mTransform;

		/// <summary>
		/// Any tag string and any layer number are taken here; Unity throws for a tag that is not
		/// defined and rejects a layer outside 0 to 31.
		/// </summary>
		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false) { }

		internal GameObject(string name, bool template)
		{
			this.name = name;
			mTemplate = template;
			mTransform = new Transform();
			mTransform.mGameObject = this;
			mComps.Add(mTransform);
			if (!template) World.sObjects.Add(this);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return mTransform; } }
		public bool activeSelf { get { return mActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (mTemplate || mDestroyed) return false;
				for (Transform t = mTransform; t != null; t = t.mParent) if (!t.mGameObject.mActiveSelf) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (mActiveSelf == value) return;
			bool was = activeInHierarchy;
			mActiveSelf = value;
			World.ActiveChanged(this, was);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.mGameObject = this;
			Cloner.FillEmptyLists(c);
			mComps.Add(c);
			if (activeInHierarchy) c.Activated();
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in mComps) if (type.IsInstanceOfType(c) && !c.mDestroyed) return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			var l = new List<T>();
			foreach (Component c in mComps) if (c is T x && !c.mDestroyed) l.Add(x);
			return l.ToArray();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var l = new List<T>();
			Collect(mTransform, includeInactive, l);
			return l.ToArray();
		}

		static void Collect<T>(Transform t, bool inactive, List<T> l)
		{
			if (!inactive && !t.gameObject.activeInHierarchy && !t.gameObject.mTemplate) return;
			l.AddRange(t.gameObject.GetComponents<T>());
			foreach (Transform c in t.mChildren.ToArray()) Collect(c, inactive, l);
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool any = false;
			foreach (Component c in mComps.ToArray())
			{
				if (!(c is MonoBehaviour mb) || c.mDestroyed) continue;
				MethodInfo m = Messages.Find(c.GetType(), methodName, value != null);
				if (m == null) continue;
				any = true;
				ParameterInfo[] ps = m.GetParameters();
				object[] args = ps.Length == 0 ? null : new object[] { Messages.Convert(value, ps[0].ParameterType) };
				Messages.Invoke(mb, m, args);
			}
			if (!any && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			string[] parts = name.TrimStart('/').Split('/');
			foreach (GameObject go in World.sObjects)
			{
				if (go.name != parts[parts.Length - 1] || !go.activeInHierarchy) continue;
				Transform t = go.transform;
				bool ok = true;
				for (int i = parts.Length - 2; i >= 0 && ok; i--)
				{
					t = t.parent;
					ok = t != null && t.name == parts[i];
				}
				if (ok && (!name.StartsWith("/") || t.parent == null)) return go;
			}
			return null;
		}
	}
}
