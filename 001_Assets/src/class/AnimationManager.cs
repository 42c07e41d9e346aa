/*
 * Plays a clip's position curve as an offset from where an object stands. The clip runs on an
 * empty child, and a coroutine on Global.gi() writes the saved base plus the child's local
 * position onto the parent every frame. The dictionary marks which objects are playing and holds
 * their bases; stopping destroys the child, which ends the coroutine, and restores the base.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// アニメーション再生の補助
public static class AnimationManager
{
	const string cRelativeName = "OnceRelativeAnimation";

	// 再生中のオブジェクトと、再生前の位置
	static Dictionary<GameObject, Vector3> sBasePositions = new Dictionary<GameObject, Vector3>();

	// clipの位置カーブを今いる位置からのずれとして一度だけ再生し、終われば元の位置に戻す
	public static void PlayOnceRelativeAnimation(GameObject go, AnimationClip clip, bool isRestart = true, bool isLoop = false)
	{
		if (sBasePositions.ContainsKey(go))
		{
			if (!isRestart) return;
			// Stopping first restores the original position, so the new base is not taken
			// mid-animation.
			StopOnceRelativeAnimation(go);
		}
		// 子の空オブジェクトでclipを再生し、その位置をずれとして写す
		var relative = new GameObject(cRelativeName);
		relative.transform.parent = go.transform;
		SoldanexVec.LocalAllIdentity(relative.transform);
		clip.wrapMode = isLoop ? WrapMode.Loop : WrapMode.ClampForever;
		SoldanexAnim.PlayClip(relative, clip);
		sBasePositions[go] = go.transform.localPosition;
		Global.gi().StartCoroutine(TraceCR(go.transform, relative.transform, go.transform.localPosition));
		if (!isLoop)
		{
			Global.gi().WaitPlayOnceRelativeAnimation(go, relative.GetComponent<Animation>()[clip.name]);
		}
	}

	// 途中で止めて元の位置に戻す
	public static void StopOnceRelativeAnimation(GameObject go)
	{
		Vector3 basePos;
		if (!sBasePositions.TryGetValue(go, out basePos)) return;
		sBasePositions.Remove(go);
		Transform relative = go.transform.Find(cRelativeName);
		if (relative)
		{
			// Destroy is deferred, so the child is unparented first; this makes TraceCR's parent
			// check fail at once.
			relative.parent = null;
			Object.Destroy(relative.gameObject);
		}
		go.transform.localPosition = basePos;
	}

	private static IEnumerator TraceCR(Transform target, Transform relative, Vector3 basePos)
	{
		while (target && relative && relative.parent == target)
		{
			target.localPosition = basePos + relative.localPosition;
			yield return null;
		}
	}

	// pauseLevelより低いポーズ状態のフレームだけ数えて、seconds秒待つ
	public static IEnumerator WaitForSecondsByPauseLevel(float seconds, Global.ePauseState pauseLevel)
	{
		float time = 0f;
		while (time < seconds)
		{
			yield return null;
			// Time counts only on frames whose pause state is below pauseLevel, checked after each
			// yield.
			if (Global.gi().GetPauseState() < pauseLevel)
			{
				time += Time.deltaTime;
			}
		}
	}
}
