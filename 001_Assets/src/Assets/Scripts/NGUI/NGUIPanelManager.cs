/*
 * Panel-level component paired with a MenuPanel on the same GameObject: it points its
 * OnPressCaller targets at that MenuPanel and tells it about visibility changes. When a MenuPanel
 * exists, the base Awake is deferred until MenuPanel.Awake calls LateAwake. Start is empty, so the
 * panel stays hidden until SetVisible is called.
 */
using UnityEngine;

public partial class NGUIPanelManager : NGUIComponent
{
	private MenuPanel mUIControll;

	public OnPressCaller[] mPointControlls;

	public bool mIsControllable
	{
		get;
		set;
	}

	public override void Awake()
	{
		this.mUIControll = base.GetComponent<MenuPanel>();
		if (this.mUIControll)
		{
			foreach (OnPressCaller onPressCaller in this.mPointControlls)
			{
				onPressCaller.mpReceiver = this.mUIControll;
			}
		}
		else
		{
			this.LateAwake();
		}
	}

	public void LateAwake()
	{
		base.Awake();
	}

	protected override void Start()
	{
	}

	public void SetBackVisible(bool visible)
	{
		foreach (Transform child in base.transform)
		{
			if (child.gameObject.name == "Back")
			{
				NGUIComponent component = child.gameObject.GetComponent<NGUIComponent>();
				if (component)
				{
					component.SetVisible(visible);
				}
				else
				{
					child.gameObject.SendMessage("SetVisible", visible, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}

	public override void SetVisible(bool visible)
	{
		if (this.mUIControll)
		{
			this.mUIControll.OnControllVisible(visible);
		}
		this.SetControllEnable(visible);
		base.SetVisible(visible);
	}
}
