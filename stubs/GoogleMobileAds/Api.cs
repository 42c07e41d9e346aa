// Stand-in for Google Mobile Ads, which cannot run here: nothing is loaded or shown, what is asked is logged, and an interstitial's Show closes at once.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	/// <summary>
	/// Supplies the ad types the game calls; each ad object keeps only its unit id, for logging.
	/// </summary>
	public enum AdPosition { Top, Bottom }

	public class AdSize
	{
		public static readonly AdSize Banner = new AdSize();
	}

	public class AdRequest
	{
		public const string TestDeviceSimulator = "SIMULATOR";

		public class Builder
		{
			/// <summary>
			/// The device id is dropped here; the real builder adds it to the request.
			/// </summary>
			public Builder AddTestDevice(string deviceId)
			{
				return this;
			}

			public AdRequest Build()
			{
				return new AdRequest();
			}
		}
	}

	public class BannerView
	{
		readonly string mAdUnitId;

		public BannerView(string adUnitId, AdSize size, AdPosition position)
		{
			mAdUnitId = adUnitId;
			Debug.Log("Ad: banner " + adUnitId + " at " + position);
		}

		public void LoadAd(AdRequest request)
		{
			Debug.Log("Ad: load banner " + mAdUnitId);
		}

		public void Hide()
		{
			Debug.Log("Ad: hide banner " + mAdUnitId);
		}

		public void Destroy()
		{
			Debug.Log("Ad: destroy banner " + mAdUnitId);
		}
	}

	public class InterstitialAd
	{
		readonly string mAdUnitId;

		public event EventHandler<EventArgs> OnAdClosed;

		public InterstitialAd(string adUnitId)
		{
			mAdUnitId = adUnitId;
		}

		public void LoadAd(AdRequest request)
		{
			Debug.Log("Ad: load interstitial " + mAdUnitId);
		}

		// 表示するものがないので、すぐ閉じる
		public void Show()
		{
			Debug.Log("Ad: show interstitial " + mAdUnitId);
			if (OnAdClosed != null)
			{
				OnAdClosed(this, EventArgs.Empty);
			}
		}

		public void Destroy()
		{
			Debug.Log("Ad: destroy interstitial " + mAdUnitId);
		}
	}
}
