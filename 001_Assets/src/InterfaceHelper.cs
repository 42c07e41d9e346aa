/*
 * Collects the scene's MonoBehaviours that implement T by casting each one with as, so T can be an
 * interface.
 */
using UnityEngine;
using System.Collections.Generic;

public static class InterfaceHelper
{
	// シーン中でTを実装しているコンポーネントを全て探す
	public static List<T> FindObjects<T>(bool includeInactive) where T : class
	{
		List<T> list = new List<T>();
		foreach (MonoBehaviour mb in Object.FindObjectsOfType<MonoBehaviour>(includeInactive))
		{
			T t = mb as T;
			if (t != null)
			{
				list.Add(t);
			}
		}
		return list;
	}
}
