/*
 * Checks the weighted ordering of video networks by sampling: four networks with fixed weights are
 * built, a queue is drawn a million times, and how often each network comes first is logged, which
 * should track its share of the total weight.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TestingAdAlgoritm : MonoBehaviour {
	private List<AdNetwork> videoNetworks;

	// Use this for initialization
	IEnumerator Start () {
		// Waits one frame before running the test.
		yield return null;
		
		videoNetworks = new List<AdNetwork>();
		
		float unityprob = 0.99f;
		float adcolonyprob = 0.009f;
		float ads1prob = 0.0009f;
		float ads2prob = 0.0001f;
		
		AdNetwork unityads = new AdNetworkUnityAds();
		unityads.probablity = unityprob;
		unityads.networkName = "UnityAds";
		// Networks with zero weight are left out, so they can never be drawn.
		if(unityads.probablity > 0){
			videoNetworks.Add(unityads);
		}
		
		AdNetwork adcolony = new AdNetworkAdColony();
		adcolony.probablity = adcolonyprob;
		adcolony.networkName = "AdColony";
		if(adcolony.probablity > 0){
			videoNetworks.Add(adcolony);
		}
		
		AdNetwork ADS1 = new AdNetworkUnityAds();
		ADS1.probablity = ads1prob;
		ADS1.networkName = "ADS1";
		if(ADS1.probablity > 0){
			videoNetworks.Add(ADS1);
		}
		
		AdNetwork ADS2 = new AdNetworkUnityAds();
		ADS2.probablity = ads2prob;
		ADS2.networkName = "ADS2";
		if(ADS2.probablity > 0){
			videoNetworks.Add(ADS2);
		}
		
		int sampleSize = 1000000;
		int timesAdColonyIsFirst=0;
		int timesUnityIsFirst=0;
		int timesads1=0;
		int timesads2=0;
		
		for(int i=0 ; i < sampleSize; i++){
			Queue<AdNetwork> adnetworkQueue = getVideoQueue();
			if(adnetworkQueue.Count >= 2){
				if(adnetworkQueue.Peek().networkName == "UnityAds"){
					timesUnityIsFirst++;
				}else if(adnetworkQueue.Peek().networkName == "AdColony"){
					timesAdColonyIsFirst++;
				}else if(adnetworkQueue.Peek().networkName == "ADS1"){
					timesads1++;
				}else if(adnetworkQueue.Peek().networkName == "ADS2"){
					timesads2++;
				}else{
					Debug.LogError("Adnetwork is neither!");
				}
			}else{
				Debug.LogError("adnetworkCount is less than 2!");
			}
		}
		Debug.Log("First of " + sampleSize + ": UnityAds " + timesUnityIsFirst + ", AdColony " + timesAdColonyIsFirst + ", ADS1 " + timesads1 + ", ADS2 " + timesads2);
	}
	
	/// <summary>
	/// Builds an order by weighted draws without replacement: each pass picks one remaining network
	/// with chance proportional to its weight, then removes it, until all are queued.
	/// </summary>
	private Queue<AdNetwork> getVideoQueue(){
		Queue<AdNetwork> queue = new Queue<AdNetwork>();		//will hold adnetworks in random order
		List<AdNetwork> adnetworksLeft = new List<AdNetwork>(videoNetworks);
		
		while(queue.Count < videoNetworks.Count){
			// With weights 0.99, 0.009, 0.0009 and 0.0001, a sample of 0.995 passes UnityAds,
			// drops to 0.005 and picks AdColony.
			float sample = Random.Range(0, totalWeights(adnetworksLeft));
			for(int iter=0 ; iter < adnetworksLeft.Count; iter++){
				if(sample < adnetworksLeft[iter].probablity){
					queue.Enqueue(adnetworksLeft[iter]);
					adnetworksLeft.Remove(adnetworksLeft[iter]);
					// Break ends this pass; the list has shrunk and the next draw must use the new
					// total.
					break;
				}else{
					sample-= adnetworksLeft[iter].probablity;
				}
			}
		}
		
		return queue;
	}
	
	private float totalWeights(List<AdNetwork> networks){
		float sum =0;
		for(int i=0 ; i < networks.Count; i++){
			sum += networks[i].probablity;
		}
		return sum;
	}
}
