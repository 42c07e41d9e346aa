using UnityEngine;
using System.Collections.Generic;

// 使い回すエフェクト。パーティクルが止まったらプールに戻る(非アクティブになる)
public class EffectCached : MonoBehaviour
{
	/// <summary>
	/// Keyed by the prefab passed to Create; the copies stay listed while they are inactive.
	/// </summary>
	static Dictionary<GameObject, List<EffectCached>> sPool = new Dictionary<GameObject, List<EffectCached>>();

	ParticleSystem mParticle;
	Transform mTraceTarget;
	bool mIsTraceRotation;

	// プールの空きを使うか、無ければ複製する
	public static EffectCached Create(GameObject origin)
	{
		List<EffectCached> pool;
		if (!sPool.TryGetValue(origin, out pool))
		{
			pool = new List<EffectCached>();
			sPool[origin] = pool;
		}
		// Skips entries destroyed elsewhere, which compare false, and ones still active.
		EffectCached effect = pool.Find(x => x && !x.gameObject.activeSelf);
		if (!effect)
		{
			var go = Instantiate(origin);
			effect = go.GetComponent<EffectCached>();
			if (!effect) effect = go.AddComponent<EffectCached>();
			effect.mParticle = go.GetComponent<ParticleSystem>();
			pool.Add(effect);
		}
		// A reused effect stops following its previous target.
		effect.mTraceTarget = null;
		effect.gameObject.SetActive(true);
		if (effect.mParticle) effect.mParticle.Play();
		return effect;
	}

	// シーン切り替え前に全部捨てる
	public static void ClearPool()
	{
		foreach (var pool in sPool.Values)
		{
			foreach (var effect in pool)
			{
				if (effect) Destroy(effect.gameObject);
			}
		}
		sPool.Clear();
	}

	// targetについていく。isTraceRotationなら向きも
	public void SetTraceTransform(Transform target, bool isTraceRotation)
	{
		mTraceTarget = target;
		mIsTraceRotation = isTraceRotation;
	}

	void Update()
	{
		if (mTraceTarget)
		{
			transform.position = mTraceTarget.position;
			if (mIsTraceRotation) transform.rotation = mTraceTarget.rotation;
		}
		// Going inactive puts it back in the pool; without a ParticleSystem it never does this
		// itself.
		if (mParticle && mParticle.isStopped)
		{
			gameObject.SetActive(false);
		}
	}
}
