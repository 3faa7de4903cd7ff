/*
 * Shows an interstitial ad when ShowAD is called and it is ready, then starts loading the next one
 * in either case.
 */
using Ads;
using UnityEngine;

public class AdManager : MonoBehaviour {

	public static AdManager instance = null;

	private InterstitialAd mInterstitial;

	void Awake() {
		instance = this;
		mInterstitial = new InterstitialAd("YOUR_AD_UNIT_ID");
		mInterstitial.LoadAd();
	}

	public void ShowAD() {
		if (mInterstitial.IsLoaded()) {
			mInterstitial.Show();
		}
		mInterstitial.LoadAd();
	}
}
