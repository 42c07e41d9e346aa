/*
 * Plays the animated object's AudioSource while the run state is active and stops it when the
 * state exits.
 */
using UnityEngine;

public class RunBehaviour : StateMachineBehaviour
{
    AudioSource mpStepSound;
    protected GameObject clone;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, UnityEngine.Experimental.Director.AnimatorControllerPlayable controller)
    {
        // The source is looked up only on first entry, and OnStateExit relies on that lookup
        // having happened.
        if (mpStepSound == null)
        {
            mpStepSound = animator.GetComponent<AudioSource>();
        }
        mpStepSound.Play();
    }


    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, UnityEngine.Experimental.Director.AnimatorControllerPlayable controller)
    {
        mpStepSound.Stop();
    }
}
