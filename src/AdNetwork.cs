using UnityEngine;

/// <summary>
/// Base network. Every default reports nothing available and shows nothing.
/// </summary>
public class AdNetwork {
	/// <summary>
	/// Relative weight for the random ordering of networks, not a true probability.
	/// </summary>
	public float probablity;
	public bool containsInterstitials;
	public bool containsVideoAds;
	public string networkName;

	public AdNetwork() {

	}

	// Used for initializing the network
	public virtual void initNetwork(){
		//will be overiden
	}

	// will be called by adsystem after game loads
	// will use asynchronous mechanism to load ads
	// network will store it internally and wait till 
	// hasInterstitial() is called
	public virtual void loadInterstitial(){
		//will be overiden
	}

	public virtual bool hasInterstitial(){
		//to be overiden
		return false;
	}
	
	public virtual bool showInterstitial(){
		//to be overiden
		return false;
	}


	// will be called by adsystem after game loads
	// will use asynchronous mechanism to load ads
	// network will store it internally and wait till 
	// hasVideoAd() is called
	public virtual void loadVideoAd(){
		//will be overiden
	}

	public virtual bool hasVideoAd(){
		//to be overiden
		return false;
	}
	
	/// <summary>
	/// completedAd is given whether the viewer earned the reward.
	/// </summary>
	public virtual bool showVideoAd(System.Action<bool> completedAd){
		//to be overiden
		return false;
	}
}
