/*
 * Carries one character at a time from the elevator base up to a point ahead of and above it. A
 * countdown, decremented once per Update, retriggers the plate's Elevate animation every 36
 * Updates, and the first Update triggers it at once. OnTriggerEnter queues a character and sets it
 * to passive move. The queued character is eased toward the base until the next trigger picks it
 * up. The carried character then tracks the plate's top until release.
 */
using UnityEngine;

public class Elevator : Gimmick
{
    public const int ELEVATE_LAP = 35;
    public const int ELEVATE_RELEASE = 15;
    public const float RELEASE_SPEED = 0.7f;
    public const float OBJECT_SIZE = 10f;
    Transform mpNextElevateObject = null;
    Transform mpElevateObject = null;
    Animator mPlate;
    int mElevateWait;

	public override void Init()
	{
		base.Init();
        mPlate = transform.Find("Plates/Plate0").GetComponent<Animator>();
        mPlate.speed = 2f;
    }

	protected override void Update()
	{
        if (mElevateWait == 0)
        {
            mElevateWait = ELEVATE_LAP;
            mpElevateObject = mpNextElevateObject;
            mPlate.SetTrigger("Elevate");
            mpNextElevateObject = null;
        }
        else if(mElevateWait > 0)
        {
            mElevateWait--;
            // Release happens on the 15th decrement after a trigger, when the count reaches 35 -
            // 15 = 20.
            if (mElevateWait == ELEVATE_LAP - ELEVATE_RELEASE && mpElevateObject)
            {
                mpElevateObject.GetComponent<AbstractController>().SetPassiveMove(false);
                // Passive move is cleared first so the controller takes the new position and
                // velocity. The drop point is 5 units forward and 20 up.
                mpElevateObject.position = transform.position + transform.forward * OBJECT_SIZE * 0.5f + transform.up * OBJECT_SIZE * 2f;
                mpElevateObject.GetComponent<AbstractController>().SetMoveVector(transform.forward * RELEASE_SPEED);
                AudioManager.gi().Play2DSE("Audio/SE/Game/hit29", 0.15f);
                mpElevateObject = null;
            }

        }

        if (mpElevateObject)
        {
            mpElevateObject.position = mPlate.transform.position + mPlate.transform.up * OBJECT_SIZE * 0.5f;
        }
        if (mpNextElevateObject)
        {
            // Moves 20% of the remaining distance per Update, so the character closes in on the
            // base without snapping.
            mpNextElevateObject.position = Vector3.Lerp(mpNextElevateObject.position, transform.position, 0.2f);
        }
        base.Update();
    }

    void OnTriggerEnter(Collider col)
    {
        // While one character waits, any others entering are ignored. They are not queued.
        if(col.gameObject.tag == "Chara" && !mpNextElevateObject)	// 先に待っているものがあれば、それを先に運ぶ
        {
            mpNextElevateObject = col.transform;
            col.GetComponent<AbstractController>().SetPassiveMove(true);
        }
    }

    protected override bool IsCanWalkInOutLocal(eDirection dir, bool isToOut)
	{
		return false;
	}

}
