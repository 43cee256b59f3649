using UnityEngine;
using UnityEngine.Advertisements;

public class AdNetworkUnityAds : AdNetwork {

	private string gameId = "YOUR_UNITYADS_GAME_ID";
	private string zoneId = "rewardedVideoZone";

	public AdNetworkUnityAds() {

	}

	public override void initNetwork(){
		base.initNetwork ();
		Advertisement.Initialize(gameId);
		containsInterstitials = false;
		containsVideoAds = true;
	}

	public override void loadVideoAd (){
		Advertisement.IsReady(zoneId);
	}

	public override bool hasVideoAd(){
		return Advertisement.IsReady(zoneId);
	}

	/// <summary>
	/// Returns false and shows nothing when no video is ready; a video watched to the end earns the
	/// reward.
	/// </summary>
	public override bool showVideoAd(System.Action<bool> completedAd){
		bool retunvalue = Advertisement.IsReady(zoneId);
		if(retunvalue){
			AdSystem.updateTimeForInterstitial();
			H.trackVideoAdWatched(networkName);
			ShowOptions options = new ShowOptions();
			options.resultCallback = result => {
				if (completedAd != null) {
					completedAd(result == ShowResult.Finished);
				}
			};
			Advertisement.Show(zoneId, options);
		}
		return retunvalue;
	}
}
