// Stand-in for Unity's Component and Behaviour, which cannot run here: a part held by a GameObject.
namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject mGameObject;

		public GameObject gameObject { get { return mGameObject; } }
		public Transform transform { get { return mGameObject.transform; } }
		public override string name { get { return mGameObject.name; } set { mGameObject.name = value; } }
		public string tag { get { return mGameObject.tag; } set { mGameObject.tag = value; } }

		public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return mGameObject.GetComponentsInChildren<T>(includeInactive); }
		public void SendMessage(string methodName) { mGameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { mGameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { mGameObject.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { mGameObject.SendMessage(methodName, value, options); }

		// 有効になったとき (Awake / OnEnable は MonoBehaviour が受ける)
		internal virtual void Activated() { }
		internal virtual void Deactivated() { }
		internal virtual void Destroyed() { }
		internal virtual void CopyFrom(Component src) { }
	}

	public class Behaviour : Component
	{
		internal bool mEnabled = true;

		public bool enabled
		{
			get { return mEnabled; }
			set
			{
				if (mEnabled == value) return;
				mEnabled = value;
				if (mGameObject != null && mGameObject.activeInHierarchy) EnabledChanged();
			}
		}

		public bool isActiveAndEnabled { get { return mEnabled && mGameObject.activeInHierarchy; } }

		internal virtual void EnabledChanged() { }
	}
}
