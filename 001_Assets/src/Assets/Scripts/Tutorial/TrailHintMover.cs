using UnityEngine;

public class TrailHintMover : MonoBehaviour
{
    HintTrail[] mHintTrailArray;
    int mPlayFrame;
    TrailRenderer mTrailRenderer;


	// Use this for initialization
	void Start ()
    {
        mTrailRenderer = GetComponent<TrailRenderer>();
        mPlayFrame = 0;
	}
	
	// Update is called once per frame
	void Update ()
    {
        if (mPlayFrame < mHintTrailArray.Length)
        {
            transform.position = mHintTrailArray[mPlayFrame].position.toVector3();
        }
        else if (mPlayFrame < mHintTrailArray.Length + 6)
        {
            mTrailRenderer.startWidth = (Mathf.Lerp(3f, 0f, (mPlayFrame - mHintTrailArray.Length) / 6f));
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        mPlayFrame++;
	}


    /**
     * This function makes HintTrailMover Fade-Out. (It will take 6 Frame.)
     * Why Not Destroy? Because it avoid null-pointer-exception between TrailDirector.
     */ 
    public void SetToErase()
    {
        if (mPlayFrame < mHintTrailArray.Length)
        { mPlayFrame = mHintTrailArray.Length; }
    }

    public void InitByHintTrail(HintTrail[] hintTrail)
    {
        mPlayFrame = 0;
        transform.position = hintTrail[0].position.toVector3();
        mHintTrailArray = hintTrail;
    }
}
