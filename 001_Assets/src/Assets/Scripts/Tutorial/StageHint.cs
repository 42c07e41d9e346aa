/*
 * Stage hints replay recorded movement trails. V3f keeps a Vector3's three components in a
 * serializable struct, and StageHint carries a list of HintTrail arrays. The director needs
 * SetStageHint before Activate, since Activate sizes one mover slot per trail from that list.
 * Update does nothing until Activate has run. Each Activate restarts a frame counter and fades out
 * movers still playing.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


/**
 * Vector3 を ssrializable にするためのもの
 */
[Serializable]
public struct V3f
{
    float x, y, z;

    public V3f(Vector3 vec)
    {
        this.x = vec.x;
        this.y = vec.y;
        this.z = vec.z;
    }

    public Vector3 toVector3()
    {
        return new Vector3(this.x, this.y, this.z);
    }
}


/**
 * 移動経路のプロパティを受け取る
 */
[Serializable]
public class StageHint
{
    public List<HintTrail[]> mHintTrail;
}


/**
 * TrailHint の進行を監督するディレクタ
 */
public class TrailHintDirector : MonoBehaviour
{
    public GameObject mTrailOrigin;

    List<HintTrail[]> mHintTrail;
    TrailHintMover[] mTrailList;
    int mPlayFrame;

    /**
     * Use this for initialization
     */
    void Start()
    { }

    /**
     * Update is called once per frame
     */
    void Update()
    {
        if (mTrailList != null)
        {
            for (int i = 0; i < mHintTrail.Count; i++)
            {
                // Trail i spawns once, on the frame that equals the frame of its first entry; a
                // trail starting at frame 3 appears on the fourth Update after Activate.
                if (mPlayFrame == mHintTrail[i][0].frame)
                {
                    GameObject newObj = Instantiate<GameObject>(mTrailOrigin);
                    TrailHintMover mover = newObj.AddComponent<TrailHintMover>();
                    mover.InitByHintTrail(mHintTrail[i]);
                    mTrailList[i] = mover;
                }
            }
            mPlayFrame++;
        }
    }

    /**
     * read what should to do in this stage
     */
    public void SetStageHint(StageHint hint)
    { mHintTrail = hint.mHintTrail; }

    /**
     * Restart the hint, fading out trails that are still playing.
     */
    public void Activate()
    {
        if (mTrailList != null)
        {
            foreach (TrailHintMover mover in mTrailList)
            { if (mover != null && mover.gameObject != null) mover.SetToErase(); }
            mTrailList = null;
        }

        // Replaces the slot array, so movers from the earlier run are no longer tracked after they
        // are told to fade.
        mTrailList = new TrailHintMover[mHintTrail.Count];
        mPlayFrame = 0;
    }
}
