/*
 * Shows a papyrus dialog that plays a paper sound, waits until any button is released, then hides
 * and plays the sound again. SetupAsPapyrus fills four fragment slots from save data plus a newly
 * obtained index, fades that new one in, and shows the caption once all four are present.
 */
using UnityEngine;
using System.Collections;

public class PapyrusDialogPanel : MenuPanel
{
	private bool	mIsYeild;

	protected override void Awake()
	{
		base.Awake();
	}

	void Start()
	{ }

	public bool IsYield()
	{
		return mIsYeild;
	}

	public IEnumerator StartDialog()
	{
		AudioManager.gi().Play2DSE("Audio/SE/Game/paper01", 0.7f);
		mIsYeild = true;
		SetVisible(true);
		// Polls each frame until OnPress clears mIsYeild on a release.
		while(mIsYeild)
		{
			yield return new WaitForEndOfFrame();
		}
		SetVisible(false);
		AudioManager.gi().Play2DSE("Audio/SE/Game/paper01", 0.7f);
	}

	void Update()
	{}

	public override void OnPress(GameObject button, bool isPress)
	{
		if(!isPress)
		{
			mIsYeild = false;
		}
	}

	public void SetupAsPapyrus(ePapyrusName papyrusName, int getIdxPapyrus)
	{
		Transform tr = transform;
		Transform papyrus_holder = tr.Find("Textures");
		papyrus_holder.gameObject.SetActive(true);
		bool has_all_papyrus = true;
		for(int i = 0; i < 4; i++)
		{
			if(Global.gi().saveData.IsHasPapyrus(papyrusName, i)
				|| i == getIdxPapyrus)
			{
				UITexture tex = papyrus_holder.Find(""+i).GetComponent<UITexture>();
				tex.mainTexture = Papyrus.LoadPapyrusTexture(papyrusName, i);
				tex.enabled = true;
				if(i == getIdxPapyrus)
				{
					tex.color = new Color(1f, 1f, 1f, 0f);
					TweenAlpha.Begin(tex.gameObject, 2.0f, 1f);
				}
			}
			else
			{
				has_all_papyrus = false;
			}
		}
		if(has_all_papyrus)
		{
			tr.Find("TextureCaption").gameObject.SetActive(true);
			UILabel label = tr.Find("TextureCaption/Label").GetComponent<UILabel>();
			label.text = LC.Label(Papyrus.GetPapyrusCaption(papyrusName));
		}
	}
}
