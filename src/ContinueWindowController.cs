/*
 * Drives the "continue?" window shown when the player runs out of life. The window offers a free
 * continue, or a paid one with DNA or by watching a video ad. showFillUpLifeWindow opens it. Yes
 * either refills at once when the continue is free, or slides in the DNA and ad buttons. Every
 * close runs through windowTween's finish callback, which is replaced before each reverse play.
 * Refills end in mainGUI.controller.refillLifeAndContinue, and refusals end in dieAndRestart. The
 * refill paths also schedule a 5-second Invoke as a fallback, gated by safetyCall.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Facebook.MiniJSON;
using CodeStage.AntiCheat.ObscuredTypes;

public class ContinueWindowController : MonoBehaviour {

	public GameObject shopRibbon;
	public GameObject window;
	public UITweener windowTween;
	public UILabel dnaCost;
	public UILabel adsLeftLabel;
	public UIButton watchAdButton;
	public UIButton buyWithDNAButton;
	public GameObject buyWithDNAGameObject;
	public UITweener watchAdButtonTween;
	public UITweener buyWithDNAButtonTween;
	public UIButton yesButton;
	public UIButton noButton;
	public LevelSceneGUI mainGUI;

	/// <summary>
	/// Set from showFillUpLifeWindow's argument; when true, Yes refills at no cost.
	/// </summary>
	private bool givePurchaseFree = false;
	private bool canWatchVideoAd = false;
	private bool isShowingVideoAd = false;
	private string dateKey;
	/// <summary>
	/// Per-run ad allowance, set only by resetAdsLeftToWatch and lowered by one after each
	/// completed ad.
	/// </summary>
	private int adsLeftThisRun;
	/// <summary>
	/// Together these pick the branch in refillLifeAndCloseWindow; both are false for the free
	/// continue.
	/// </summary>
	public bool refillingWithDNA = false;
	public bool refillingWithAds = false;
	/// <summary>
	/// Set when a refill close starts and cleared by the tween callback or the fallback, whichever
	/// runs first.
	/// </summary>
	private bool safetyCall = false;

	// Use this for initialization
	void Start () {
		isShowingVideoAd = false;
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Waits one frame before playing so the buttons just activated in this frame can tween.
	/// </summary>
	private IEnumerator animateButtonsForward() {
		yield return null;
		buyWithDNAButtonTween.PlayForward();
		watchAdButtonTween.PlayForward();
	}
	private IEnumerator animateButtonsBackward() {
		yield return null;
		buyWithDNAButtonTween.PlayReverse();
		watchAdButtonTween.PlayReverse();
	}
	
	/// <summary>
	/// If the DNA and ad buttons are showing, they slide out first and the window closes from their
	/// finish callback. Disabling Yes and No blocks repeat clicks during the animation.
	/// </summary>
	public void noButtonClicked() {
		if (buyWithDNAGameObject.activeSelf) {
			buyWithDNAButtonTween.SetOnFinished(() => {
				buyWithDNAGameObject.SetActive(false);
				watchAdButton.gameObject.SetActive(false);
				closeWindowNoRefill();
			});
			noButton.isEnabled = false;
			yesButton.isEnabled = false;
			StartCoroutine(animateButtonsBackward());
		} else {
			closeWindowNoRefill();
		}
	}

	public void yesButtonClicked() {
		if (givePurchaseFree) {
			refillingWithAds = false;
			refillingWithDNA = false;
			refillLifeAndCloseWindow();
			H.trackContinueButtonPressFree("Yes");
		} else {
			showDNAADButtons();
		}
	}

	/// <summary>
	/// Three cases: ads allowed and one available enables the button; ads allowed but none loaded
	/// disables it and shows the no-ads text; no ads left this run only disables it.
	/// </summary>
	private void showDNAADButtons() {
		if (canWatchVideoAd && AdSystem.instance != null && AdSystem.instance.hasVideoAd()) {
			watchAdButton.isEnabled = true;
		} else if (canWatchVideoAd) {
			watchAdButton.isEnabled = false;
			adsLeftLabel.text = GlobalStates.noAdsFoundString;
		} else {
			watchAdButton.isEnabled = false;
		}
		buyWithDNAGameObject.SetActive(true);
		watchAdButton.gameObject.SetActive(true);
		// Clears any earlier close callback so playing the tween forward does not close the
		// window.
		buyWithDNAButtonTween.SetOnFinished(() => {
		});
		StartCoroutine(animateButtonsForward());
		yesButton.isEnabled = false;
	}

	public void refillWithDNAClicked() {
		StartCoroutine(FillUpLifeButtonCoroutine());
	}
	
	/// <summary>
	/// The refill and the decrement of the allowance happen only when the ad reports completed. An
	/// ad that is skipped leaves the window open.
	/// </summary>
	public void refillWithAdClicked() {
		H.trackContinueButtonPress("Ad");
		if (AdSystem.instance.hasVideoAd()) {
			refillingWithDNA = false;
			refillingWithAds = true;
			AdSystem.instance.showVideoAd(completed => {
				if (completed) {
					refillLifeAndCloseWindow();
					adsLeftThisRun--;
				}
			});
		} else {
			watchAdButton.isEnabled = false;
			adsLeftLabel.text = GlobalStates.noAdsFoundString;
		}
	}

	void OnApplicationPause(bool pauseStatus) {
	}

	public void resetAdsLeftToWatch() {
		adsLeftThisRun = RemoteSettings.videoAdsPerRun;
	}

	/// <summary>
	/// Resets the buttons to the plain Yes/No state. For a paid continue, the DNA and ad buttons
	/// appear once the window has finished sliding in.
	/// </summary>
	public void showFillUpLifeWindow(bool freeToContinue = false) {
		isShowingVideoAd = false;
		window.SetActive(true);
		givePurchaseFree = freeToContinue;
		adsLeftLabel.text = adsLeftThisRun + GlobalStates.leftThisRunString;
		buyWithDNAGameObject.SetActive(false);
		watchAdButton.gameObject.SetActive(false);
		yesButton.gameObject.SetActive(true);
		noButton.gameObject.SetActive(true);
		yesButton.isEnabled = true;
		noButton.isEnabled = true;
		// The shop ribbon shows when the stash cannot cover the cost, e.g. 40 DNA against a cost
		// of 50.
		if (UserData.Instance.dnaStash < RemoteSettings.extraLifeCost) {
			shopRibbon.SetActive(true);
		} else {
			shopRibbon.SetActive(false);
		}

		dateKey = System.DateTime.Now.Date.ToShortDateString();
		int adsYetTodayWatched = ObscuredPrefs.GetInt(dateKey, 0);
		// The ad option depends only on the run allowance; ad availability is checked later, in
		// showDNAADButtons.
		canWatchVideoAd = adsLeftThisRun > 0;
		watchAdButton.isEnabled = canWatchVideoAd;
		dnaCost.text = RemoteSettings.extraLifeCost.ToString();
		if (!givePurchaseFree) {
			windowTween.SetOnFinished(() => {
				showDNAADButtons();
			});
		} else {
			windowTween.SetOnFinished(() => {
			});
		}
		windowTween.PlayForward();
	}

	/// <summary>
	/// Every branch disables input and reverses the window tween. The refill happens in the tween's
	/// finish callback. The DNA and ad branches first slide their buttons out, then reverse the
	/// window.
	/// </summary>
	private void refillLifeAndCloseWindow() {
		if (refillingWithDNA) {
			// If the window tween has not finished within 5 seconds, the fallback performs the
			// refill and the DNA accounting.
			Invoke("safetyCallRefillDNA", 5f);
			safetyCall = true;
			buyWithDNAButtonTween.SetOnFinished(() => {
				buyWithDNAGameObject.SetActive(false);
				watchAdButton.gameObject.SetActive(false);
				windowTween.SetOnFinished(() => {
					safetyCall = false;
					window.SetActive(false);
					mainGUI.controller.refillLifeAndContinue();
					H.trackDNASpent("EmergencyLife", RemoteSettings.extraLifeCost);
					UserData.Instance.addToDNAFromEnemies(-RemoteSettings.extraLifeCost);
				});
				windowTween.PlayReverse();
			});
			noButton.isEnabled = false;
			yesButton.isEnabled = false;
			StartCoroutine(animateButtonsBackward());
			yesButton.isEnabled = false;
		} else if (refillingWithAds) {
			Invoke("safetyCallRefill", 5f);
			safetyCall = true;
			buyWithDNAButtonTween.SetOnFinished(() => {
				buyWithDNAGameObject.SetActive(false);
				watchAdButton.gameObject.SetActive(false);
				windowTween.SetOnFinished(() => {
					safetyCall = false;
					window.SetActive(false);
					mainGUI.controller.refillLifeAndContinue();
				});
				windowTween.PlayReverse();
			});
			noButton.isEnabled = false;
			yesButton.isEnabled = false;
			StartCoroutine(animateButtonsBackward());
		} else {
			Invoke("safetyCallRefill", 5f);
			safetyCall = true;
			noButton.isEnabled = false;
			yesButton.isEnabled = false;
			windowTween.SetOnFinished(() => {
				safetyCall = false;
				window.SetActive(false);
				mainGUI.controller.refillLifeAndContinue();
			});
			windowTween.PlayReverse();
		}
	}

	/// <summary>
	/// Does the refill only if safetyCall is still set, meaning the tween callback has not already
	/// cleared it.
	/// </summary>
	private void safetyCallRefill() {
		if (safetyCall) {
			safetyCall = false;
			window.SetActive(false);
			mainGUI.controller.refillLifeAndContinue();
		}
	}
	private void safetyCallRefillDNA() {
		if (safetyCall) {
			safetyCall = false;
			window.SetActive(false);
			mainGUI.controller.refillLifeAndContinue();
			H.trackDNASpent("EmergencyLife", RemoteSettings.extraLifeCost);
			UserData.Instance.addToDNAFromEnemies(-RemoteSettings.extraLifeCost);
		}
	}

	/// <summary>
	/// With enough DNA it charges and refills straight away. Otherwise it waits for the shop window
	/// to finish, refreshes the label, waits a frame and checks the stash again. It tracks
	/// "Shop-No" and leaves the window open if the stash is still short.
	/// </summary>
	private IEnumerator FillUpLifeButtonCoroutine() {
		if (UserData.Instance.dnaStash >= RemoteSettings.extraLifeCost) {

			H.trackContinueButtonPress("DNA");
			refillingWithDNA = true;
			refillingWithAds = false;
			UserData.Instance.dnaStash -= RemoteSettings.extraLifeCost;
			mainGUI.setDNALabelToStash();

			refillLifeAndCloseWindow();
		} else {
			yield return StartCoroutine(mainGUI.shopController.openWindowAndHandlePurchases());
			mainGUI.setDNALabelToStash();
			yield return null;
			if (UserData.Instance.dnaStash >= RemoteSettings.extraLifeCost) {
				H.trackContinueButtonPress("Shop-Yes");
				refillingWithDNA = true;
				refillingWithAds = false;
				UserData.Instance.dnaStash -= RemoteSettings.extraLifeCost;
				mainGUI.setDNALabelToStash();
				refillLifeAndCloseWindow();
			} else {
				H.trackContinueButtonPress("Shop-No");
			}
		}
	}

	/// <summary>
	/// The tracking event depends on whether the continue was free. Input is disabled, then the
	/// window slides out and the player dies and restarts.
	/// </summary>
	public void closeWindowNoRefill() {
		if (givePurchaseFree) {
			H.trackContinueButtonPressFree("No");
		} else {
			H.trackContinueButtonPress("No");
		}
		noButton.isEnabled = false;
		yesButton.isEnabled = false;
		windowTween.SetOnFinished(() => {
			window.SetActive(false);
			mainGUI.controller.dieAndRestart();
		});
		windowTween.PlayReverse();
	}
}
