/*
 * On start, loads the Title level once saveData.mIsSeq1stDone is set, and otherwise loads Seq1st
 * instead.
 */
using UnityEngine;
 
using Dictionary = System.Collections.Generic.Dictionary<string, string>;

public class AppEntry : MonoBehaviour
{
	void Start()
	{
		if( Global.gi().saveData.mIsSeq1stDone) {
			Global.gi().MyLoadLevel("Title", -1, -1);
		} else {
			Global.gi().MyLoadLevel("Seq1st", -1, -1);
		}
		
	}

	// Update is called once per frame
	void Update()
	{
	}
}
