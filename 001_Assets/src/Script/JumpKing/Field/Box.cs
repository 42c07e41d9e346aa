/*
 * Gimmick whose mass counts what rests on it: OnLandedStay records the object on top, and Update
 * turns that into mMass and then clears the record. Mass falls back to 1 unless an object is
 * recorded again before the next Update.
 */
using UnityEngine;

public class Box : Gimmick {
    GameObject mpLandObject;
    int mMass;

    public override void Init()
    {
        base.Init();
        mMass = 1;
    }
    
    public override bool IsCanGrab()
    {
        // Grabbing is allowed only while this box's own Plane reports no landed gimmick.
        Plane self_plane = GetComponent<Plane>();
        if(self_plane.GetLandedGimmick() == null)
        {
            return true;
        }
        return false;
    }
    
    public override bool OnReceiveEventMessage(eEventMessage message)
    {
        return false;
    }

    protected override bool IsCanWalkInOutLocal(eDirection dir, bool isToOut){
        return false;
    }

    public override void OnLandedStay(GameObject landObject) {
        mpLandObject = landObject;
        base.OnLandedStay(landObject);
    }

    void OnTriggerEnter(Collider col) {}

    protected override void Update() {
        if (mpLandObject) {
            // A stacked gimmick adds its own mass, so in a stack of three boxes the bottom box
            // gets 1 + 2 = 3.
            Gimmick land_gimmick = mpLandObject.GetComponent<Gimmick>();
            if (land_gimmick != null) {
                // 上にオブジェクトがあるとmassは２以上となる。
                mMass = 1 + land_gimmick.GetMass();
            }
            else {
                // 上に乗っているのがプレイヤーなどであれば２とする。
                mMass = 2;
            }
        }
        else {
            // 上に何も乗っていない
            mMass = 1;
        }
        // Clearing here means an object that has left no longer adds weight.
        mpLandObject = null;
        base.Update();
    }

    public override int GetMass() {
        return mMass;
    }
}
