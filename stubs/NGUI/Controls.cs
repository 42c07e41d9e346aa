// Stand-in for NGUI's input, toggle, slider, scroll bar and popup list, which cannot run here: they keep the value set and draw nothing.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public string value = "";
	public bool isSelected;
}

public class UIToggle : MonoBehaviour
{
	public bool value;
	public bool startsActive;

	// NGUI と同じく、開始時の値は startsActive
	void Start()
	{
		value = startsActive;
	}
}

public class UISlider : MonoBehaviour
{
	public float value;
	public Transform thumb;
}

public class UIScrollBar : MonoBehaviour
{
	public float value;
	float mBarSize;

	public float barSize
	{
		get { return mBarSize; }
		set { mBarSize = Mathf.Clamp01(value); }
	}
}

public class UIPopupList : MonoBehaviour
{
	public List<string> items = new List<string>();
	public string value;
	public bool isOpen;
}
