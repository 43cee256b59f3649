/*
 * Drives the level map's on-screen interface: the star, fluffy, silver-key and DNA counters, the
 * window for unlocking a locked level, switching between the map and backyard views, the settings
 * window and the credits press. Most actions run as coroutines that chain tweens, fixed waits and
 * screen fades. Several of them set the static MapController.inputDisabled flag so map input is
 * blocked while a window or animation is open, and clear it again when that window closes. The
 * unlock flow depends on showSpecialLevelUnlockForLevel storing the target level before the unlock
 * button handlers read it. The settings toggles write through Settings.get() and save each change
 * as soon as it is made.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;
using Parse;
using CodeStage.AntiCheat.ObscuredTypes;

public class LevelMapGUI : MonoBehaviour {
	
	public FluffySpeechSystem fluffySpeech;
	public UIButton nameChangeButton;
	public InputDialogController inputDialogController;
	public SimpleDialogsController dialogController,creditsController;
	public MapController mapController;
	public Camera2DPan camera2d;
	public TweenScale settingsScaleTween;
	public GameObject settingsWindow;
	public GameObject backyardButton,mapButton;
	public ShopController shopController;
	public Camera uiCamera, fluffyCamera, mainCamera;
	public GameObject darkEdges;
	public GameObject silverKeysGameObject;
	public UILabel silverKeysLabel;
	public UI2DSprite silverKeysSprite;
	public UI2DSprite silverKeysSpriteToAnimate;
	public TweenPosition silverKeysGainedPositionTween;
	public TweenAlpha silverKeysGainedAlphaTween;
	public GameObject unlockChallengeLevelWindow;
	public UILabel dnaLabel;
	public UILabel challSilverKeysLabel;
	public UIButton challUnlockButtton;
	public UILabel challSilverKeysReqLabel, challLevelName;
	public UITweener challTween, challSilverKeysReqLabelTween;
	public UILabel totalStarsLabel,totalFluffiesLabel;
	public UITweener totalStarsLabelTween, totalFluffiesLabelTween, silverKeysLabelTween;
	/// <summary>
	/// Running totals, shown as a zero-padded three-digit count over the public maximum. They
	/// change only through the setters and incrementers below, and each of those refreshes its
	/// label.
	/// </summary>
	private int totalStars, totalFluffies;
	public int maxStars, maxFluffies;
	
	public UIToggle soundToggle,vibrationToggle;
	public TutorialScript backyardTutorial, castleTutorial;
	
	/// <summary>
	/// Set by showSpecialLevelUnlockForLevel and read by the unlock handlers, so the window has to
	/// be opened through that method before its buttons are used.
	/// </summary>
	private Level tryingToUnlockGUILevel;
	public bool isInBackyard;
	public bool hasClickedMap;
	/// <summary>
	/// Holds Time.timeSinceLevelLoad from the last credits press. On release it is compared with
	/// creditsDebugTime (5 s) to choose between showing the credits and sending debug info.
	/// </summary>
	private float lastPressCreditsTime;
	private float creditsDebugTime = 5f;
	
	void Start() {
		dnaLabel.text = UserData.Instance.dnaStash.ToString();
		isInBackyard = false;
		hasClickedMap = false;
		// Copies the saved music and vibration settings into the toggles' starting state.
		initSettings();
	}
	
	public void showBackyardTutorial() {
		// Only a tap on the highlighted target continues into the same switch to the backyard that
		// the backyard button makes.
		StartCoroutine(backyardTutorial.showTutorial((bool targetClicked) => {
			if(targetClicked) {
				backyardButtonClicked();
			}
		}));
	}
	
	public void showCastleTutorial(Level castleLevel) {
		// The callback ignores targetClicked, so the unlock window opens after the tutorial in
		// either case.
		StartCoroutine(castleTutorial.showTutorial((bool targetClicked) => {
			StartCoroutine(showSpecialLevelUnlockForLevel(castleLevel));
		}));
	}
	
	private void initSettings()
    {
        soundToggle.startsActive = Settings.get().SETTING_MUSIC;
        vibrationToggle.startsActive = Settings.get().SETTING_VIBRATION;
    }
	
	public void setTotalFluffiesTo(int value) {
		totalFluffies = value;
		updateTotalFluffiesLabel();
	}
	
	public void setTotalStarsTo(int value) {
		totalStars = value;
		updateTotalStarsLabel();
	}
	
	public void setSilverKeysNoTween(int keys) {
		silverKeysLabel.text = "x" + keys;
	}

	public void setSilverKeysWithTween(int keys) {
		silverKeysLabel.text = "x" + keys;
		silverKeysLabelTween.ResetToBeginning();
		silverKeysLabelTween.PlayForward();
	}

	public void incrementTotalFluffies() {
		totalFluffies +=1;
		updateTotalFluffiesLabel();
		totalFluffiesLabelTween.ResetToBeginning();
		totalFluffiesLabelTween.PlayForward();
	}
	
	public void incrementTotalStars() {
		totalStars +=1;
		updateTotalStarsLabel();
		totalStarsLabelTween.ResetToBeginning();
		totalStarsLabelTween.PlayForward();
	}
	
	private void updateTotalFluffiesLabel() {
		// Example: totalFluffies 7 with maxFluffies 120 displays "007/120". A value of 1000 or
		// more prints all of its digits.
		totalFluffiesLabel.text = (totalFluffies.ToString("D3")) + "/" + maxFluffies;
	}

	private void updateTotalStarsLabel() {
		totalStarsLabel.text = (totalStars.ToString("D3")) + "/" + maxStars;
	}
	
	public void backyardButtonClicked() {
		StartCoroutine(mapOrBackyardClicked(false));
	}
	
	public void mapButtonClicked() {
		H.trackStartupProcess("013", 0);
		StartCoroutine(mapOrBackyardClicked(true));
	}
	
	public void challExitButtonClicked() {
		StartCoroutine(challExitButtonRoutine());
	}

	/// <summary>
	/// Waits 0.3 s so the reverse tween can play before the window is hidden. It then releases the
	/// input that showSpecialLevelUnlockForLevel blocked.
	/// </summary>
	IEnumerator challExitButtonRoutine() {
		challTween.PlayReverse();
		yield return new WaitForSeconds(0.3f);
		unlockChallengeLevelWindow.SetActive(false);
		MapController.inputDisabled = false;
	}
	
	public void challUnlockButtonClicked() {
		// Example: with 3 keys and a requirement of 5, only the requirement-label feedback plays,
		// and the window stays open with input still blocked. With 5 or more keys, the level is
		// unlocked.
		if(UserData.Instance.silverKeysAmount < tryingToUnlockGUILevel.mnrLevel.silverKeysReq) {
			StartCoroutine(animateSilverKeysTween());
		}
		else {
			StartCoroutine(unlockAndAnimateSpecialLevel());
		}
	}

	/// <summary>
	/// Flies a key sprite from a world position on the map to the silver-key counter, then updates
	/// that counter. It does nothing unless MapController.justGainedSilverKey is set. The world
	/// point is turned into a viewport point by the main camera and then mapped back through the UI
	/// camera. Its z is taken from the target, so the tween moves only within the UI plane.
	/// </summary>
	public IEnumerator animateSilverKeyGained(Vector3 fromPositionInWorld) {
		if(!MapController.justGainedSilverKey) yield break;
		Vector3 fromPosition = uiCamera.ViewportToWorldPoint(mainCamera.WorldToViewportPoint(fromPositionInWorld));
		Vector3 toPosition = silverKeysSprite.transform.localPosition;
		fromPosition.z = toPosition.z;

		silverKeysGainedPositionTween.from = fromPosition;
		silverKeysGainedPositionTween.to = toPosition;

		silverKeysGainedPositionTween.ResetToBeginning();
		silverKeysGainedAlphaTween.ResetToBeginning();
		
		silverKeysGainedPositionTween.PlayForward();
		silverKeysGainedAlphaTween.PlayForward();
		
		// The 1.2 s pause lets the fly-in tweens run before the counter label changes and pulses.
		yield return new WaitForSeconds(1.2f);
		
		setSilverKeysWithTween(UserData.Instance.silverKeysAmount);
	}
	
	IEnumerator unlockAndAnimateSpecialLevel() {
		// The keys are spent, an empty result for the level is added and a server save is started
		// before any animation runs. The save runs alongside the animation and is not waited on.
		UserData.Instance.silverKeysAmount = UserData.Instance.silverKeysAmount - tryingToUnlockGUILevel.mnrLevel.silverKeysReq;
		silverKeysLabel.text = "x" + UserData.Instance.silverKeysAmount;
		UserData.Instance.levelResults.Add(LevelResult.createNew(tryingToUnlockGUILevel.mnrLevel.levelNumber,0,0,0,false));
		StartCoroutine(UserData.Instance.saveUserDataToServer(10f, 10f));
		
		challTween.PlayReverse();
		yield return new WaitForSeconds(0.3f);
		
		H.vibrate();
		
		unlockChallengeLevelWindow.SetActive(false);
		
		// Waits for the camera to finish panning onto the level before the unlock sound plays and
		// the level becomes playable.
		yield return StartCoroutine(camera2d.smoothDampOverTime(tryingToUnlockGUILevel.transform, 0.4f));
		
		MasterAudio.PlaySoundAndForget("DoorUnlocked");
		
		tryingToUnlockGUILevel.setPlayable();
		yield return new WaitForSeconds(1f);
		
		// Input comes back only after the 1 s pause, and the level's OnClick is called straight
		// away.
		MapController.inputDisabled = false;
		tryingToUnlockGUILevel.OnClick();
		yield return null;
	}
	
	IEnumerator animateSilverKeysTween() {
		MasterAudio.PlaySoundAndForget("DoorLocked");
		// The tween is enabled only for the 0.3 s of feedback and is switched off again
		// afterwards.
		challSilverKeysReqLabelTween.enabled = true;
		challSilverKeysReqLabelTween.PlayForward();
		yield return new WaitForSeconds(0.3f);
		challSilverKeysReqLabelTween.enabled = false;
	}
	
	/// <summary>
	/// Blocks map input, remembers the level and fills in its name, the player's keys and the
	/// required keys, for example "x3" and "5 Keys". Input stays blocked until the exit or unlock
	/// path clears it.
	/// </summary>
	public IEnumerator showSpecialLevelUnlockForLevel(Level guiLevel) {
		MapController.inputDisabled = true;
		tryingToUnlockGUILevel = guiLevel;
		
		DRANERIXLevel tryingToUnlockLevel = guiLevel.mnrLevel;
		
		challLevelName.text = tryingToUnlockLevel.levelName.ToUpper();
		challSilverKeysLabel.text  = "x" + UserData.Instance.silverKeysAmount;
		challSilverKeysReqLabel.text = tryingToUnlockLevel.silverKeysReq + " Keys";
		unlockChallengeLevelWindow.SetActive(true);
		
		challTween.PlayForward();
		yield return new WaitForSeconds(0.3f);
	}
	
	/// <summary>
	/// True lets each regular and special level button set its own state from its level. False
	/// disables every one of them, which is what the backyard view uses.
	/// </summary>
	private void enableAllLevelButtons(bool enabled) {
		if(enabled) {
			for(int i = 0;i<mapController.loadedGUILevels.Count;i++) {
				mapController.loadedGUILevels[i].setButtonEnabledDependingOnState();
			}
			
			for(int i = 0;i<mapController.loadedSpecialLevels.Count;i++) {
				mapController.loadedSpecialLevels[i].setButtonEnabledDependingOnState();
			}
		}
		else {
			for(int i = 0;i<mapController.loadedGUILevels.Count;i++) {
				mapController.loadedGUILevels[i].button.isEnabled = false;
			}
			
			for(int i = 0;i<mapController.loadedSpecialLevels.Count;i++) {
				mapController.loadedSpecialLevels[i].button.isEnabled = false;
			}
		}
	}

	private IEnumerator mapOrBackyardClicked(bool showMap) {
		// A showMap of true switches to the map, and false to the backyard.
		isInBackyard = !showMap;
		
		hasClickedMap = true;
		
		// The cameras, buttons and edge overlay are swapped only once the fade to black has
		// finished, so the switch happens off screen.
		yield return StartCoroutine(LoadingUI.Instance.fadeController.fadeToBlack(0.3f));
		fluffyCamera.enabled = !showMap;
		mainCamera.enabled = showMap;
		
		mapButton.SetActive(!showMap);
		backyardButton.SetActive(showMap);
		darkEdges.SetActive(showMap);
		
		// Starts the fade back in without waiting, so the level buttons and music change while the
		// fade is playing.
		LoadingUI.Instance.fadeController.fadeToGameNoCR();
		
		enableAllLevelButtons(showMap);
		
		// Both branches fade all three music clips over 1 s, stop all audio and then start the
		// clip for the chosen view. Only the backyard branch may also play voices.
		if(showMap) {
			MasterAudio.FadeOutAllOfSound("KartanGladMusikCombRep", 1f);
			MasterAudio.FadeOutAllOfSound("KartanSorgsenMusikComb", 1f);
			MasterAudio.FadeOutAllOfSound("KartanGladMusikComb", 1f);
			yield return new WaitForSeconds(1f);
			MasterAudio.StopEverything();
			MasterAudio.PlaySoundAndForget("KartanSorgsenMusikComb");
		}
		else {
			MasterAudio.FadeOutAllOfSound("KartanSorgsenMusikComb", 1f);
			MasterAudio.FadeOutAllOfSound("KartanGladMusikComb", 1f);
			MasterAudio.FadeOutAllOfSound("KartanGladMusikCombRep", 1f);
			yield return new WaitForSeconds(1f);
			MasterAudio.StopEverything();
			MasterAudio.PlaySoundAndForget("KartanGladMusikCombRep");
			fluffySpeech.maybePlayVoices();
		}
	}

	public void dnaPowerShopButtonClicked() {
		StartCoroutine(powershopRoutine());
	}
	
	public Vector3 getBackyardSignVector3InScreenSpace() {
		return uiCamera.WorldToScreenPoint(backyardButton.transform.position);
	}

	/// <summary>
	/// Input stays blocked for the whole shop session. The DNA label is refreshed once the shop
	/// coroutine returns.
	/// </summary>
	private IEnumerator powershopRoutine() {
		MapController.inputDisabled = true;
		yield return StartCoroutine(shopController.openWindowAndHandlePurchases());
		dnaLabel.text = UserData.Instance.dnaStash.ToString();
		MapController.inputDisabled = false;
	}

	public void settingsButtonClicked() {
		settingsWindow.SetActive(true);
		MapController.inputDisabled = true;
		// Replaces any close callback left by settingsExitButtonClicked, so the opening tween does
		// not hide the window when it finishes.
		settingsScaleTween.SetOnFinished (() => {
		});
		settingsScaleTween.PlayForward();
		
		// The nick can be changed only while a Parse user is logged in.
		nameChangeButton.isEnabled = ParseUser.CurrentUser != null;
	}
	
	public void settingsExitButtonClicked() {
		// The window is hidden and input restored only once the reverse scale tween has finished.
		settingsScaleTween.SetOnFinished (() => {
			settingsWindow.SetActive(false);
			MapController.inputDisabled = false;
		});
		settingsScaleTween.PlayReverse();
	}
	
	private int uglyFixMethodCount;
	/// <summary>
	/// The counter is shared with vibrationOnOffButtonClicked, so the first two calls to either
	/// handler, counted together, return without touching the settings. From the third call on, the
	/// toggle value is stored and saved.
	/// </summary>
	public void soundOnOffButtonClicked() {
		if(uglyFixMethodCount < 2) {
			uglyFixMethodCount++;
			return;
		}
		Settings.get().SETTING_MUSIC = soundToggle.value;
		Settings.get().saveBoolNormal(Settings.get().SETTING_MUSIC_STRING, Settings.get().SETTING_MUSIC);
		// Turning music on starts the map clip, and turning it off stops all audio.
		if(Settings.get().SETTING_MUSIC) {
			MasterAudio.PlaySoundAndForget("KartanSorgsenMusikComb");
		}
		else {
			MasterAudio.StopEverything();
		}
	}
	
	public void vibrationOnOffButtonClicked() {
		if(uglyFixMethodCount < 2) {
			uglyFixMethodCount++;
			return;
		}
		Settings.get().SETTING_VIBRATION = vibrationToggle.value;
		Settings.get().saveBoolNormal(Settings.get().SETTING_VIBRATION_STRING, Settings.get().SETTING_VIBRATION);
	}
	
	public void watchIntroClicked() {
		settingsScaleTween.SetOnFinished (() => {
			settingsWindow.SetActive(false);
			MapController.inputDisabled = false;
			// After the closing animation, a purchase restore and the intro load both start.
			StartCoroutine(shopController.restorePurchasesClickedFromSettings());
			StartCoroutine(loadIntroRoutine());
		});
		settingsScaleTween.PlayReverse();
	}
	
	/// <summary>
	/// Shows the loading window and waits two frames. It then fades the map audio bus to 0 over 1 s
	/// and waits for that fade before loading the intro scene with the from-map flag set.
	/// </summary>
	IEnumerator loadIntroRoutine() {
		LoadingUI.Instance.showLargeLoadingWindow();
		
		yield return null;
		yield return null;
		
		MasterAudio.FadeBusToVolume("MapSceneBus",0,1);
		
		yield return new WaitForSeconds(1f);

		H.isWatchingIntroFromMap = true;
		H.loadLevel("IntroScene");
	}
	
	public void resetGameButtonClicked() {
		// The first callback does nothing. The second logs the user out, deletes both obscured and
		// plain prefs, and quits.
		StartCoroutine(dialogController.askPlayer("Are you sure you want to reset all player data, including level progression?",() => {
		},() => {
			ParseUser.LogOut ();
			ObscuredPrefs.DeleteAll();
			PlayerPrefs.DeleteAll();
			Application.Quit();
		}));
	}
	
	public void creditsButtonClicked() {
		
	}
	
	public void OnPressCredits () {
		lastPressCreditsTime = Time.timeSinceLevelLoad;
	}
 
 	public void OnReleaseCredits () {
		// Example: a press at 10.0 s and a release at 16.2 s give 6.2 s, which is not under 5, so
		// debug info is sent. Any shorter hold shows the credits.
		float pressedTime = Time.timeSinceLevelLoad - lastPressCreditsTime;
		if(pressedTime < creditsDebugTime) {
			StartCoroutine(creditsController.tellPlayer("Created by Example Studio.\n Alex Doe, Sam Roe\n Thanks to: Jordan Poe, Casey Moe, Riley Loe, Morgan Joe, all beta testers and Sample Partner."));
		}
		else {
			LoadingUI.Instance.showLoadingWindow("Sending debug info...");
			StartCoroutine(sendDebugInfo());
		}
	}
	
	IEnumerator sendDebugInfo() {
		// The loading window stays up until the upload coroutine has finished.
		yield return StartCoroutine(UserData.Instance.sendDebugInfo());
		LoadingUI.Instance.hideLoadingWindowSmall();
		StartCoroutine(dialogController.tellPlayer("Thank you for sending us debug data!"));
	}
	
	public void fbCallMeAndFriendsOneCall() {
		StartCoroutine(Tools.instance.fbMeAndFriendsOneCall());
	}
	
	public void fbCallFriends() {
		StartCoroutine(Tools.instance.fbFriends());
	}
	
	public void fbFriendIDAndName() {
		StartCoroutine(Tools.instance.fbFriendIDAndName());
	}
	
	public void fbTestPermissions() {
		StartCoroutine(Tools.instance.fbTestPermissions());	
	}
	
	public void changeNickButtonClicked() {
		StartCoroutine(inputDialogController.askPlayer("Please type a new nick",nameChangeDone));
	}
	
	public void nameChangeDone(bool success) {
		if(success) {
			// On success, shows the new nick and clears the stored high scores.
			StartCoroutine(dialogController.tellPlayer("You changed nick to: " + UserData.Instance.nick));
			UserData.Instance.clearAllHighScores();
		}
	}
	
	public void redeemCodeButtonClicked() {
		StartCoroutine(testing());
	}
	
	IEnumerator testing() {
		yield return null;
		Tools.instance.changeName("Gandalf");
	}
	
	public void reportBugButtonClicked() {
		
	}
}
