/*
 * Spawns effect objects from prefabs or textures, either in world space or parented under the
 * novel panel for 2D display. A lazily created singleton owns its own host object, so delayed
 * shots can run as coroutines on it. The 2D variants go through Shot2D, which reparents the
 * instance while keeping the prefab's scale. The texture and label variants then fill in a child
 * UI component and, for a positive life, add an Effect and send it SetLifeCount.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EffectManager : MonoBehaviour {

	static  EffectManager	instance;
	static  GameObject		container;

	private Dictionary<string, List<GameObject> >		mCachedEffect;

	public static EffectManager gi()
	{
		// Unity's overloaded bool test also treats a destroyed instance as missing, so a new host
		// object is created in that case.
		if (!instance) {
			container = new GameObject ();
			container.name = "EffectManager";
			instance = container.AddComponent<EffectManager>();
		}
		return instance;
	}

	public IEnumerator ShotCR(GameObject origin,Vector3 pos,Quaternion rot,float delay,Global.ePauseState pauseLevel)
	{
		if (delay > 0.0f) {
			// A zero or negative delay skips the wait, so the effect spawns as soon as the
			// coroutine starts.
			yield return StartCoroutine( AnimationManager.WaitForSecondsByPauseLevel(delay,pauseLevel) );
		}
		Shot (origin, pos, rot);
	}

	public void Shot(GameObject origin,Vector3 pos,Quaternion rot,float delay,Global.ePauseState pauseLevel)
	{
		// Unlike the three-argument overload, this one gives the caller no reference to the
		// spawned object.
		StartCoroutine(ShotCR(origin,pos,rot,delay,pauseLevel));
	}
	public GameObject Shot(GameObject origin,Vector3 pos,Quaternion rot)
	{
		GameObject effect = (GameObject)Instantiate(origin,pos,rot);
		effect.SetActive( true );
		return effect;
	}

	public EffectCached ShotCached(GameObject origin,Vector3 pos,Quaternion rot)
	{
		EffectCached effect = EffectCached.Create (origin);
		effect.transform.position = pos;
		effect.transform.rotation = rot;
		return effect;
	}
	public void ClearEffectCache()
	{
		EffectCached.ClearPool ();
	}

	public GameObject Shot2D(GameObject origin,Vector3 pos)
	{
		GameObject effect = (GameObject)Instantiate(origin,pos, Quaternion.identity);
		if( !effect.activeSelf ) {
			effect.SetActive(true);
		}

		// The scale is read before reparenting and written back afterwards, so the prefab's own
		// localScale survives the parent change.
		Vector3 scale = effect.transform.localScale;
		effect.transform.parent = Global.gi().GetNovelPanel();
		// The same pos is reused as a position relative to the panel.
		effect.transform.localPosition = pos;
		effect.transform.localRotation = Quaternion.identity;
		effect.transform.localScale = scale;
		return effect;
	}

	// Texture2D から生成
	public GameObject Set2DByTexture(Texture2D tex,Vector3 pos,float scale=1.0f)
	{
		GameObject root = (GameObject)Instantiate( Resources.Load( "Prefab/UI/UITexture" ) );
		Transform panel = Global.gi().GetNovelPanel();
		
		UITexture texture = root.GetComponent<UITexture>();
		texture.mainTexture = tex;
		root.transform.parent = panel;
		root.transform.localPosition = pos;
		root.transform.localRotation = Quaternion.identity;
		// The size comes from the texture's pixel dimensions, e.g. 256x128 with scale 0.5 gives
		// 128x64.
		root.transform.localScale = new Vector3( tex.width * scale, tex.height * scale, 1 );
		return root;
	}
	// Texture2D から生成
	public GameObject Shot2DByTexture(Texture2D tex,Vector3 pos,int life )
	{
		GameObject effect = Shot2D(Resources.Load<GameObject>("Prefab/Effect/TextureEffect"), pos);
		GameObject texture = effect.transform.Find("Texture").gameObject;
		texture.GetComponent<UITexture>().mainTexture = tex;
		texture.transform.localScale = new Vector3( tex.width, tex.height, 1 );
		
		// A life of zero or less leaves the effect without an Effect component.
		if( life > 0 )
		{
			effect.AddComponent<Effect>();
			effect.SendMessage( "SetLifeCount", life ); 
			
		}
		return effect;
	}
	
	// Label から生成
	public GameObject Shot2DLabel(string str,Vector3 pos,int life = -1,float size = 20)
	{
		GameObject effect = Shot2D(Resources.Load<GameObject>("Prefab/Effect/LabelEffect"), pos);
		GameObject label = effect.transform.FindChild("Label").gameObject;
		label.GetComponent<UILabel>().text = str;
		
		if( life > 0 )
		{
			effect.AddComponent<Effect>();
			effect.SendMessage( "SetLifeCount", life ); 
			
		}
		return effect;
	}

	// Label から生成
	public GameObject Shot3DLabel(string str,Vector3 pos,Quaternion rot,int life = -1)
	{
		// Built with Shot rather than Shot2D, so the label stays in world space with no parent.
		GameObject effect = Shot(Resources.Load<GameObject>("Prefab/Effect/LabelEffect"), pos, rot);
		GameObject label = effect.transform.FindChild("Label").gameObject;
		label.GetComponent<UILabel>().text = str;
		
		if( life > 0 )
		{
			effect.AddComponent<Effect>();
			effect.SendMessage( "SetLifeCount", life ); 
		}
		return effect;
	}

}
