using System;

namespace SoldanexE
{
	// ShutterUIPanelの四隅のボタン
	[Serializable]
	public class CornerButton
	{
		/// <summary>
		/// Plain serialized references; this class has no behaviour of its own.
		/// </summary>
		public NGUIComponent ngui;
		public UIBasicSprite back;
		public UISprite hand;
		public UIBasicSprite inArrow;
		public UIBasicSprite outArrow;
		public UITexture gimmickIcon;
		public UIBasicSprite arrowBall;
		public NGUIComponent nguiArrow;
	}
}
