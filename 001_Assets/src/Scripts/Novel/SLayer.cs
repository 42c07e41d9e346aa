/*
 * Holds one novel display layer: its current texture, an incoming texture, and settings for
 * transitions and alpha. changeToNext slides both textures by fadeDistance in the fade direction.
 * setMoveanim applies an alpha change and a one-off relative motion built from string attributes.
 * getMoveanimClip turns a "bound" or "quake" command into a legacy clip over localPosition, with
 * frame counts passed through Util.Sec.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SLayer
{
	public UITexture layer;

	public UITexture next;

	public int count;

	public int transitionTime;

	public int fadeType;

	public int fadeDistance;

	public int alpha;

	public SLayer()
	{
		this.fadeType = (int)LayerManager.eFadeType.eAlpha;
		this.next = null;
		this.alpha = 255;
	}

	public void changeToNext(int time)
	{
		// Alpha fades involve no movement here; only the directional fade types slide the
		// textures.
		if (this.fadeType != (int)LayerManager.eFadeType.eAlpha)
		{
			Vector2 offset = Vector2.zero;
			switch (this.fadeType)
			{
			case (int)LayerManager.eFadeType.eLeft:
				offset = new Vector2(-(float)this.fadeDistance, 0f);
				break;
			case (int)LayerManager.eFadeType.eRight:
				offset = new Vector2((float)this.fadeDistance, 0f);
				break;
			case (int)LayerManager.eFadeType.eUp:
				offset = new Vector2(0f, -(float)this.fadeDistance);
				break;
			case (int)LayerManager.eFadeType.eDown:
				offset = new Vector2(0f, (float)this.fadeDistance);
				break;
			}
			if (this.next)
			{
				// The incoming texture jumps by the offset and animates back to where it was,
				// while the current layer moves by the same offset. For example, with eLeft at
				// distance 100, next starts 100 units left and slides back, and layer slides 100
				// units left.
				UITexture nextTexture = this.next;
				Vector3 localPosition = nextTexture.transform.localPosition;
				nextTexture.transform.localPosition = localPosition + SoldanexVec.V3(offset);
				SoldanexAnim.SetNextPos(this.next.gameObject, localPosition, Util.Sec(time));
			}
			if (this.layer)
			{
				SoldanexAnim.SetNextPos(this.layer.gameObject, this.layer.transform.localPosition + SoldanexVec.V3(offset), Util.Sec(time));
			}
		}
	}

	public void setMoveanim(Dictionary<string, string> attributes)
	{
		if (attributes.ContainsKey("alpha"))
		{
			int alphaValue = int.Parse(attributes["alpha"]);
			int time = 1;
			if (attributes.ContainsKey("time"))
			{
				time = int.Parse(attributes["time"]);
			}
			// A time of 1 or less, which is the default when the attribute is absent, sets alpha
			// at once instead of tweening.
			if (time > 1)
			{
				TweenAlpha.Begin(this.layer.gameObject, Util.Sec(time), Util.Normal(alphaValue));
			}
			else
			{
				this.layer.alpha = Util.Normal(alphaValue);
			}
		}
		// Motion is independent of alpha, so one command can do both.
		AnimationClip moveanimClip = SLayer.getMoveanimClip(attributes);
		if (moveanimClip && this.layer)
		{
			AnimationManager.PlayOnceRelativeAnimation(this.layer.gameObject, moveanimClip);
		}
	}

	public static AnimationClip getMoveanimClip(Dictionary<string, string> attributes)
	{
		if (!attributes.ContainsKey("type"))
		{
			return null;
		}
		string type = attributes["type"];
		if (type == "bound")
		{
			// A "bound" command needs x, y, time, lap and damprate; a missing key makes the
			// dictionary indexer throw.
			int x = int.Parse(attributes["x"]);
			int y = int.Parse(attributes["y"]);
			int time = int.Parse(attributes["time"]);
			int lap = int.Parse(attributes["lap"]);
			double dampRate = (double)float.Parse(attributes["damprate"]);
			if (lap >= 2 && time > 0)
			{
				// Only the first nonzero axis gets a curve, x before y, because the loop returns
				// as soon as it has built one.
				for (int i = 0; i < 2; i++)
				{
					double amplitude = (double)((i != 0) ? y : x);
					if (amplitude != 0.0)
					{
						string axisPattern = ((i != 0) ? "dy" : "dx");
						AnimationCurve animationCurve = new AnimationCurve();
						int frame = 0;
						for (;;)
						{
							animationCurve.AddKey(Util.Sec(frame), 0f);
							// Keys alternate between 0 and a damped peak every lap/2 frames, and
							// lap of 2 or more keeps that step at least 1. For example, with x 10,
							// time 8, lap 4 and damprate 0.5, the keys are 0 at frame 0, 8.75 at
							// 2, 0 at 4, 6.25 at 6 and 0 at 8.
							frame += lap / 2;
							if (frame >= time)
							{
								break;
							}
							animationCurve.AddKey(Util.Sec(frame), (float)(amplitude * dampRate + amplitude * (1.0 - dampRate) * (double)(time - frame) / (double)time));
							frame += lap / 2;
							if (frame >= time)
							{
								break;
							}
						}
						animationCurve.AddKey(Util.Sec(time), 0f);
						AnimationClip animationClip = new AnimationClip();
						animationClip.legacy = true;
						if (axisPattern == "dx")
						{
							animationClip.SetCurve(string.Empty, typeof(Transform), "localPosition.x", animationCurve);
						}
						else if (axisPattern == "dy")
						{
							animationClip.SetCurve(string.Empty, typeof(Transform), "localPosition.y", animationCurve);
						}
						return animationClip;
					}
				}
			}
		}
		else if (type == "quake")
		{
			int x = int.Parse(attributes["x"]);
			int y = int.Parse(attributes["y"]);
			int time = int.Parse(attributes["time"]);
			int lap = 1;
			if (attributes.ContainsKey("lap"))
			{
				lap = int.Parse(attributes["lap"]);
			}
			double dampRate = (double)float.Parse(attributes["damprate"]);
			if (lap >= 1 && time > 0)
			{
				int frame = 0;
				AnimationCurve curveX = new AnimationCurve();
				AnimationCurve curveY = new AnimationCurve();
				for (;;)
				{
					// When lap is above 1, each cycle sets a zero key and then a random key one
					// frame later, and moves on by lap-1 frames, so a cycle spans lap frames. When
					// lap is 1, every frame gets a random key.
					if (lap > 1)
					{
						SoldanexAnim.AddKeyFrame(curveX, Util.Sec(frame), 0f);
						SoldanexAnim.AddKeyFrame(curveY, Util.Sec(frame), 0f);
						frame++;
						if (frame >= time)
						{
							break;
						}
					}
					// The range shrinks linearly from |x| to |x|*damprate over the clip. The
					// integer Random.Range excludes its maximum, so a range of 10 gives offsets
					// from -10 to 9.
					float rangeX = Mathf.Lerp((float)Mathf.Abs(x), (float)Mathf.Abs(x) * (float)dampRate, (float)frame / (float)time);
					float rangeY = Mathf.Lerp((float)Mathf.Abs(y), (float)Mathf.Abs(y) * (float)dampRate, (float)frame / (float)time);
					SoldanexAnim.AddKeyFrame(curveX, Util.Sec(frame), -rangeX + UnityEngine.Random.Range(0, (int)(2.0 * (double)rangeX)));
					SoldanexAnim.AddKeyFrame(curveY, Util.Sec(frame), -rangeY + UnityEngine.Random.Range(0, (int)(2.0 * (double)rangeY)));
					frame += ((lap != 1) ? (lap - 1) : 1);
					if (frame >= time)
					{
						break;
					}
				}
				// Both axes end at 0 when time is reached.
				SoldanexAnim.AddKeyFrame(curveX, Util.Sec(time), 0f);
				SoldanexAnim.AddKeyFrame(curveY, Util.Sec(time), 0f);
				AnimationClip quakeClip = new AnimationClip();
				quakeClip.legacy = true;
				quakeClip.SetCurve(string.Empty, typeof(Transform), "localPosition.x", curveX);
				quakeClip.SetCurve(string.Empty, typeof(Transform), "localPosition.y", curveY);
				return quakeClip;
			}
		}
		// An unknown type or out-of-range lap or time ends here, and setMoveanim then plays no
		// motion.
		return null;
	}
}
