// Stand-in for Unity Ads, which cannot run here: ready once initialized; Show logs the placement and answers Finished at once, as there is nothing to show.
using System;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		public static bool isInitialized { get; private set; }

		public static void Initialize(string gameId)
		{
			isInitialized = true;
		}

		public static bool IsReady(string placementId)
		{
			return isInitialized;
		}

		public static void Show(string placementId, ShowOptions options)
		{
			Debug.Log("Ads: show " + placementId);
			options.resultCallback(ShowResult.Finished);
		}
	}
}
