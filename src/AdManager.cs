/*
 * Decides whether a full-screen AdMob interstitial may be shown, and keeps one loaded.
 * maybeShowAnAdHere passes only when ads aren't hidden, an ad is ready, enough levels are done and
 * the remote interval has passed. After showing, it records the time and asks for the next ad
 * three seconds later.
 */
using UnityEngine;
using System.Collections;
using Prime31;
using CodeStage.AntiCheat.ObscuredTypes;

public class AdManager : MonoBehaviour {

	public static ObscuredString iosInterUnitID = "YOUR_IOS_INTERSTITIAL_UNIT_ID";
	public static ObscuredString androidInterUnitID = "YOUR_ANDROID_INTERSTITIAL_UNIT_ID";

	/// <summary>
	/// Static, so the interval holds across instances; it starts at zero, so the first ad isn't
	/// held back by time.
	/// </summary>
	private static long lastAdShownAtTimeMillis;

	// Use this for initialization
	void Start () {
		DontDestroyOnLoad (gameObject);
		
		Prime31.AdMob.interstitialReceivedAdEvent += interstitialReceivedAdEvent;
	}
	
	void OnDestroy() {
		Prime31.AdMob.interstitialReceivedAdEvent -= interstitialReceivedAdEvent;
	}
	
	public void requestInterstitialAd(){
		if (!UserData.Instance.hideAds && !AdMob.isInterstitalReady()) {
			AdMob.requestInterstital ((string)AdManager.androidInterUnitID, (string)AdManager.iosInterUnitID);
		}
	}
	
	void interstitialReceivedAdEvent(){
	}

	public IEnumerator requestNewAdSoon(){
		yield return new WaitForSeconds (3);
		requestInterstitialAd ();
	}
	
	public bool hasAdToShow(){
		return AdMob.isInterstitalReady ();
	}

	// This function would be used in game.
	// returns false if ad was not ready.
	public bool maybeShowAnAdHere() {
		if (UserData.Instance.hideAds) {
			return false;
		}
			
		if (!AdMob.isInterstitalReady()) {
			requestInterstitialAd();
			return false;
		}
		
		if (UserData.Instance.levelsCompleted <= RemoteSettings.levelBeforeFirstAd) {
			return false;
		}
		
		if ((float)RemoteSettings.fullScreenAdIntervalMinutes == 0) {
			return false;
		}
		
		// A remote interval of 2 minutes means 120000 ms must pass since the last ad.
		if (H.GetCurrentMillis() - AdManager.lastAdShownAtTimeMillis < (float)RemoteSettings.fullScreenAdIntervalMinutes * 60 * 1000) {
			return false;
		}
		
		Prime31.AdMob.displayInterstital();
		AdManager.lastAdShownAtTimeMillis = H.GetCurrentMillis ();
		StartCoroutine (requestNewAdSoon ());
		
		return true;
	}
}
