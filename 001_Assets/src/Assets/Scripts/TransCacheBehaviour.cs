/*
 * A base class whose overridable cache hook does nothing and returns false.
 */
using UnityEngine;

// [SerializeField]の参照をエディタでキャッシュする基底
public abstract class TransCacheBehaviour : MonoBehaviour
{
	public virtual bool InitCacheField()
	{
		return false;
	}
}
