/*
 * Wraps AdColony rewarded (V4VC) video for the ad system: initNetwork configures the zone and
 * hooks the SDK callbacks, and showVideoAd plays a video and hands the reward result to the caller
 * through OnV4VCResult.
 */
using UnityEngine;
using System;

public class AdNetworkAdColony : AdNetwork {

	private System.Action<bool> completedAdCallback;
	
	private string appId = "YOUR_ADCOLONY_APP_ID";
	private string zoneId = "YOUR_ADCOLONY_ZONE_ID";

	public AdNetworkAdColony() {

	}

	public override void initNetwork(){
		base.initNetwork ();
		
		AdColony.Configure(CurrentBundleVersion.version, appId, new string[]{zoneId});
		
		AdColony.OnVideoStarted = OnVideoStarted;
		AdColony.OnVideoFinished = OnVideoFinished;
		AdColony.OnV4VCResult = OnV4VCResult;
		AdColony.OnAdAvailabilityChange = OnAdAvailabilityChange;
		containsInterstitials = false;
		containsVideoAds = true;
	}

	private void OnAdAvailabilityChange(bool available, string zone_id){
	}
	
	private void OnVideoStarted() {
	}
	
	/// <summary>
	/// Passes the SDK's success flag to the callback saved by the latest showVideoAd.
	/// </summary>
	void OnV4VCResult(bool success, string name, int amount) {
		if (completedAdCallback != null) {
			completedAdCallback (success);
		}
	}

	/// <summary>
	/// Only queries availability; the result is ignored.
	/// </summary>
	public override void loadVideoAd (){
		AdColony.IsV4VCAvailable(zoneId);
	}

	public override bool hasVideoAd(){
		return AdColony.IsV4VCAvailable(zoneId);
	}

	public override bool showVideoAd(System.Action<bool> completedAd){
		bool retunvalue = AdColony.IsV4VCAvailable(zoneId);
		if(retunvalue){
			AdSystem.updateTimeForInterstitial();
			H.trackVideoAdWatched(networkName);
			// Saved before showing so OnV4VCResult can reach it when the SDK reports.
			completedAdCallback = completedAd;
            AdColony.ShowV4VC(false, zoneId);
        }
		return retunvalue;
	}

	private void OnVideoFinished(bool ad_shown) {
	}
}
