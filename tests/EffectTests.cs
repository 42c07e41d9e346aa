/*
 * Checks EffectManager's two kinds of effect: 2D label and texture effects that sit under the
 * novel panel and remove themselves after a lifetime in frames, and pooled particle effects that
 * return to the pool when their particle system stops, are reused by later shots, and are
 * destroyed when the pool is cleared.
 */
using UnityEngine;
using Xunit;

public class EffectTests : GameTest
{
	[Fact]
	public void LabelAndTextureEffectsShowOnTheNovelPanelAndGoAfterTheirLife()
	{
		// The last argument is a lifetime in frames: the label (10) is gone after 3 + 7 frames
		// while the texture (20) lasts until 10 more have run.
		GameObject label = EffectManager.gi().Shot2DLabel("+1", new Vector3(10, 20, 0), 10);
		GameObject tex = EffectManager.gi().Shot2DByTexture(Resources.Load<Texture2D>("Texture/Novel/TheEnd"), Vector3.zero, 20);
		Assert.Equal(Global.gi().GetNovelPanel(), label.transform.parent);
		Assert.Equal(new Vector3(10, 20, 0), label.transform.localPosition);
		Assert.Equal("+1", label.transform.Find("Label").GetComponent<UILabel>().text);
		Transform texture = tex.transform.Find("Texture");
		Assert.Equal("TheEnd", texture.GetComponent<UITexture>().mainTexture.name);
		Frames(3);
		// Three frames in, the label's inner object has moved to a y between -0.1 and -0.9.
		Assert.InRange(label.transform.Find("Label").localPosition.y, -0.9f, -0.1f);
		Frames(7);
		// Destroyed Unity objects compare equal to null through the overloaded ==, which is why
		// these checks use == null rather than Assert.Null.
		Assert.True(label == null);
		Assert.True(tex != null);
		Frames(10);
		Assert.True(tex == null);
		Assert.Empty(Errors());
	}

	[Fact]
	public void AGoalPowerEffectGoesBackToThePoolWhenItStopsAndAClearedPoolMakesNewOnes()
	{
		Global.gi();
		var origin = new GameObject("GoalPowerEffect");
		origin.AddComponent<ParticleSystem>();
		origin.SetActive(false);
		var goal = new GameObject("Goal").transform;
		EffectCached first = EffectManager.gi().ShotCached(origin, new Vector3(1, 0, 0), Quaternion.identity);
		// The first effect is moved under another object, yet it still goes back to the pool when
		// stopped and is handed out again.
		first.transform.parent = goal;
		EffectCached second = EffectManager.gi().ShotCached(origin, Vector3.zero, Quaternion.identity);
		Assert.NotSame(first, second);
		Assert.True(first.gameObject.activeSelf && first.GetComponent<ParticleSystem>().isPlaying);
		first.GetComponent<ParticleSystem>().Stop();
		Frames(1);
		Assert.False(first.gameObject.activeSelf);
		Assert.True(second.gameObject.activeSelf);
		EffectCached again = EffectManager.gi().ShotCached(origin, new Vector3(5, 0, 0), Quaternion.identity);
		// The stopped first instance is reused for the third shot instead of a new one, and it
		// plays again at the new position.
		Assert.Same(first, again);
		Assert.True(again.GetComponent<ParticleSystem>().isPlaying);
		Assert.Equal(new Vector3(5, 0, 0), again.transform.position);

		first.GetComponent<ParticleSystem>().Stop();
		Frames(1);
		// After ClearEffectCache and a frame both pooled instances are destroyed, so the next shot
		// has to build a new instance.
		EffectManager.gi().ClearEffectCache();
		Frames(1);
		Assert.True(first == null && second == null);
		EffectCached after = EffectManager.gi().ShotCached(origin, Vector3.zero, Quaternion.identity);
		Assert.True(after != null && after != first);
		Assert.Empty(Errors());
	}
}
