/*
 * Runs the intro scene. A first click shows a skip button, and skipping or the animation's end
 * starts one closing sequence. The sequence fades picture and sound, then either records the
 * viewing and saves before going to "LevelScene", or goes to "MapScene" when the intro was opened
 * from the map.
 */
using UnityEngine;
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;

public class IntroEndingBehaviour : MonoBehaviour {

	private bool hasClickedScene = false;
	public GameObject skipIntroButton;
	public Animator animator;


	private bool skipped= false;
	private bool hasEnded = false;

	// Use this for initialization
	void Start () {
		// Gravity is set to -30 for this scene's physics.
		Physics2D.gravity = new Vector2(0,-30);
		if(LoadingUI.Instance != null)
		{
			LoadingUI.Instance.hideLoadingWindow ();
			LoadingUI.Instance.fadeController.fadeToGameNoCRInTime(2f);
			LoadingUI.Instance.enableUIInput ();
		}
		H.trackStartupProcess ("005", 0);
	}

	public void introAnimationEnded()
	{
		// The skip button and the animation's end event both come here; the sequence runs once.
		if(hasEnded)
		{
			return;
		}
		hasEnded = true;
		StartCoroutine (introEndedSequence ());
	}

	IEnumerator introEndedSequence()
	{
		H.trackStartupProcess ("006", 0);
		// Started without waiting, so the half-second fade to black runs alongside the one-second
		// bus fade and wait.
		StartCoroutine (LoadingUI.Instance.fadeController.fadeToBlack (0.5f));

		MasterAudio.FadeBusToVolume ("IntroSceneBus", 0f, 1f);
		yield return new WaitForSeconds (1f);

		if (!H.isWatchingIntroFromMap)
		{
			if(skipped == true)
			{
				H.trackIntroWatched("No");
			}
			else
			{
				H.trackIntroWatched("Yes");
			}
			// The level number is set and the scene is left only after the save coroutine has
			// finished.
			yield return StartCoroutine(UserData.Instance.saveUserDataToServer(5f, 5f));
			MapBridge.get().currentLevelNumber = 1;
			GA.SettingsGA.SubmitInterval = 999f; // tell GA library to avoid submitting events
			H.loadLevel("LevelScene");
		}else{
			H.loadLevel("MapScene");
		}
	}

	public void sceneClicked()
	{
		// Only the first click shows the button; later clicks change nothing.
		if(!hasClickedScene)
		{
			skipIntroButton.SetActive(true);
			hasClickedScene = true;
		}
	}
	
	public void skipIntroButtonClicked()
	{
		// Disabling the button stops repeat clicks, and hasEnded already limits the sequence to a
		// single run.
		skipIntroButton.GetComponent<UIButton>().enabled = false;
		skipped = true;
		introAnimationEnded ();
	}
}
