/*
 * Creates a standard banner at the top of the screen when the component starts, loads it with a
 * request that lists test devices, and destroys it with the component.
 */
using UnityEngine;
using GoogleMobileAds.Api;

public class MyAd : MonoBehaviour {

	BannerView mBanner;
	
	void Start () {
		RequestBanner ();
	}
	
	void Update () {
	
	}

	void RequestBanner() {
		string adUnitId = "YOUR_AD_UNIT_ID"; 
			
		mBanner = new BannerView (adUnitId, AdSize.Banner, AdPosition.Top);
		AdRequest.Builder builder = new AdRequest.Builder ();
		AdRequest request = builder.AddTestDevice (AdRequest.TestDeviceSimulator)
				.AddTestDevice("YOUR_TEST_DEVICE_ID")
				.Build ();
		mBanner.LoadAd (request);
	}
	
	void OnDestroy() {
		mBanner.Destroy ();
	}
}
