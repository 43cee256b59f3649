/*
 * Shows a full-screen black panel and fades it in or out over time, with a loading animation shown
 * while it is black. The fade coroutines use SmoothStep on the elapsed fraction. The NoCR methods
 * start them for callers that cannot yield.
 */
using UnityEngine;
using System.Collections;

public class FadeInOutController : MonoBehaviour {

	private const float fadeToBlackTime = 0.3f;
	private const float fadeToGameTime = 0.3f;

	public UIPanel blackPanel;
	public GameObject loadingAnimation;

	/// <summary>
	/// Starts fully black and waits one frame before fading. At 0.15 s of 0.3, SmoothStep gives
	/// alpha 0.5. A fadeTime of 0 or less skips the loop.
	/// </summary>
	public IEnumerator fadeToGame(float fadeTime = fadeToGameTime) {
		loadingAnimation.SetActive(false);
		blackPanel.gameObject.SetActive(true);
		blackPanel.alpha = 1f;
		yield return null;
		float timePassed = 0f;
		while (timePassed < fadeTime) {
			blackPanel.alpha = Mathf.SmoothStep(1f, 0f, timePassed / fadeTime);
			yield return null;
			timePassed += Time.deltaTime;
		}
		blackPanel.alpha = 0f;
		blackPanel.gameObject.SetActive(false);
	}

	/// <summary>
	/// Shows black at once; the loading animation appears only if asked.
	/// </summary>
	public void showBlack(bool showLoadingAnimation = false) {
		blackPanel.gameObject.SetActive(true);
		blackPanel.alpha = 1f;
		loadingAnimation.SetActive(showLoadingAnimation);
	}

	public void hideBlack() {
		loadingAnimation.SetActive(false);
		blackPanel.gameObject.SetActive(false);
		blackPanel.alpha = 0f;
	}

	/// <summary>
	/// Unlike fadeToGame, this leaves the panel active and fully black, and switches the loading
	/// animation on.
	/// </summary>
	public IEnumerator fadeToBlack(float fadeTime = fadeToBlackTime) {
		blackPanel.gameObject.SetActive(true);
		blackPanel.alpha = 0f;
		float timePassed = 0f;
		while (timePassed < fadeTime) {
			blackPanel.alpha = Mathf.SmoothStep(0f, 1f, timePassed / fadeTime);
			yield return null;
			timePassed += Time.deltaTime;
		}
		blackPanel.alpha = 1f;
		loadingAnimation.SetActive(true);
	}

	public void fadeToGameNoCRInTime(float timeForFade) {
		StartCoroutine(fadeToGame(timeForFade));
	}

	public void fadeToGameNoCR() {
		StartCoroutine(fadeToGame(fadeToGameTime));
	}

	public void fadeToBlackNoCR() {
		StartCoroutine(fadeToBlack(fadeToBlackTime));
	}
}
