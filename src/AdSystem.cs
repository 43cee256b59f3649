/*
 * Keeps two lists of ad networks and routes load, ready-check and show calls through them. Admob
 * is always the only interstitial network, while UnityAds and AdColony join the video list only
 * when their remote weight is above zero. Load calls reach every network in a list, and a ready
 * check is true if any one reports ready. Show calls try networks one after another until one
 * succeeds: interstitials in list order, videos in a weighted random order. initNetworks must run
 * before any other method, since it creates the lists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdSystem : MonoBehaviour
{
	int adsPerRun = 0;
	[HideInInspector]
	public List<AdNetwork>	interstitialNetworks;
	[HideInInspector]
	public List<AdNetwork>	videoNetworks;

	public static AdSystem instance;

	public static long lastAdShownAtTimeMillis;

	// Start is called once before the first execution of Update after the MonoBehaviour is created
	void Start()
	{
		// Start publishes the static instance, and the object survives scene loads.
		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// Stamps lastAdShownAtTimeMillis with the value from H.GetCurrentMillis.
	/// </summary>
	public static void updateTimeForInterstitial(){
		lastAdShownAtTimeMillis = H.GetCurrentMillis();
	}

	public void initNetworks(){
		interstitialNetworks = new List<AdNetwork>();
		videoNetworks = new List<AdNetwork>();
		AdNetwork	admob = new AdNetworkAdmob();
		admob.initNetwork();
		admob.networkName = "Admob";
		interstitialNetworks.Add(admob);
		AdNetwork unityAds = new AdNetworkUnityAds();
		unityAds.probablity = RemoteSettings.AdProbUnityAds;
		unityAds.networkName = "UnityAds";
		if(unityAds.probablity > 0){
			unityAds.initNetwork();
			videoNetworks.Add(unityAds);
		}
		AdNetwork adColony = new AdNetworkAdColony();
		adColony.probablity = RemoteSettings.AdProbAdColony;
		adColony.networkName = "AdColony";
		if(adColony.probablity > 0){
			adColony.initNetwork();
			videoNetworks.Add(adColony);
		}
	}

	public void loadNextInterstitial(){
		for(int i=0; i<interstitialNetworks.Count; i++){
			interstitialNetworks[i].loadInterstitial();
		}
	}

	public bool hasInterstitial(){
		bool has = false;
		for(int i=0; i<interstitialNetworks.Count; i++){
			// The call sits before the OR, so every network's hasInterstitial runs even after one
			// has reported true.
			has = interstitialNetworks[i].hasInterstitial() || has;
		}
		return has;
	}

	public bool showInterstitial(){
		Queue<AdNetwork>	queue = getInterstitialQueue();
		while(queue.Count>0){
			AdNetwork	network = queue.Dequeue();
			// The first network that manages to show ends the search; false means none could.
			if(network.showInterstitial()){
				return true;
			}
		}
		return false;
	}

	Queue<AdNetwork> getInterstitialQueue(){
		Queue<AdNetwork> queue = new Queue<AdNetwork>();
		for(int i=0; i<interstitialNetworks.Count; i++){
			queue.Enqueue(interstitialNetworks[i]);
		}
		return queue;
	}

	/// Video Ads

	public void loadNextVideoAd(){
		for(int i=0; i<videoNetworks.Count; i++){
			videoNetworks[i].loadVideoAd();
		}
	}

	public bool hasVideoAd(){
		bool has = false;
		for(int i=0; i<videoNetworks.Count; i++){
			has = videoNetworks[i].hasVideoAd() || has;
		}
		H.print("hasVideoAd(). Returning: " + has);
		return has;
	}

	public bool showVideoAd(System.Action<bool> completedView = null){
		Queue<AdNetwork>	queue = getVideoQueue();
		while(queue.Count>0){
			AdNetwork	network = queue.Dequeue();
			H.print("Trying to show ad from: " + network.networkName);
			// completedView is passed only to the network that is being tried.
			if(network.showVideoAd(completedView)){
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Builds a weighted shuffle without replacement. For example, with UnityAds at 3 and AdColony
	/// at 1, a roll of 3.5 out of 4 fails 3, drops to 0.5 and picks AdColony. UnityAds then fills
	/// the last slot, so UnityAds comes first about three times in four.
	/// </summary>
	Queue<AdNetwork> getVideoQueue(){

		Queue<AdNetwork> queue = new Queue<AdNetwork>();
		List<AdNetwork> all = new List<AdNetwork>(videoNetworks);
		while(queue.Count < videoNetworks.Count){
			 float weight = UnityEngine.Random.Range(0, totalWeights(all) );
			for(int i=0; i<all.Count; i++){
				if(weight < all[i].probablity){
					queue.Enqueue(all[i]);
					// Removing the pick shrinks the total used by the next roll.
					all.Remove(all[i]);
					break;
				}else{
					weight -= all[i].probablity;
				}
			}
		}

		return queue;
	}

	float totalWeights(List<AdNetwork> networks){
		float total = 0;
		for(int i=0; i<networks.Count; i++){
			total += networks[i].probablity;
		}
		return total;
	}
}
