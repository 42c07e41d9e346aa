// Stand-in for SocialConnector (the phone's share sheet), which cannot run here: Share logs the text and the URL that would be shared.
using UnityEngine;

namespace SocialConnector
{
	public static class SocialConnector
	{
		public static void Share(string text, string url)
		{
			// Only logs; the real plugin opens the share sheet.
			Debug.Log("Share: " + text + " " + url);
		}
	}
}
