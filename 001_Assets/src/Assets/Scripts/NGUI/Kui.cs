/*
 * Static helpers that show a control as enabled or disabled only by tinting its label and its
 * sprite or slider thumb white or gray.
 */
using UnityEngine;

public static class Kui
{
	public static void SetButtonEnable(bool enable, UILabel label, UISprite sprite)
	{
		label.color = ((!enable) ? Color.gray : Color.white);
		sprite.color = ((!enable) ? Color.gray : Color.white);
	}

	public static void SetSliderEnable(bool enable, UILabel label, UISlider slider)
	{
		label.color = ((!enable) ? Color.gray : Color.white);
		slider.thumb.GetComponent<UISprite>().color = ((!enable) ? Color.gray : Color.white);
	}
}
