/*
 * Animates the child object named Label sliding into place when it starts, and lets callers change
 * that label's text.
 */
using UnityEngine;

public class LabelEffect : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
		AnimationClip newClip = new AnimationClip();
		newClip.legacy = true;

		AnimationCurve yCurve = new AnimationCurve();
		// Label's local y moves from -1 to 0 over 0.3 seconds, and ClampForever keeps it at 0
		// afterwards.
		yCurve.AddKey(0.0F, -1.0F);
		yCurve.AddKey(0.3F, 0.0F);
		newClip.SetCurve("Label", typeof(Transform), "localPosition.y", yCurve );
		
		newClip.wrapMode = WrapMode.ClampForever;
		
		gameObject.AddComponent(typeof(Animation));
		GetComponent<Animation>().AddClip(newClip,"clip");

		GetComponent<Animation>().Play( "clip" );

	}

	public void SetLabelString( string label)
	{
		transform.Find("Label").GetComponent<UILabel>().text = label;
	}
	// Update is called once per frame
	void Update () {
	
	}
}
