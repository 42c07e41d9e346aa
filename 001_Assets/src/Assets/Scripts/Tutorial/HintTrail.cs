/*
 * The Serializable attribute lets both public fields be stored with whatever holds them.
 */
using System;

/**
 * ヒント軌跡の1フレーム分
 */
[Serializable]
public class HintTrail
{
	public int frame;
	public V3f position;
}
