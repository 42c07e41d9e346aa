/*
 * Launches characters: when an enabled controller on an object tagged Chara enters the trigger,
 * the launcher snaps it to its own position, plays the Shoot animation and a sound, and sets a
 * parabolic velocity on it.
 */
using UnityEngine;

public class BurstBar : Gimmick {

    public int mTargetY = 4;
    public int mTargetZ = 2;
    public int mTargetYBuff = 1;

    [SerializeField, HideInInspector]
    Animator mAnimator = null;

    protected override void Update() { }

    protected override bool IsCanWalkInOutLocal(eDirection dir, bool isToOut) {
        return true;
    }

    public override bool IsCanGrab() {
        return false;
    }

    public void OnTriggerEnter(Collider col) {
        if (col.gameObject.tag == "Chara") {
            AbstractController ac = col.GetComponent<AbstractController>();
            if (ac && ac.enabled) {
                Shoot(ac);
            }
        }
    }

    void Shoot(AbstractController ac) {
        mAnimator.SetTrigger("Shoot");
        // Placing the character on the launcher first makes every arc start from the same point.
        ac.transform.position = transform.position;
        AudioManager.gi().Play2DSE("Audio/SE/Game/hit29", 0.15f); 
        // Gravity is scaled by fixedDeltaTime squared before it is passed along with the target
        // offsets.
        Vector3 vel = SoldanexVec.GetParabollicShootV0(transform.forward, transform.up, mTargetY, mTargetZ, mTargetYBuff, Ball.GRAVITY * Time.fixedDeltaTime * Time.fixedDeltaTime);
        ac.SetMoveVector(vel);
    }

    public override bool IsCanLandWithHuman() {
        return true;
    }

    public override bool InitCacheField() {
        mAnimator = transform.Find("model").GetComponent<Animator>();
        return true;
    }
}
