// Stand-in for NGUI's widgets and panel, which cannot run here: they keep what is set (text, colour, size, sprite, texture) and draw nothing.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
	public int width = 100;
	public int height = 100;

	public float alpha
	{
		get { return color.a; }
		set { color.a = value; }
	}

	public Vector2 localSize
	{
		get { return new Vector2(width, height); }
	}

	public void MarkAsChanged()
	{
	}
}

public class UILabel : UIWidget
{
	public string text = "";
}

public class UIBasicSprite : UIWidget
{
}

public class UISprite : UIBasicSprite
{
	public string spriteName;
}

public class UITexture : UIBasicSprite
{
	public Texture2D mainTexture;
	public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
}

public class UIPanel : MonoBehaviour
{
	public float alpha = 1f;
}

public class UIDragScrollView : MonoBehaviour
{
}

public static class NGUIDebug
{
	public static bool debugRaycast;
}
