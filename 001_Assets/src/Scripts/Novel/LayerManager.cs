/*
 * Drives the novel engine's image layers: each numbered layer (base and back map to -1) keeps a
 * current image and an incoming one in an SLayer held in mLayers. doImage instantiates the image
 * prefab under NovelPanel at alpha 0 and sets a frame counter. Update then steps that counter once
 * per frame to cross-fade or fade out, destroying replaced images as it goes. doFreeimage starts a
 * fade-out, doLayopt changes brightness and alpha at once or by tween, and doMoveanim hands motion
 * animations to the layer or to the back panels. A counter above zero means a cross-fade is
 * running, below zero a fade-out, and zero an idle layer.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LayerManager : MonoBehaviour
{
	/// <summary>
	/// Sentinel meaning an option was not given; the tag handlers start their options at this value
	/// and replace it later with an inherited or default value.
	/// </summary>
	private const int	SHITEI_N		  	= -99999;
	private const int	FADE				= 1;
	/// <summary>
	/// Default length, in Update calls, of a non-alpha transition; alpha fades default to FADE, a
	/// single call.
	/// </summary>
	private const int	FADE_DEFAULT_NONALPHA = 8;

	public enum eFadeType
	{
		eAlpha = 0,
		eLeft,
		eRight,
		eUp,
		eDown,
	}
	
		/// <summary>
		/// Any string other than the five names returns the sentinel, so the caller falls back to
		/// the layer's stored or default fade type.
		/// </summary>
		private int strToFadeType(string str)
		{
				if(str == "alpha")
						return (int)eFadeType.eAlpha;
				else if(str == "left")
						return (int)eFadeType.eLeft;
				else if(str == "right")
						return (int)eFadeType.eRight;	
				else if(str == "up")
						return (int)eFadeType.eUp;
				else if(str == "down")
						return (int)eFadeType.eDown;
		
				return SHITEI_N;
		}

	/// <summary>
	/// Layer number to its state; an entry exists from the first image on that layer until its
	/// fade-out finishes or freeimage finds it empty.
	/// </summary>
	private Dictionary<int, SLayer> mLayers = new Dictionary<int, SLayer>();

	void Update()
	{
		// Finished layers are collected here and removed after the loop, because removing from
		// mLayers while enumerating it would throw.
		Dictionary<int, SLayer> destroyLayers = new Dictionary<int, SLayer>();
		foreach(var val in mLayers)
		{
			SLayer l = val.Value;
			
			if(l.count < 0)
			{
					// フェードアウト中
				-- l.count;
				if( l.count <= -l.transitionTime )
					destroyLayers.Add(val.Key, val.Value);
				else
				{
					// The fade-out runs from count -1 to -transitionTime; with alpha 255 and
					// transitionTime 10, count -2 gives 255*8/10 = 204 in integer math, and at -10
					// the layer is queued for removal.
					int alpha = l.alpha * (l.count + l.transitionTime) / l.transitionTime;
					l.layer.alpha = Util.Normal(alpha);
				}
			}
			else if(l.count > 0)
			{
					// 現在画像切り替え中
				-- l.count;
					// The incoming image rises while the current one falls in step; with alpha 255
					// and transitionTime 4, count 3 gives next 63 and current 191, and with
					// transitionTime 1 the swap finishes in one frame.
					int alpha = l.alpha * (-l.count + l.transitionTime) / l.transitionTime;
					l.next.alpha = Util.Normal(alpha);
				alpha = l.alpha * l.count / l.transitionTime;
					if(l.layer)
					{
						l.layer.alpha = Util.Normal(alpha);
					}
				if( l.count == 0 )
				{
						// 次の画像の切り替え後
						if(l.layer)
						{
							// The UITexture sits on a child of the instantiated prefab, so
							// destroying the parent removes the whole instance.
							Destroy ( l.layer.transform.parent.gameObject );	// 古い画像の後処理
						}
	
						// The incoming image becomes current and next is cleared, leaving the
						// layer idle at count 0.
						l.layer = l.next;
						l.next = null;
				}
			}
		}
			// フェードアウト後は消去
		foreach(var val in destroyLayers)
		{
				if(val.Value.layer)
				{
					Destroy ( val.Value.layer.transform.parent.gameObject );	// 古い画像の後処理
				}
				if(val.Value.next)
				{
					Destroy ( val.Value.next.transform.parent.gameObject );	// 古い画像の後処理
				}
	
			mLayers.Remove ( val.Key );
		}
	}

		/// <summary>
		/// Destroys the prefab instance of every image still held by any layer when this component
		/// is destroyed.
		/// </summary>
		public void OnDestroy()
		{
			foreach(var val in mLayers)
			{
				if(val.Value.layer)
				{
					Destroy ( val.Value.layer.transform.parent.gameObject );	// 古い画像の後処理
				}
				if(val.Value.next)
				{
					Destroy ( val.Value.next.transform.parent.gameObject );	// 古い画像の後処理
				}
			}
		}

	/// <summary>
	/// [image]タグの実装
	/// layerを指定し、指定レイヤーに画像を表示
	/// </summary>
	/// <param name='attributes'>
	/// Attributes.
	/// </param>
	public void doImage(Dictionary<string, string> attributes)
	{
		// Options start as the sentinel so later code can tell which were given; int.Parse throws
		// on non-numeric values.
		int left = SHITEI_N;
		int top = SHITEI_N;
		int x = SHITEI_N;
		int y = SHITEI_N;
		string storage = string.Empty;
		int layer = SHITEI_N;
		// depth is never read from the attributes; it comes from the current image or from the
		// layer number further down.
		float depth = SHITEI_N;  
		int transitionTime = SHITEI_N;
		int fadeType = SHITEI_N;
		bool flipLeftRight = false;
		bool flipUpDown = false;
		int alpha = SHITEI_N;
		int bright = SHITEI_N;
		int fadeDistance = SHITEI_N;
			
			foreach(var val in attributes)
			{
				if(val.Key == "top"){
					top = int.Parse(val.Value);
				}else if(val.Key == "left"){
					left = int.Parse(val.Value);
				}else if(val.Key == "x"){
					x = int.Parse(val.Value);
				}else if(val.Key == "y"){
					y = int.Parse(val.Value);
				}else if(val.Key == "pos"){
					
					// Preset positions for pos; an unknown name leaves x and y unchanged.
					var posData = new Dictionary<string, Vector2>(){
						{"left",new Vector2(200,300)},
						{"left_center",new Vector2(300,300)},
						{"center",new Vector2(400,300)},
						{"right_center",new Vector2(500,300)},
						{"right",new Vector2(600,300)}
					};
					
					if(posData.ContainsKey(val.Value))
					{
						var vec = posData[val.Value];
						
						x = (int)vec.x;
						y = (int)vec.y;
					}
				}else if(val.Key == "storage"){
					storage = val.Value;
				}else if(val.Key == "layer"){
					if(val.Value == "base" || val.Value == "back")
						layer = -1;
					else
						layer = int.Parse(val.Value);
				}else if(val.Key == "time"){
					// time and fadetime set the same value, so if both are given, whichever the
					// loop reaches last wins.
					transitionTime = int.Parse(val.Value);
				}else if(val.Key == "fadetime"){
					transitionTime = int.Parse(val.Value);
				}else if(val.Key == "fadetype"){
					fadeType = strToFadeType(val.Value);
				}else if(val.Key == "fadedistance"){
					fadeDistance = int.Parse(val.Value);
				}else if(val.Key == "fliplr"){
					flipLeftRight = (val.Value == "true") ? true : false;
				}else if(val.Key == "flipud"){
					flipUpDown = (val.Value == "true") ? true : false;
				}else if(val.Key == "alpha"){
					alpha = int.Parse(val.Value);
				}else if(val.Key == "bright"){
					bright = int.Parse(val.Value);
				}
			}
			
		// A layer that already holds an image inherits its unset options from that image, using
		// the current one or, failing that, the incoming one.
		if(mLayers.ContainsKey(layer) && (mLayers[layer].layer || mLayers[layer].next))
		{
				UITexture tex = mLayers[layer].layer;
				if(!tex)
					tex = mLayers[layer].next;
				
				// left gives the left edge and becomes a center x using the width of the image
				// already on the layer, e.g. left 100 with width 200 gives x 200; in this branch
				// left overrides x.
				if(left == SHITEI_N && x == SHITEI_N){
					Vector3 local = tex.transform.localPosition;
					x = (int)local.x;
				}
				else if(left != SHITEI_N)
					x = left + tex.mainTexture.width / 2;
				
				if(top == SHITEI_N && y == SHITEI_N){
					Vector3 local = tex.transform.localPosition;
					y = (int)local.y;
				}
				else if(top != SHITEI_N)
					y = top + tex.mainTexture.height / 2;
				
				if(depth == SHITEI_N)
					depth = (int)tex.transform.localPosition.z;
				
				if(transitionTime == SHITEI_N)
					transitionTime = mLayers[layer].transitionTime;
				if(fadeType == SHITEI_N)
					fadeType = mLayers[layer].fadeType;
				if(fadeDistance == SHITEI_N)
					fadeDistance = mLayers[layer].fadeDistance;
				if(alpha == SHITEI_N)
					alpha = mLayers[layer].alpha;
				if(bright == SHITEI_N)
					bright = Util.InvNormal(tex.color.grayscale);
		}
		else
		{
					// On a new layer the texture must load from Resources or the tag does nothing,
					// and the texture's own size turns left and top into a center.
					var tex = Resources.Load(storage, typeof(Texture2D)) as Texture2D;

				if(!tex)
					return;
				
				int width = tex.width;
				int height = tex.height;
					
				// Here an explicit x wins over left, and with neither given the image is centered
				// at 400,300.
				if(x == SHITEI_N && left != SHITEI_N)
					x = left + width / 2;
				else if(x == SHITEI_N)
					x = 400;
			
				if(y == SHITEI_N && top != SHITEI_N)
					y = top + height / 2;
				else if(y == SHITEI_N)
					y = 300;
					
				// Depth is the layer number with its sign flipped, so layer 2 gets z -2 and the
				// base layer gets z 1.
				if(depth == SHITEI_N)
					depth = -layer;
			
				if(fadeType == SHITEI_N)
					fadeType = (int)eFadeType.eAlpha;
				
				if(transitionTime == SHITEI_N)
				{
					if( fadeType == (int)eFadeType.eAlpha )
						transitionTime = FADE;
					else
						transitionTime = FADE_DEFAULT_NONALPHA;
				}

				if(alpha == SHITEI_N)
					alpha = 255;

				if(bright == SHITEI_N)
					bright = 255;

				// Default slide distance is 600 for up and down and 800 otherwise.
				if(fadeDistance == SHITEI_N)
				{
					if(fadeType == (int)eFadeType.eUp || fadeType == (int)eFadeType.eDown)
						fadeDistance = 600;
					else
						fadeDistance = 800;
				}
		}
		// Update divides by transitionTime and reads a negative counter as a fade-out, so values
		// below one are raised to one.
		if(transitionTime < FADE)
			transitionTime = FADE;	// 0 では切り替わらないので 1フレームで切り替える
		
			var obj = GameObject.Instantiate(Resources.Load("Prefab/UI/NovelEngine/NovelUITexture"), Vector3.zero, Quaternion.identity) as GameObject;
			// The prefab is placed under the NovelPanel object and its scale is reset before the
			// child texture is set up.
			Util.SetParentWithLocal(obj, GameObject.Find("NovelPanel"));
			obj.transform.localScale = Vector3.one;
		
			UITexture o = obj.transform.FindChild("UITexture").GetComponent<UITexture>();
			o.mainTexture = Resources.Load(storage, typeof(Texture2D)) as Texture2D;
			o.transform.localPosition = new Vector3(x, y, depth);
			// The child is scaled to the texture's pixel size.
			o.transform.localScale = new Vector3(o.mainTexture.width , o.mainTexture.height,1);
						
			// Reports the new image's storage to the NovelEngine component on this object's
			// parent.
			transform.parent.GetComponent<NovelEngine>().SetNextImageStorage( storage );
			
			if(flipLeftRight)
		{
					// 上下・左右反転
			if(flipUpDown)
			{
				// A UV rect starting at 1 with height -1 samples the texture upside down, and the
				// 180 degree turn about Y mirrors it left to right.
				o.uvRect = new Rect(0,1,1,-1);
			    o.transform.localRotation = Quaternion.Euler(0.0f ,180.0f ,0.0f);
			}
			else
			{
				o.uvRect = new Rect(0,0,1,1);
				o.transform.localRotation = Quaternion.Euler(0.0f ,180.0f ,0.0f);
			}
		}
			else
			{
					// 上下反転
			if( flipUpDown )
			{
				o.uvRect = new Rect(0,1,1,-1);
				o.transform.localRotation = Quaternion.identity;
			}
			else
			{
				o.uvRect = new Rect(0,0,1,1);
				o.transform.localRotation = Quaternion.identity;
			}
		}
			
			o.color = SoldanexColor.Gray(Util.Normal(bright));
			// The new image starts invisible, and Update raises it toward the layer alpha over the
			// transition.
			o.alpha = 0;
			
			if(mLayers.ContainsKey(layer))
			{
				// SLayerが存在する
				if(mLayers[layer].next){
					// If an earlier image call is still cross-fading, its old image is destroyed
					// and its incoming one is promoted at once, so only the two most recent images
					// remain.
					if(mLayers[layer].layer)
						Destroy ( mLayers[layer].layer.transform.parent.gameObject );// 事前に次レイヤー画像がある場合（連続image処理）
					mLayers[layer].layer = mLayers[layer].next;
				}
				mLayers[layer].next = o;
				mLayers[layer].fadeType = fadeType;
				mLayers[layer].transitionTime = transitionTime;
				mLayers[layer].alpha = alpha;
				mLayers[layer].fadeDistance = fadeDistance;
				// Setting count to the transition length starts the cross-fade that Update counts
				// down.
				mLayers[layer].count = transitionTime;
				mLayers[layer].changeToNext(transitionTime);
			}
			else
			{
				//初期化
				var s = new SLayer();
				// On the first image of a layer there is no current image, so Update only fades
				// next in and then promotes it.
				s.next = o;
				s.count = transitionTime;
				s.fadeType = fadeType;
				s.transitionTime = transitionTime;
				s.fadeDistance = fadeDistance;
				s.changeToNext(transitionTime);
				s.alpha = alpha;
				mLayers.Add(layer, s);  
			}
	}

		/// <summary>
		/// [freeimage]タグの実装
	/// 指定レイヤーの画像をフェードアウトして消去する
		/// </summary>
		/// <param name='attributes'>
		/// Attributes.
		/// </param>
	public void doFreeimage(Dictionary<string, string> attributes)
	{
		// Unlike image, a missing layer attribute targets layer 0; any fade options given
		// overwrite the layer's stored ones before the fade-out starts.
		int time = SHITEI_N;
		int layer = 0;
		int fadeType = SHITEI_N;
		int fadeDistance = SHITEI_N;
		foreach(var val in attributes)
		{
			if(val.Key == "layer"){
					if(val.Value == "base" || val.Value == "back")
						layer = -1;
					else
						layer = int.Parse(val.Value);
			}else if(val.Key == "time"){
				time = int.Parse(val.Value);
			}else if(val.Key == "fadetime"){
				time = int.Parse(val.Value);
			}else if(val.Key == "fadetype"){
				fadeType = strToFadeType(val.Value);
			}else if(val.Key == "fadedistance"){
				fadeDistance = int.Parse(val.Value);
			}
		}
	
		if(mLayers.ContainsKey(layer))
		{
			if(fadeType != SHITEI_N)
				mLayers[layer].fadeType = fadeType;
			if(time != SHITEI_N)
			mLayers[layer].transitionTime = time;
			if(fadeDistance != SHITEI_N)
				mLayers[layer].fadeDistance = fadeDistance;
			
				// A pending cross-fade is cut short: the current image is destroyed, and the
				// incoming one is the image that fades out.
				if(mLayers[layer].next)
				{
					if(mLayers[layer].layer)
					{
						DestroyObject(mLayers[layer].layer.transform.parent.gameObject);
					}
					mLayers[layer].layer = mLayers[layer].next;
				}
			// With nothing left to fade, the entry is dropped at once.
			if( mLayers[layer].layer == null )
			{
				mLayers.Remove ( layer );
				return;
			}
			mLayers[layer].changeToNext(mLayers[layer].transitionTime);
			// A negative count hands the layer to Update's fade-out branch; with transitionTime 1
			// the next Update removes it.
			mLayers[layer].count = -1;    // フェードアウト開始
		}
	}

		/// <summary>
		/// Layers the opt.
		/// </summary>
		/// <param name='attributes'>
		/// Attributes.
		/// </param>
		public void doLayopt(Dictionary<string, string> attributes)
		{
			// A missing layer means layer 0 and a missing time means an immediate change;
			// brightness and alpha are applied to both the current and the incoming image.
			int layer = 0;
			int time = 0;
			foreach(var val in attributes)
			{
				if(val.Key == "layer"){
					if(val.Value == "base" || val.Value == "back")
						layer = -1;
					else
						layer = int.Parse(val.Value);
				}else if(val.Key == "time"){
					time = int.Parse(val.Value);
				}
			}
			
			if(!mLayers.ContainsKey(layer))
				return;
			
			var l = mLayers[layer];
			
			if( time <= 0)
			{
				if( l.layer != null )
				{
					if(attributes.ContainsKey("bright"))
					{
						// Brightness becomes a gray tint, passed to
						// SoldanexColor.GetColorWithAlpha together with the image's current color.
						l.layer.color = SoldanexColor.GetColorWithAlpha(SoldanexColor.Gray(Util.Normal(int.Parse(attributes["bright"]))), l.layer.color);
					}
					if(attributes.ContainsKey("alpha"))
					{
						// The new alpha is also stored on the layer, because Update scales every
						// later fade and cross-fade by l.alpha.
						l.alpha = int.Parse(attributes["alpha"]);
						l.layer.color = new Color(l.layer.color.r, l.layer.color.g, l.layer.color.b, (Util.Normal(l.alpha)));
					}
				}
				if( l.next != null )
				{
					if(attributes.ContainsKey("bright"))
					{
						l.next.color = SoldanexColor.GetColorWithAlpha(SoldanexColor.Gray(Util.Normal(int.Parse(attributes["bright"]))), l.next.color);
					}
					if(attributes.ContainsKey("alpha"))
					{
						l.alpha = int.Parse(attributes["alpha"]);
						l.next.color = new Color(l.next.color.r, l.next.color.g, l.next.color.b, (Util.Normal(l.alpha)));
					}
				}
			}
			else
			{
				if( l.layer != null )
				{
					if(attributes.ContainsKey("bright"))
					{
						Color c = SoldanexColor.Gray(Util.Normal(int.Parse(attributes["bright"])));
						// Copying the current alpha into the target color keeps the color tween
						// from changing opacity.
						c.a = l.layer.alpha;
						// The tween duration is time converted with Util.Sec.
						TweenColor.Begin(l.layer.gameObject, Util.Sec(time), c);
					}
					if(attributes.ContainsKey("alpha"))
					{
						l.alpha = int.Parse(attributes["alpha"]);
						TweenAlpha.Begin(l.layer.gameObject, Util.Sec(time), Util.Normal(l.alpha));
					}
				}
				if( l.next != null )
				{
					if(attributes.ContainsKey("bright"))
					{
						Color c = SoldanexColor.Gray(Util.Normal(int.Parse(attributes["bright"])));
						c.a = l.next.alpha;
						TweenColor.Begin(l.next.gameObject, Util.Sec(time), c);
					}
					if(attributes.ContainsKey("alpha"))
					{
						l.alpha = int.Parse(attributes["alpha"]);
						TweenAlpha.Begin(l.next.gameObject, Util.Sec(time), Util.Normal(l.alpha));
					}
				}
			}
		}
			
		/// <summary>
		/// Moveanim the specified attributes.
		/// </summary>
		/// <param name='attributes'>
		/// Attributes.
		/// </param>
		public void doMoveanim(Dictionary<string, string> attributes)
		{
			// A layer value that TryParse cannot read leaves layer at 0.
			int layer = 0;
			foreach(var val in attributes)
			{
				if(val.Key == "layer"){
					if(val.Value == "base" || val.Value == "back")
						layer = -1;
					else
					{
						int.TryParse(val.Value, out layer);
					}
				}
			}
			
			if(mLayers.ContainsKey(layer))
			{
				var l = mLayers[layer];
				
				// Only a layer with a current image receives the animation; a layer holding only
				// an incoming image is skipped.
				if( l.layer )
				{
					l.setMoveanim(attributes);
				}
			}
			if(layer == -1)
			{
				// For the base layer, the animation is also passed to targets outside the engine;
				// this overwrites the caller's layer attribute, which holds SceneCamera
				// afterwards.
				attributes["layer"] = "PanelBack";
				doMoveanimOutOfNovelEngine(attributes);
				attributes["layer"] = "SceneCamera";
				doMoveanimOutOfNovelEngine(attributes);
			}
		}
		
		//対象レイヤがNovelEngineでない場合始動させる
		private void doMoveanimOutOfNovelEngine(Dictionary<string, string> attributes)
		{
			var layerName = "";
			foreach(var val in attributes)
			{
				if(val.Key == "layer"){
						layerName = val.Value;
				}
			}
			
			if(layerName == "PanelBack")
			{	
			// The clip is played relative to the Back child of every NGUIPanelManager in the
			// scene; if getMoveanimClip returns no clip, nothing happens.
			AnimationClip anim = SLayer.getMoveanimClip(attributes);
			if(anim)
			{
				NGUIPanelManager[] panels = (NGUIPanelManager[])GameObject.FindObjectsOfType(typeof(NGUIPanelManager));
				foreach(var item in panels)
				{
					Transform back = item.transform.FindChild("Back");
					if(back)
					{
						AnimationManager.PlayOnceRelativeAnimation(back.gameObject, anim, true, false);
					}
				}
			}
			}
		}

		/// <summary>
		/// Applies the moveanim clip to camera.
		/// </summary>
		/// <returns>
		/// The moveanim clip to camera.
		/// </returns>
		/// <param name='camera'>
		/// Camera.
		/// </param>
		/// <param name='clip'>
		/// Clip.
		/// </param>
		public IEnumerator ApplyMoveanimClipToCamera(GameObject camera, AnimationClip clip)
		{
			//対象カメラをxとyの組み合わせのみとして
			//xyスキャンのリニア階調として取り扱い
			
			var dummy = new GameObject();
			// A throwaway object at the origin plays the clip, and its animated position is read
			// each frame as an offset instead of moving the camera.
			dummy.transform.position = Vector3.zero;
			dummy.transform.rotation = Quaternion.identity;
			dummy.transform.localScale = Vector3.one;
			
			SoldanexAnim.PlayClip(dummy, clip, PlayMode.StopAll);
			var trueEuler = camera.transform.localRotation.eulerAngles;
			// The loop expects an Animation component on dummy once PlayClip has run.
			while(dummy.GetComponent<Animation>().isPlaying)
			{
				Vector3 movement = dummy.transform.localPosition;
				// Position y becomes pitch and x becomes yaw, divided by 5: a dummy at x 10, y 5
				// adds 1 degree of pitch and 2 of yaw to the starting rotation.
				Vector3 relEuler = new Vector3(movement.y, dummy.transform.localPosition.x, 0);
				camera.transform.localRotation = Quaternion.Euler(trueEuler + relEuler/5);	// 抑えめに
				yield return new WaitForEndOfFrame();
			}
			//最終調整
			camera.transform.localRotation = Quaternion.Euler(trueEuler);
			// The starting rotation restored just above keeps the offsets from accumulating; the
			// dummy is then removed.
			Destroy(dummy);
		}
		
}
