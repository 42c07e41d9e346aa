/*
 * Plain data holder for text lines, two log values and labels keyed by two integers.
 */
using System.Collections.Generic;
using UnityEngine;

public class TextWindow
{
	public List<string> lines = new List<string>();

	public int logLength;

	public float logStack;

	public Dictionary<int, Dictionary<int, string>> labelTag = new Dictionary<int, Dictionary<int, string>>();
}
