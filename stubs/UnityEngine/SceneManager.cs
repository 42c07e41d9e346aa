// Stand-in for Unity's SceneManager, which cannot run here: the scenes are the editor's; a load destroys the old scene's objects and takes the new name.
namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		internal static string sActive = "";

		public static Scene GetActiveScene() { return new Scene { name = sActive }; }

		// フレームの終わりに切り替わる
		public static void LoadScene(string sceneName) { World.sNextScene = sceneName; }

		internal static void Switch()
		{
			string next = World.sNextScene;
			World.sNextScene = null;
			foreach (GameObject go in World.sObjects.ToArray())
				if (go.transform.mParent == null && !go.mDontDestroy) World.DestroyNow(go);
			sActive = next;
			Debug.Log("LoadScene: " + next);
		}
	}
}
