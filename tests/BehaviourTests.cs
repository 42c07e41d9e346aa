/*
 * Calls the run and talk state behaviours by hand on an Animator built under a Player root. It
 * checks that the run state starts and stops the model's AudioSource, and that the talk state
 * swaps the face material's texture by the state's normalized time.
 */
using UnityEngine;
using Xunit;

public class BehaviourTests : GameTest
{
	[Fact]
	public void TheRunStatePlaysTheStepsAndTheTalkStateCyclesTheFace()
	{
		var model = Add<Animator>(Root("Player").transform, "HumanModel");
		var steps = model.gameObject.AddComponent<AudioSource>();
		// Reading material makes the renderer's own copy and sets it as the shared one too, so
		// whichever of the two the behaviour reads, the test holds the same object.
		var face = Add<SkinnedMeshRenderer>(model.transform, "U_Char").material;
		var run = new RunBehaviour();
		run.OnStateEnter(model, default(AnimatorStateInfo), 0, default);
		Assert.True(steps.isPlaying);
		run.OnStateExit(model, default(AnimatorStateInfo), 0, default);
		Assert.False(steps.isPlaying);

		var talk = new TalkBehaviour();
		talk.mLoopTexes = new Texture2D[3];
		for (int i = 0; i < 3; i++) talk.mLoopTexes[i] = Resources.Load<Texture2D>("Texture/Papyrus/Papyrus1_" + i);
		talk.OnStateEnter(model, default(AnimatorStateInfo), 0, default);
		// With three textures, a normalized time of 0.5 or 0.8 is expected to show the second one,
		// and 1 wraps back to the first.
		talk.OnStateUpdate(model, new AnimatorStateInfo { normalizedTime = 0.5f }, 0);
		Assert.Same(talk.mLoopTexes[1], face.mainTexture);
		talk.OnStateUpdate(model, new AnimatorStateInfo { normalizedTime = 0.8f }, 0);
		Assert.Same(talk.mLoopTexes[1], face.mainTexture);
		talk.OnStateUpdate(model, new AnimatorStateInfo { normalizedTime = 1f }, 0);
		Assert.Same(talk.mLoopTexes[0], face.mainTexture);
		// Leaving the state keeps the first texture in place.
		talk.OnStateExit(model, default(AnimatorStateInfo), 0, default);
		Assert.Same(talk.mLoopTexes[0], face.mainTexture);
	}
}
