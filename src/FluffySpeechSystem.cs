/*
 * Shows a speech bubble whose text depends on a saved count, and remembers whether voices should
 * play for it.
 */
using UnityEngine;

public class FluffySpeechSystem : MonoBehaviour {
    public GameObject speechBubbleStandard;
    public TextMesh textMesh;
	
	private bool playVoices = false;
	
	[System.Serializable]
	public struct SpeechForSavedFluffies {
		public int savedFluffies;
		public string text;
	}
    public SpeechForSavedFluffies[] speechForSavedFluffies;
	
	/// <summary>
	/// Zero hides the bubble and mutes voices. Otherwise the first entry, in array order, whose
	/// savedFluffies is at least the count is used, or else the last entry. Example: with
	/// thresholds 3 and 10, a count of 5 picks the second entry and 12 falls back to the last.
	/// </summary>
	public void setSpeech(int savedFluffies) {
		if (savedFluffies == 0) {
			speechBubbleStandard.SetActive(false);
			playVoices = false;
			return;
		}
		
		string theText = null;
		for (int i=0; i < speechForSavedFluffies.Length; i++) {
			if (savedFluffies <= speechForSavedFluffies[i].savedFluffies) {
				theText = speechForSavedFluffies[i].text;
				break;
			}
		}
		
		if (theText == null) {
			theText = speechForSavedFluffies[speechForSavedFluffies.Length-1].text;			
		}
		
		speechBubbleStandard.SetActive(true);
		textMesh.text = theText;
		playVoices = true;
		
	}
	
	public void maybePlayVoices() {
		if (playVoices) {
			MasterAudio.PlaySoundAndForget(GlobalStates.sound_talkingcrabbymonkey);
		}
	}
}
