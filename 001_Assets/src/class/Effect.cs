/*
 * SetLifeCount(n) destroys the object on the nth Update after it; a count of zero never destroys
 * it.
 */
using UnityEngine;

// 指定フレーム後に消えるエフェクト
public class Effect : MonoBehaviour
{
	int mLifeCount;

	public void SetLifeCount(int frames)
	{
		mLifeCount = frames;
	}

	void Update()
	{
		if (mLifeCount > 0 && --mLifeCount == 0)
		{
			Destroy(gameObject);
		}
	}
}
