// Stand-in for NGUI's input, toggle, slider, scroll bar, popup list and EventDelegate, which cannot run here: they keep the value set,
// draw nothing, and call the methods in their onChange list when the value changes (a toggle and a slider only once started, and once at Start).
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// インスペクタで選ぶように、target のメソッドを名前で呼ぶ。引数は parameters に：obj そのもの、または field で名指しした obj のプロパティの値
public class EventDelegate
{
	public class Parameter
	{
		public Object obj;
		public string field;

		public Parameter(Object obj, string field)
		{
			this.obj = obj;
			this.field = field;
		}

		public object value
		{
			get { return this.field == null ? obj : obj.GetType().GetProperty(this.field).GetValue(obj); }
		}
	}

	readonly MonoBehaviour mTarget;
	readonly MethodInfo mMethod;
	public readonly Parameter[] parameters;

	public EventDelegate(MonoBehaviour target, string methodName)
	{
		mTarget = target;
		mMethod = target.GetType().GetMethod(methodName);
		parameters = new Parameter[mMethod.GetParameters().Length];
	}

	public static void Execute(List<EventDelegate> list)
	{
		foreach (EventDelegate d in list)
		{
			d.mMethod.Invoke(d.mTarget, System.Array.ConvertAll(d.parameters, p => p.value));
		}
	}
}

public class UIInput : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public bool isSelected;
	string mValue = "";

	public string value
	{
		get { return mValue; }
		set { if (mValue != value) { mValue = value; EventDelegate.Execute(onChange); } }
	}
}

public class UIToggle : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public bool startsActive;
	bool mValue;

	public bool value
	{
		get { return mValue; }
		set { if (mValue != value) { mValue = value; if (mStarted) EventDelegate.Execute(onChange); } }
	}

	// NGUI と同じく、開始前の変化では呼ばず、開始時に値を startsActive にして onChange を一度呼ぶ
	void Start()
	{
		mValue = startsActive;
		EventDelegate.Execute(onChange);
	}
}

public class UISlider : MonoBehaviour
{
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public Transform thumb;
	float mValue;

	public float value
	{
		get { return mValue; }
		set { if (mValue != value) { mValue = value; if (mStarted) EventDelegate.Execute(onChange); } }
	}

	// NGUI と同じく、開始前の変化では呼ばず、開始時に onChange を一度呼ぶ
	void Start()
	{
		EventDelegate.Execute(onChange);
	}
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
	public List<EventDelegate> onChange = new List<EventDelegate>();
	public List<string> items = new List<string>();
	public bool isOpen;
	string mValue;

	public string value
	{
		get { return mValue; }
		set { if (mValue != value) { mValue = value; EventDelegate.Execute(onChange); } }
	}
}
