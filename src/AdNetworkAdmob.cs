/*
 * Connects the AdMob plugin to the AdNetwork base: interstitials only, no video. It requests them
 * with per-platform ids, reports whether one is ready, and resets AdSystem's interstitial timer
 * just before showing one.
 */
using UnityEngine;
using Prime31;

public class AdNetworkAdmob : AdNetwork {

	private string androidInterstitialId = "YOUR_ADMOB_ANDROID_INTERSTITIAL_ID";
	private string iosInterstitialId = "YOUR_ADMOB_IOS_INTERSTITIAL_ID";

	public AdNetworkAdmob() {

	}

	public override void initNetwork(){
		base.initNetwork ();
		// The flags are set after base initialisation.
		containsInterstitials = true;
		containsVideoAds = false;
	}

	public override void loadInterstitial(){
		AdMob.requestInterstital(androidInterstitialId, iosInterstitialId);
	}

	public override bool hasInterstitial(){
		return AdMob.isInterstitalReady();
	}

	/// <summary>
	/// Returns false and shows nothing when no interstitial is loaded.
	/// </summary>
	public override bool showInterstitial(){
		bool retunvalue = AdMob.isInterstitalReady();
		if(retunvalue){
			AdSystem.updateTimeForInterstitial();
			AdMob.displayInterstital();
		}
		return retunvalue;
	}
}
