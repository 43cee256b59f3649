/*
 * Builds the backyard from saved data in two passes over the children of fluffiesParent. First
 * every fluffy becomes a shadow topped with a question mark. Then each entry of
 * UserData.Instance.fluffyDictionary (key is the fluffy ID, value is a count) turns the matching
 * fluffy happy and gives it a count label, and the speech system gets the total.
 */
using UnityEngine;
using System.Collections.Generic;

public class BackyardController : MonoBehaviour {
	public GameObject questionMarkPrefab;
	public GameObject fluffiesParent;
	public GameObject fluffyTextPrefab;
	public FluffySpeechSystem fluffySpeechSystem;
	// Use this for initialization
	void Start () {
	
	}

	public void loadFluffies()
	{
		// This pass must run before the dictionary pass, so that only fluffies with no entry stay
		// as question-marked shadows.
		foreach(Transform fluffy in fluffiesParent.transform)
		{
			FluffyBehaviour fb = fluffy.GetComponent<FluffyBehaviour>();
			fb.fluffyState = FluffyBehaviour.FluffyState.Shadow;
			fb.switchFluffyState();
			GameObject question = Instantiate(questionMarkPrefab,fluffy.position,Quaternion.identity) as GameObject;
			question.transform.parent = fluffy;
			question.transform.Translate(new Vector3(0,0.33f,0));
			question.transform.localScale = Vector3.one;
		}
		
		foreach(KeyValuePair<int,int> pair in UserData.Instance.fluffyDictionary)
		{
			Transform fluffyTransform = fluffiesParent.transform.FindChild("Fluffy"+pair.Key);
			if(fluffyTransform == null)
			{
				Debug.LogWarning("could not find fluffy "+"Fluffy"+pair.Key+" in scene!");
				continue;
			}
			// The lookup finds the marker only because Unity names an instance after its prefab
			// plus "(Clone)", so the prefab has to be named QuestionMark.
			Transform questionTransform = fluffyTransform.FindChild("QuestionMark(Clone)");
			if(questionTransform != null)
				Destroy(questionTransform.gameObject);
			FluffyBehaviour fb = fluffyTransform.GetComponent<FluffyBehaviour>();
			fb.fluffyState = FluffyBehaviour.FluffyState.Happy;
			fb.fluffyID = pair.Key;
			// Fluffy 1 never jumps; every other listed fluffy starts its random jump loop after 1
			// to 5 seconds.
			if(fb.fluffyID != 1)
			{
				fb.jumpRandomly = true;
				fb.invokeMaybeJump(Random.Range(1f,5f));
			}
			fb.jumpWhileHappy = false;
			fb.switchFluffyState();

			GameObject fluffyText = Instantiate(fluffyTextPrefab,fluffyTransform.position,Quaternion.identity) as GameObject;
			fluffyText.transform.parent = fluffyTransform;
			fluffyText.transform.Translate(new Vector3(0,-0.2331289f,0));
			fluffyText.transform.localScale = new Vector3(0.09346326f,0.09346326f,0.09346326f);
			// For example the pair (3, 2) finds "Fluffy3" and shows "2x " followed by its
			// fluffyName.
			fluffyText.GetComponent<TextMesh>().text = pair.Value+"x "+fb.fluffyName;
			
			fluffyText.transform.GetComponent<MeshRenderer>().sortingOrder = 15;
		}
		
		//do fluffy speach and speach text
		fluffySpeechSystem.setSpeech(UserData.Instance.totalFluffies);
	}
}
