// Stand-in of the ad network SDK (interstitial ads): no network; loading always succeeds and a shown ad is logged.
using UnityEngine;

namespace Ads
{
	public class InterstitialAd
	{
		readonly string mAdUnitId;
		bool mLoaded;

		public InterstitialAd(string adUnitId) { mAdUnitId = adUnitId; }

		public void LoadAd() { mLoaded = true; }

		public bool IsLoaded() { return mLoaded; }

		public void Show()
		{
			Debug.Log("Ads: interstitial " + mAdUnitId + " shown");
			mLoaded = false;
		}
	}
}
