/*
 * While the talk state plays, it swaps the main texture of the U_Char skinned mesh's material
 * through mLoopTexes, three times per normalized state cycle, and restores the first texture on
 * exit.
 */
using UnityEngine;

public class TalkBehaviour : StateMachineBehaviour
{
    protected GameObject clone;
    public Texture2D[] mLoopTexes;
    private Material mpFaceMat;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, UnityEngine.Experimental.Director.AnimatorControllerPlayable controller)
    {
        if (mpFaceMat == null)
        {
            mpFaceMat = animator.transform.Find("U_Char").GetComponent<SkinnedMeshRenderer>().material;
        }
    }
    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateUpdate(animator, stateInfo, layerIndex);
        // With 4 textures at normalizedTime 0.5, talkidx is 6 and loopidx is 2; the modulo keeps
        // the index in range once normalizedTime passes 1 on a looping state.
        int talkidx = (int)(stateInfo.normalizedTime * mLoopTexes.Length * 3) ;
        int loopidx = talkidx % mLoopTexes.Length;
        mpFaceMat.mainTexture = mLoopTexes[loopidx];
    }
  
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, UnityEngine.Experimental.Director.AnimatorControllerPlayable controller)
    {
        mpFaceMat.mainTexture = mLoopTexes[0];
    }
}
