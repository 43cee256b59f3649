/*
 * Drives the end-of-level results window. fillWithData resets labels, stars and tweens for the
 * current level. showResultsGUI scales the window in, then animateValues counts up stars, potions,
 * enemies and bonuses while updateTotalScoreLabel sums the per-category point fields into the
 * score labels every frame. Continue either skips to the end through
 * instantlyFinishScorePresentation or, once hasFinishedPresentation is set, plays the window out
 * and hands control to the LevelController; restart does the same with dieAndRestart. World and
 * Facebook highscore grids are rebuilt from UserData dictionaries keyed by the level field, which
 * showResultsGUI and forceLoadHighscoreLists set from MapBridge.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelFinishedUI : MonoBehaviour {
	/// <summary>
	/// Cached current level number, used as the key into the UserData score dictionaries, so the
	/// fill methods read whichever level was last cached here.
	/// </summary>
	int	level;
	
	/// <summary>
	/// Shown by the fill methods while a list's data for this level is not yet in UserData, and
	/// hidden once rows can be built.
	/// </summary>
	public GameObject loadingScores;
	public GameObject noHighscoresToShow;

	//Level Scores
	public GameObject worldScoresDividerPrefab;
	public GameObject scoresInviteFriendsRowGameObject;

	//Toggles
	public UIToggle toggleWorldScores;
	public UIToggle toggleFacebookScores;

	//Main Parts
	public LevelController controller;
	/// <summary>
	/// Overlay on the Facebook list, shown when the Parse account is not linked to Facebook and
	/// hidden in every other branch of fillHighScoresFacebook.
	/// </summary>
	public GameObject NoScoresConnectFBWindow;
	public GameObject WorldScoresWindow;
	public GameObject FacebookScoresWindow;
	/// <summary>
	/// Enabled only when the friend list has five or more scores; see setScrollActiveOnScores.
	/// </summary>
	public Collider scoresFacebookScrollCollider;
	//Ninja Timer
	public UILabel ninjaBonusLabel;
	public UILabel timeBonusLabel;
	
	//Game Scene labels
	public GameObject[] normalLevelElements;
	public GameObject[] specialLevelElements;
	public UILabel[] levelNumberLabels;
	public UILabel[] levelScoreLabels;
	public UILabel[] specialLevelNames;
	public UISprite[] levelStars;
	
	//Fluffies Not Saved
	public UILabel distanceNumberLabel;
	public UILabel potionsCollectedNumberLabel;
	public UILabel enemiesKilledNumberLabel;
	public UILabel fluffiesNotSavedNumberLabel;
	public GameObject fluffiesNotSavedGameObject;
	public GameObject potionsCollectedGameObject;
	public GameObject enemiesKilledGameObject;
	
	/// <summary>
	/// Scales the window in with PlayForward and out with PlayReverse; its OnFinished delegate is
	/// replaced on show, continue and restart, so the most recent one decides what runs after the
	/// animation.
	/// </summary>
	public TweenScale animateWindowTweenScale;
	
	//Exit Area
	public UILabel restartButtonLabel;
	public UIButton continueButton;
	
	//Highscores
	public GameObject highscoresWindow;
	public GameObject scoresFacebookRow;
	public GameObject scoresWorldRow;
	public UIGrid	scoresGridFacebook;
	public UIGrid	scoresGridWorld;
	public UIScrollView scoresFacebookScrollView;
	public UIScrollView scoresWorldScrollView;

	
	public Camera uiCamera;
	public GameObject window;

	//For when the point Presentatin wasn't finished but the user wants to continue
	public Color continueBadColor;
	public Color continueGoodColor;
	
	//Loading
	int totalPointsFromPotions;
    int totalPointsFromEnemies;
    int totalPointsFromFluffies;
	int totalPointsFromNinjaBonus;
	int totalPointsFromTimeBonus;
	
	[HideInInspector]
	public bool lastActionWasShowingWindow;
	
	/// <summary>
	/// Set when Facebook scores arrive successfully and cleared by forceLoadHighscoreLists;
	/// updateListsNewData does nothing while it is false.
	/// </summary>
	bool hasLoadedNewScores;

	/// <summary>
	/// Last values written to the count labels, so the coin sound plays once per visible step
	/// rather than every frame.
	/// </summary>
	int lastCalculatedPotions;
	int lastCalculatedEnemiesKilled;
	/// <summary>
	/// Lets instantlyFinishScorePresentation skip the stars sound if animateValues already played
	/// it.
	/// </summary>
	bool hasPlayedStarsSound;
	/// <summary>
	/// False from fillWithData until animateValues ends or the skip routine's 2 s wait ends; it
	/// gates the continue button and the Facebook list refresh.
	/// </summary>
	bool hasFinishedPresentation;
	
	public void exitButtonClicked() {
		// Clearing the flag first means a later windowAnimationComplete hides the window; the grid
		// rows are destroyed half a second after this call.
		lastActionWasShowingWindow = false;
		StartCoroutine(waitAndCleanUpFriendsListsGUI());
	}

	public void ConnectWithFacebookButtonClicked() {
		StartCoroutine(connectWithFBCoroutine());
	}

	/// <summary>
	/// Logs in, syncs with Parse and compares the Parse user ObjectId before and after the sync.
	/// The same id means the current account was linked, so friends load and this level's Facebook
	/// scores are requested in place. A different id means the sync moved to another account, so
	/// friends load and MapScene is loaded instead. Nothing after the login runs when FB.IsLoggedIn
	/// is false.
	/// </summary>
	IEnumerator connectWithFBCoroutine() {
		LoadingUI.Instance.showLoadingWindow("Connecting to Facebook...");
		yield return StartCoroutine(Tools.instance.loginWithFacebook());
		if (FB.IsLoggedIn) {
			string idBefore = Parse.ParseUser.CurrentUser.ObjectId;
			yield return StartCoroutine(Tools.instance.syncWithParseAndHandleConflicts());
			string idAfter = Parse.ParseUser.CurrentUser.ObjectId;
			// If the account is still not linked after the sync, the player is told and the
			// routine ends before the id comparison.
			if (!UserData.Instance.isParseAccountConnectedToFacebook()) {
				//Log in failed. Inform player
				yield return StartCoroutine(controller.gui.simpleDialogsController.tellPlayer("Could not sync with your facebook account. Please try again later."));
				LoadingUI.Instance.hideLoadingWindow();
				yield break;
			}
			if (idBefore == idAfter) {
				Tools.instance.saveHasLoggedInWithFacebook(true);

				yield return StartCoroutine(Tools.instance.loadFacebookFriends());
				// Not awaited; the scores reach the grid through levelScoreFacebookComplete.
				StartCoroutine(UserData.Instance.getFacebookScoresForLevel(level, levelScoreFacebookComplete));
				LoadingUI.Instance.hideLoadingWindow();
				hideConnectToFBWindow();
			} else {
				Tools.instance.saveHasLoggedInWithFacebook(true);


				yield return StartCoroutine(Tools.instance.loadFacebookFriends());
				LoadingUI.Instance.showLargeLoadingWindow();
				H.loadLevel("MapScene");
			}
		}
	}

	public void InviteFriendsButtonClicked() {
		try {
			StartCoroutine(InviteFriendsRoutine());
		} catch  {
		}
	}

	/// <summary>
	/// Shows a loading message, waits for the invite dialog routine to finish, then hides the small
	/// loading window.
	/// </summary>
	public IEnumerator InviteFriendsRoutine() {
		LoadingUI.Instance.showLoadingWindow("Opening Facebook dialog...");
		yield return StartCoroutine(Tools.instance.inviteFacebookFriends());
		LoadingUI.Instance.hideLoadingWindowSmall();
	}
	
	/// <summary>
	/// Runs when the window animation ends; the branch follows lastActionWasShowingWindow.
	/// </summary>
	public void windowAnimationComplete() {
		if (!lastActionWasShowingWindow) {
			hideWindow();
		} else {
			showHighscoresView();
		}
	}

	/// <summary>
	/// Refreshes the cached level and rebuilds both grids from the cached data without smooth grid
	/// animation. After 0.1 s it requests fresh Facebook scores, with the extra true argument, and
	/// clears the world timestamp for the level. hasLoadedNewScores is reset so updateListsNewData
	/// waits for the new Facebook result.
	/// </summary>
	public IEnumerator forceLoadHighscoreLists() {
		level = (int)MapBridge.get().currentLevelNumber;
		hasLoadedNewScores = false;
		scoresGridFacebook.animateSmoothly = false;
		scoresGridWorld.animateSmoothly = false;
		cleanUpFriendsListsWorldGUI();
		StartCoroutine(fillHighScoresWorld());
		cleanUpFriendsListsFacebookGUI();
		StartCoroutine(fillHighScoresFacebook());
		yield return new WaitForSeconds(0.1f);
		StartCoroutine(UserData.Instance.getFacebookScoresForLevel((int)MapBridge.get().currentLevelNumber, levelScoreFacebookComplete, true));
		UserData.Instance.clearLastTimetampForWorldLevel(level);


	}
	
	/// <summary>
	/// Sequence: fillWithData via showWindow, then the three count rows are hidden while the window
	/// scales in for 0.3 s. After that they are re-enabled, with the fluffies row restored to the
	/// state fillWithData gave it. animateValues is started by name so StopCoroutine with the same
	/// name can cancel it, and it is skipped when a continue press is already being handled.
	/// </summary>
	public IEnumerator showResultsGUI() {
		level = (int)MapBridge.get().currentLevelNumber;
		lastActionWasShowingWindow = true;
		showWindow();

		enemiesKilledGameObject.SetActive(false);
		potionsCollectedGameObject.SetActive(false);
		bool wasShowing = fluffiesNotSavedGameObject.activeSelf;
		fluffiesNotSavedGameObject.SetActive(false);
		
		animateWindowTweenScale.SetOnFinished(delegate() {
		});
		animateWindowTweenScale.PlayForward();
		H.RampUpAccentMainLevelMusic(1f);
		yield return new WaitForSeconds(0.3f);
		enemiesKilledGameObject.SetActive(true);
		potionsCollectedGameObject.SetActive(true);
		fluffiesNotSavedGameObject.SetActive(wasShowing);

		if (!isInContinueClickedRoutine) {
			yield return StartCoroutine("animateValues");
		}
		yield return null;
	}

	/// <summary>
	/// The testing flags force three stars; otherwise the controller's earned stars are truncated
	/// to int. The result indexes levelStars, so it must not exceed that array's length.
	/// </summary>
	int getStarsForCurrentLevel() {
		if (FirstRunningScriptLevelScene.testingNewLevel || FirstRunningScriptLevelScene.testingParseLevel) {
			return 3;
		} else {
			return (int)controller.starsEarnedThisLevel;
		}
	}
	
	/// <summary>
	/// After 1 s it reveals the stars, counts up potions and then enemies over 1.5 s each, and
	/// shows the ninja and time bonuses and the fluffies row. It then refreshes the lists and marks
	/// the presentation finished. The point add-ups are started without waiting, so they overlap
	/// later steps, and updateTotalScoreLabel picks them up each frame.
	/// </summary>
	public IEnumerator animateValues() {
		yield return new WaitForSeconds(1f);
		int stars = getStarsForCurrentLevel();
		MasterAudio.PlaySoundAndForget(GlobalStates.sound_threestars, 1f);
		hasPlayedStarsSound = true;
		for (int i = 0; i < stars; i++) {
			UISprite starSprite = levelStars[i];
			starSprite.enabled = true;
			UITweener[] tweens = starSprite.gameObject.GetComponents<UITweener>();
			for (int j = 0; j < tweens.Length; j++) {
				tweens[j].PlayForward();
			}
			yield return new WaitForSeconds(0.2f);
		}		
		
		potionsCollectedNumberLabel.transform.parent.GetComponent<UITweener>().PlayForward();
		yield return new WaitForSeconds(0.2f);
		if ((int)controller.potions > 0) {
			//show points from potions
			float timeElapsed = 0;
			float timeToAnimate = 1.5f;
			while (timeElapsed < timeToAnimate) {
				// Eases from 0 to the potion count, e.g. 10 potions at ratio 0.25 gives SmoothStep
				// 0.15625, so 1.5625 rounds to 2, and ratio 0.5 gives 5.
				int calculatedPotions = Mathf.RoundToInt(Mathf.SmoothStep(0, (int)controller.potions, timeElapsed / timeToAnimate));
				if(lastCalculatedPotions != calculatedPotions) {
					potionsCollectedNumberLabel.text = calculatedPotions.ToString();
					lastCalculatedPotions = calculatedPotions;
					MasterAudio.PlaySoundAndForget(GlobalStates.sound_Coin, 1f);
				}
				timeElapsed += Time.deltaTime;				
				yield return null;
			}
			// The label ends as "count x multiplier" and the points are their product, e.g. 10 x
			// 50 adds 500 over 3 s.
			potionsCollectedNumberLabel.text = controller.potions.ToString() + " x " + controller.scorePotionMultiplier.ToString();
			int scoreFromPotions = (int)controller.potions * (int)controller.scorePotionMultiplier;

			StartCoroutine(addPointsToPotions(scoreFromPotions));
		}
		// Started by name so skip and restart can stop it with
		// StopCoroutine("updateTotalScoreLabel"); it runs even when no potions were collected.
		StartCoroutine("updateTotalScoreLabel");

		enemiesKilledNumberLabel.transform.parent.GetComponent<UITweener>().PlayForward();
		yield return new WaitForSeconds(0.2f);
		
		if ((int)controller.killedEnemies > 0) {
			float timeElapsed = 0;
			float timeToAnimate = 1.5f;
			while (timeElapsed < timeToAnimate) {
				int calculatedEnemies = Mathf.RoundToInt(Mathf.SmoothStep(0, (int)controller.killedEnemies, timeElapsed / timeToAnimate));
				if(lastCalculatedEnemiesKilled != calculatedEnemies) {
					enemiesKilledNumberLabel.text = calculatedEnemies.ToString();
					lastCalculatedEnemiesKilled = calculatedEnemies;
					MasterAudio.PlaySoundAndForget(GlobalStates.sound_Coin, 1f);
				}
				timeElapsed += Time.deltaTime;				
				yield return null;
			}
			enemiesKilledNumberLabel.text = controller.killedEnemies.ToString() + " x " + controller.scoreEnemiesMultiplier.ToString();

			int scoreFromEnemies = (int)controller.killedEnemies * (int)controller.scoreEnemiesMultiplier;
			StartCoroutine(addPointsToEnemies(scoreFromEnemies));
		}
		
		//Ninja Bonus
		yield return new WaitForSeconds(1f);
		// The label and sound need a positive total, while the extra 1 s wait and the point add-up
		// run for any non-zero total.
		if ((int)controller.characterBehaviour.ninjaBonusTotal > 0) {
			ninjaBonusLabel.enabled = true;
			UITweener[] ninjaBonusTweens = ninjaBonusLabel.GetComponents<UITweener>();
			for (int i = 0; i < ninjaBonusTweens.Length; i++) {
				ninjaBonusTweens[i].PlayForward();
			}
			MasterAudio.PlaySoundAndForget(GlobalStates.sound_countUpNinjaBonus, 1f);
		}
		if ((int)controller.characterBehaviour.ninjaBonusTotal != 0) {
			yield return new WaitForSeconds(1f);
		}
		if ((int)controller.characterBehaviour.ninjaBonusTotal != 0) {
			StartCoroutine(addPointsToNinjaBonus((int)controller.characterBehaviour.ninjaBonusTotal));
		}
		
		
		
		//Time Bonus
		if ((int)controller.characterBehaviour.timeBonusTotal > 0) {
			timeBonusLabel.enabled = true;
			UITweener[] timeBonusTweens = timeBonusLabel.GetComponents<UITweener>();
			for (int i = 0; i < timeBonusTweens.Length; i++) {
				timeBonusTweens[i].PlayForward();
			}
			MasterAudio.PlaySoundAndForget(GlobalStates.sound_countUpNinjaBonus, 1f);
		}
		if ((int)controller.characterBehaviour.timeBonusTotal != 0) {
			yield return new WaitForSeconds(0.2f);
		}
		if ((int)controller.characterBehaviour.timeBonusTotal != 0) {
			StartCoroutine(addPointsToTimeBonus((int)controller.characterBehaviour.timeBonusTotal));
		}
		
		
		
		//Fluffies Not Saved
		if ((int)controller.fluffiesLeft > 0) {
			fluffiesNotSavedNumberLabel.text = controller.fluffiesLeft.ToString();
			fluffiesNotSavedNumberLabel.transform.parent.GetComponent<UITweener>().PlayForward();
			yield return new WaitForSeconds(0.2f);
		}
		
		// This proceeds only if Facebook scores already arrived; otherwise
		// levelScoreFacebookComplete starts it later, because hasFinishedPresentation is then
		// true.
		StartCoroutine(updateListsNewData());

		hasFinishedPresentation = true;
	}

	/// <summary>
	/// Selects the Facebook tab and disables its own toggle so it stays on, while the world toggle
	/// becomes clickable.
	/// </summary>
	void setFacebookCheckbox() {
		toggleWorldScores.value = false;
		toggleFacebookScores.value = true;
		toggleWorldScores.enabled = true;
		toggleFacebookScores.enabled = false;
		WorldScoresWindow.SetActive(false);
		FacebookScoresWindow.SetActive(true);
	}
	
	/// <summary>
	/// Besides switching tabs it requests world scores; the result rebuilds the world grid through
	/// levelScoreWorldComplete.
	/// </summary>
	void setWorldCheckbox() {
		StartCoroutine(UserData.Instance.getWorldScoresForLevel((int)MapBridge.get().currentLevelNumber, levelScoreWorldComplete));
		toggleWorldScores.value = true;
		toggleFacebookScores.value = false;
		toggleWorldScores.enabled = false;
		toggleFacebookScores.enabled = true;
		WorldScoresWindow.SetActive(true);
		FacebookScoresWindow.SetActive(false);
	}
		
	void updateTotalScoreInstantly(int totalScore) {
		string scoreString = totalScore.ToString();
		for (int j = 0; j < levelScoreLabels.Length; j++) {
			levelScoreLabels[j].text = scoreString;
		}
	}

	/// <summary>
	/// Polls for 20 s of frame time, summing the five point fields. The coin sound plays whenever
	/// the total rose since the previous frame. The lower clamp shows a negative sum such as -30 as
	/// 0.
	/// </summary>
	IEnumerator updateTotalScoreLabel() {
		float time = 0;
		int lastCalculatedScore = 0;
		while (time < 20) {
			int totalScore = totalPointsFromPotions + totalPointsFromEnemies + totalPointsFromFluffies + totalPointsFromNinjaBonus + totalPointsFromTimeBonus;
			totalScore = Mathf.Clamp(totalScore, 0, totalScore);
			if (totalScore > lastCalculatedScore) {
				MasterAudio.PlaySoundAndForget(GlobalStates.sound_countUpCoin, 1f);
			}
			lastCalculatedScore = totalScore;
			string scoreString = totalScore.ToString();
			for (int j = 0; j < levelScoreLabels.Length; j++) {
				levelScoreLabels[j].text = scoreString;
			}
			time += Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Waits one frame, then eases totalPointsFromPotions from 0 toward scoreToAdd over 3 s; the
	/// last value written comes from the last frame with the timer below 3 s.
	/// </summary>
	IEnumerator addPointsToPotions(int scoreToAdd) {
		yield return null;
		float timeToTake = 3f;
		float timer = 0f;
		while (timer < timeToTake) {
			totalPointsFromPotions = Mathf.RoundToInt(Mathf.SmoothStep(0, scoreToAdd, timer / timeToTake));
			timer += Time.deltaTime;
			yield return null;
		}			
	}
	/// <summary>
	/// Same easing for enemy points, over 1 s.
	/// </summary>
	IEnumerator addPointsToEnemies(int scoreToAdd) {
		yield return null;
		float timeToTake = 1f;
		float timer = 0f;
		while (timer < timeToTake) {
			totalPointsFromEnemies = Mathf.RoundToInt(Mathf.SmoothStep(0, scoreToAdd, timer / timeToTake));
			timer += Time.deltaTime;
			yield return null;
		}			
	}

	/// <summary>
	/// Same easing for time bonus points, over 1 s.
	/// </summary>
	IEnumerator addPointsToTimeBonus(int scoreToAdd) {
		yield return null;
		float timeToTake = 1f;
		float timer = 0f;
		while (timer < timeToTake) {
			totalPointsFromTimeBonus = Mathf.RoundToInt(Mathf.SmoothStep(0, scoreToAdd, timer / timeToTake));
			timer += Time.deltaTime;
			yield return null;
		}			
	}
	/// <summary>
	/// Same easing for ninja bonus points, over 1 s.
	/// </summary>
	IEnumerator addPointsToNinjaBonus(int scoreToAdd) {
		yield return null;
		float timeToTake = 1f;
		float timer = 0f;
		while (timer < timeToTake) {
			totalPointsFromNinjaBonus = Mathf.RoundToInt(Mathf.SmoothStep(0, scoreToAdd, timer / timeToTake));
			timer += Time.deltaTime;
			yield return null;
		}			
	}

	/// <summary>
	/// Same easing for fluffy points, over 1 s.
	/// </summary>
	IEnumerator addPointsToFluffies(int scoreToAdd) {
		yield return null;
		float timeToTake = 1f;
		float timer = 0f;
		while (timer < timeToTake) {
			totalPointsFromFluffies = Mathf.RoundToInt(Mathf.SmoothStep(0, scoreToAdd, timer / timeToTake));
			timer += Time.deltaTime;
			yield return null;
		}			
	}

	/// <summary>
	/// Stops the two named coroutines and disables continue. Each shown tween jumps to its end
	/// value, the count labels get their final text, and the score labels get
	/// controller.lastCalculatedScore directly rather than the sum of the point fields. After the
	/// list refresh and a 2 s wait, the presentation is marked finished and continue is enabled
	/// again.
	/// </summary>
	IEnumerator instantlyFinishScorePresentation() {
		StopCoroutine("animateValues");
		StopCoroutine("updateTotalScoreLabel");
		continueButton.isEnabled = false;
		yield return null;
		int stars = getStarsForCurrentLevel();
		if (!hasPlayedStarsSound) {
			MasterAudio.PlaySoundAndForget(GlobalStates.sound_threestars, 1f);
		}
		for (int i = 0; i < stars; i++) {
			UISprite starSprite = levelStars[i];
			starSprite.enabled = true;
			UITweener[] tweens = starSprite.gameObject.GetComponents<UITweener>();
			for (int j = 0; j < tweens.Length; j++) {
				tweens[j].AssumeEndValue();
			}			
		}
		potionsCollectedNumberLabel.text = controller.potions.ToString() + " x " + controller.scorePotionMultiplier.ToString();
		enemiesKilledNumberLabel.text = controller.killedEnemies.ToString() + " x " + controller.scoreEnemiesMultiplier.ToString();
		if ((int)controller.fluffiesLeft > 0){
			fluffiesNotSavedNumberLabel.text = controller.fluffiesLeft.ToString();
			UITweener fluffyTweener = fluffiesNotSavedNumberLabel.transform.parent.GetComponent<UITweener>();
			fluffyTweener.AssumeEndValue();
		}
		if ((int)controller.characterBehaviour.ninjaBonusTotal > 0) {
			  ninjaBonusLabel.enabled = true;
			  UITweener[] ninjaBonusTweens = ninjaBonusLabel.GetComponents<UITweener>();
			  for (int i = 0; i < ninjaBonusTweens.Length; i++) {
			      ninjaBonusTweens[i].AssumeEndValue();
			  }
		  }
		if ((int)controller.characterBehaviour.timeBonusTotal > 0) {
			  timeBonusLabel.enabled = true;
			  UITweener[] timeBonusTweens = timeBonusLabel.GetComponents<UITweener>();
			  for (int i = 0; i < timeBonusTweens.Length; i++) {
			      timeBonusTweens[i].AssumeEndValue();
			  }
		  }
		UITweener potionsTween = potionsCollectedNumberLabel.transform.parent.GetComponent<UITweener>();
		UITweener enemiesTween = enemiesKilledNumberLabel.transform.parent.GetComponent<UITweener>();
		potionsTween.AssumeEndValue();
		enemiesTween.AssumeEndValue();
		updateTotalScoreInstantly (controller.lastCalculatedScore);
		
		//Update facebook and world score lists
		StartCoroutine(updateListsNewData());
		
		yield return new WaitForSeconds(2f);
		hasFinishedPresentation = true;
		continueButton.isEnabled = true;
	}

	/// <summary>
	/// Guards continueButtonClickedRoutine against re-entry and stops showResultsGUI from starting
	/// animateValues; fillWithData clears it.
	/// </summary>
	bool isInContinueClickedRoutine;
	/// <summary>
	/// The first press during the count-up skips to the end; a press after it finishes plays the
	/// window out and, once that ends, hides it, continues the level and cleans up the lists.
	/// </summary>
	IEnumerator continueButtonClickedRoutine() {
		if (isInContinueClickedRoutine) {
			yield break;
		}
		isInContinueClickedRoutine = true;
		if (!hasFinishedPresentation) {
			yield return StartCoroutine(instantlyFinishScorePresentation());
		} else {
			animateWindowTweenScale.SetOnFinished(delegate() {
				window.SetActive(false);
				controller.continueAfterLevelCompleted();
				exitButtonClicked();
			});
			animateWindowTweenScale.PlayReverse();
		}
		isInContinueClickedRoutine = false;
	}

	public void continueButtonClicked() {
		H.trackStartupProcess("009", 1);
		StartCoroutine (continueButtonClickedRoutine ());
	}

	/// <summary>
	/// Stops the count-up, then plays the window out; when that finishes the window hides, the
	/// controller restarts and the lists are cleaned up.
	/// </summary>
	public void restartButtonClicked() {
		StopCoroutine("animateValues");
		StopCoroutine("updateTotalScoreLabel");		
		animateWindowTweenScale.SetOnFinished(delegate() {
			window.SetActive(false);
			controller.dieAndRestart();
			exitButtonClicked();
		});
		animateWindowTweenScale.PlayReverse();
	}
	
	private void hideHighscoresView() {
		highscoresWindow.SetActive(false);
	}
	
	private void showHighscoresView() {
		highscoresWindow.SetActive(true);
	}
	
	/// <summary>
	/// State is reset before activation, so the window never shows values from the previous
	/// showing.
	/// </summary>
	private void showWindow() {
		fillWithData();
		window.SetActive(true);
	}

	IEnumerator waitAndCleanUpFriendsListsGUI() {
		yield return new WaitForSeconds(0.5f);
		cleanUpFriendsListsFacebookGUI();
		cleanUpFriendsListsWorldGUI();
	}

	/// <summary>
	/// Destroy takes effect at the end of the frame. Clearing the player row reference makes
	/// setFacebookScrollViewPosition fall back to ResetPosition until a new player row is added.
	/// </summary>
	void cleanUpFriendsListsFacebookGUI() {
		BetterList<Transform> children = scoresGridFacebook.GetChildList();
		for (int i = 0; i < children.size; i++) {
			Destroy(children[i].gameObject);
		}
		playerRowFacebookGameObject = null;
	}
	
	void cleanUpFriendsListsWorldGUI() {
		BetterList<Transform> children = scoresGridWorld.GetChildList();
		for (int i = 0; i < children.size; i++) {
			Destroy(children[i].gameObject);
		}
		playerRowWorldGameObject = null;
	}
	
	/// <summary>
	/// Rebuilds the world grid whether or not the request succeeded.
	/// </summary>
	void levelScoreWorldComplete(bool success) {
		scoresGridWorld.animateSmoothly = false;
		cleanUpFriendsListsWorldGUI();
		StartCoroutine(fillHighScoresWorld());
	}	
	
	/// <summary>
	/// During the presentation this only sets a flag; the Facebook list is rebuilt by
	/// updateListsNewData once the presentation ends, so the rows do not change during the
	/// count-up. Scores that arrive after it has ended are shown at once.
	/// </summary>
	void levelScoreFacebookComplete(bool success) {
		if (success) {
			hasLoadedNewScores = true;
			if (hasFinishedPresentation) StartCoroutine(updateListsNewData());
		}
	}
	
	/// <summary>
	/// Both grids lose smooth animation, but only the Facebook grid is rebuilt here.
	/// </summary>
	IEnumerator updateListsNewData() {
		if(!hasLoadedNewScores) {
			yield break;
		}
		scoresGridFacebook.animateSmoothly = false;
		scoresGridWorld.animateSmoothly = false;
		cleanUpFriendsListsFacebookGUI();
		StartCoroutine(fillHighScoresFacebook());
	}
	
	/// <summary>
	/// Resets every per-showing flag, point total, label, star and row tween, and fills in the
	/// level number and name.
	/// </summary>
	void fillWithData() {
		hasFinishedPresentation = false;
		isInContinueClickedRoutine = false;
		hasPlayedStarsSound = false;
        totalPointsFromPotions = 0;
        totalPointsFromEnemies = 0;
        totalPointsFromFluffies = 0;
		totalPointsFromNinjaBonus = 0;
		totalPointsFromTimeBonus = 0;
		
		// D3 pads to three digits, e.g. level 7 becomes "007".
		string levelNumberString = MapBridge.get().getCurrentLevel().levelNumber.ToString("D3");
		
		setFacebookCheckbox();
		
		foreach (UISprite star in levelStars) {
			star.enabled = false;
		}
		foreach (UILabel label in levelNumberLabels) {
			label.text = levelNumberString;
		}
		foreach (UILabel label in levelScoreLabels) {
			label.text = "0";
		}

		// This local shadows the int field level for the rest of the method.
		DRANERIXLevel level = MapBridge.get().currentLevel;
		if (level.isSpecialLevel) {

			for (int i = 0; i < specialLevelNames.Length; i++) {
				specialLevelNames[i].text = level.levelName.ToUpper();
			}
		}
		for (int i = 0; i < normalLevelElements.Length; i++) {
			normalLevelElements[i].SetActive(!level.isSpecialLevel);
		}
		for (int i = 0; i < specialLevelElements.Length; i++) {
			specialLevelElements[i].SetActive(level.isSpecialLevel);
		}
		
		//Hide Stars
		int totalStars = 3;
		for (int i = 0; i < totalStars; i++) {
			UISprite star = levelStars[i];
			UITweener[] tweens = star.gameObject.GetComponents<UITweener>();
			for (int j = 0; j < tweens.Length; j++) {
				tweens[j].ResetToBeginning();
			}
		}
		
		//Reset tweens
		UITweener fluffiesTween = fluffiesNotSavedNumberLabel.transform.parent.GetComponent<UITweener>();
		fluffiesTween.ResetToBeginning();
		UITweener potionsTween = potionsCollectedNumberLabel.transform.parent.GetComponent<UITweener>();
		potionsTween.ResetToBeginning();
		UITweener enemiesTween = enemiesKilledNumberLabel.transform.parent.GetComponent<UITweener>();
		enemiesTween.ResetToBeginning();
		
		potionsCollectedNumberLabel.text = "0";
		enemiesKilledNumberLabel.text = "0";
		
		// Starts at the number of fluffies to save; animateValues later overwrites it with the
		// number left.
		fluffiesNotSavedNumberLabel.text = MapBridge.get().getCurrentLevel().fluffiesToSave.Length.ToString();
		
		
		
		// Text is set now from the current totals; animateValues enables the label only for a
		// positive total.
		ninjaBonusLabel.text = "+" + controller.characterBehaviour.ninjaBonusTotal + " Ninja Bonus";
		ninjaBonusLabel.enabled = false;
		timeBonusLabel.text = "+" + controller.characterBehaviour.timeBonusTotal + " Time Bonus";
		timeBonusLabel.enabled = false;
		
		
		
		
		// E.g. 5 to save with 2 left means 3 saved, giving "RESTART" and a hidden row; 1 left or
		// more than 2 left gives "TRY AGAIN".
		int fluffiesSaved = MapBridge.get().getCurrentLevel().fluffiesToSave.Length - (int)controller.fluffiesLeft;
		if (fluffiesSaved >= 3) {
			restartButtonLabel.text = "RESTART";
			fluffiesNotSavedGameObject.SetActive(false);
		} else {
			restartButtonLabel.text = "TRY AGAIN";
			fluffiesNotSavedGameObject.SetActive(true);
		}
	}

	/// <summary>
	/// The Facebook list window stays active either way; only the connect overlay toggles.
	/// </summary>
	void showConnectToFBWindow() {
		FacebookScoresWindow.SetActive(true);
		NoScoresConnectFBWindow.SetActive(true);
	}
	void hideConnectToFBWindow() {
		FacebookScoresWindow.SetActive(true);
		NoScoresConnectFBWindow.SetActive(false);
	}

	void setScrollActiveOnScores(bool active) {
		scoresFacebookScrollCollider.enabled = active;
	}
	
	/// <summary>
	/// With no top-ten entry for the level it shows loading and stops; levelScoreWorldComplete
	/// calls it again once data arrives. Otherwise it adds the top-ten rows, then a divider with
	/// the player's top percent and the rows around the player. It waits one frame so rows
	/// destroyed by the preceding cleanup are gone before Reposition, and another before scrolling.
	/// </summary>
	IEnumerator fillHighScoresWorld() {
		if (UserData.Instance.worldLevelScoresTopTen == null || !(UserData.Instance.worldLevelScoresTopTen.ContainsKey(level)) ) {
		  	//Loading Scores
		  	loadingScores.SetActive(true);
		  	yield break;
		}

		loadingScores.SetActive(false);

		List<PlayerScore> topTenScores = UserData.Instance.worldLevelScoresTopTen[level].scores;
		// Counts rows before the player's row, e.g. the player at index 6 gives 6, which reaches
		// the world centering threshold.
		numberOfScoresAbovePlayerWorld = 0;
		bool hasLoopThroughPlayer = false;

		for (int i = 0; i < topTenScores.Count; i++) {
			if (topTenScores[i].isPlayer) {
				hasLoopThroughPlayer = true;
			}
			if (!hasLoopThroughPlayer) {
				numberOfScoresAbovePlayerWorld ++;
			}
			addFriendScoreToWorldGUI(topTenScores[i]);
		}

		if ((UserData.Instance.worldLevelScoresAroundPlayer != null) && UserData.Instance.worldLevelScoresAroundPlayer.ContainsKey(level)) {
			LevelScores worldLevelScoreAroundPlayer = UserData.Instance.worldLevelScoresAroundPlayer[level];
			
			addDividerTopPercent(scoresGridWorld, worldLevelScoreAroundPlayer.percentFromTop);
			for (int i = 0; i < worldLevelScoreAroundPlayer.scores.Count; i++) {
				addFriendScoreToWorldGUI(worldLevelScoreAroundPlayer.scores[i]);
			}
		}
		
		yield return null;
		
		scoresGridWorld.Reposition();
		
		yield return null;

		setWorldScrollViewPosition();
	}

	int numberOfScoresAbovePlayerFacebook;
	int numberOfScoresAbovePlayerWorld;
	/// <summary>
	/// Exits early when the account is not linked (connect overlay), when no friend scores are
	/// loaded at all (loading), or when there is no entry for this level (loading, scrolling off,
	/// invite row only). Otherwise it builds one row per score plus a trailing invite row and
	/// scrolls as in fillHighScoresWorld.
	/// </summary>
	IEnumerator fillHighScoresFacebook() {
		if (!UserData.Instance.isParseAccountConnectedToFacebook()) {
			showConnectToFBWindow();
			loadingScores.SetActive(false);
		  	yield break;
		}
		
		if (UserData.Instance.friendsLevelScores == null) {
		  	//Loading Scores
			loadingScores.SetActive(true);
			NoScoresConnectFBWindow.SetActive(false);
		  	yield break;
		}
		
		List<PlayerScore> friendScores = null;
		if (UserData.Instance.friendsLevelScores.ContainsKey(level)) {
			//Loading Data
			friendScores = UserData.Instance.friendsLevelScores[level].scores;
			if (friendScores.Count > 0) {
				loadingScores.SetActive(false);
			} else {
				// An empty list keeps the loading indicator visible while the invite row is still
				// added.
				loadingScores.SetActive(true);
			}
		} else {
			//Loading Scores
			loadingScores.SetActive(true);
			NoScoresConnectFBWindow.SetActive(false);
			setScrollActiveOnScores(false);
			addInviteFriendsRow();
			yield break;
		}



		NoScoresConnectFBWindow.SetActive(false);
		
		// Scrolling is enabled for five or more scores, e.g. 4 friends leaves the collider off.
		setScrollActiveOnScores(friendScores.Count >= 5);
		numberOfScoresAbovePlayerFacebook = 0;
		bool hasLoopThroughPlayer = false;
		for (int i = 0; i < friendScores.Count; i++) {
			if (friendScores[i].isPlayer) {
				hasLoopThroughPlayer = true;
			}
			if (!hasLoopThroughPlayer) {
				numberOfScoresAbovePlayerFacebook ++;
			}
			addFriendScoreToFacebookGUI(friendScores[i]);
		}
		if (friendScores.Count >= 0) {	
			addInviteFriendsRow();
		}
		
		yield return null;

		scoresGridFacebook.Reposition();

		yield return null;		

		setFacebookScrollViewPosition();
	}
	
	public void scoresToggleWorld() {
		// Acts only when the toggle was just turned on and Parse data has loaded once.
		if (toggleWorldScores.value && Tools.hasLoadedDataFromParseFirstTime) {
			setWorldCheckbox();
			cleanUpFriendsListsWorldGUI();
			StartCoroutine(fillHighScoresWorld());
		}
	}
	
	public void scoresToggleFacebook() {
		// Same rule for the Facebook toggle.
		if (toggleFacebookScores.value && Tools.hasLoadedDataFromParseFirstTime) {
			setFacebookCheckbox();
			cleanUpFriendsListsFacebookGUI();
			StartCoroutine(fillHighScoresFacebook());
		}
	}

	private GameObject playerRowFacebookGameObject;
	private GameObject playerRowWorldGameObject;

	/// <summary>
	/// Centers on the player row only when at least 5 rows sit above it; otherwise the view returns
	/// to its start.
	/// </summary>
	void setFacebookScrollViewPosition() {
		if ((playerRowFacebookGameObject != null) && (numberOfScoresAbovePlayerFacebook >= 5)) {
			CenterOn(scoresFacebookScrollView, playerRowFacebookGameObject.transform);
		} else {
			scoresFacebookScrollView.ResetPosition();
		}
	}
	/// <summary>
	/// The world list uses a threshold of 6 rows above the player.
	/// </summary>
	void setWorldScrollViewPosition() {
		if ((playerRowWorldGameObject != null) && (numberOfScoresAbovePlayerWorld >= 6)) {
			CenterOn(scoresWorldScrollView, playerRowWorldGameObject.transform);
		} else {
			scoresWorldScrollView.ResetPosition();
		}
	}
	
    /// <summary>
    /// The panel centre is the midpoint of world corners 0 and 2, e.g. (0,0,0) and (4,2,0) give
    /// (2,1,0).
    /// </summary>
    public void CenterOn (UIScrollView scrollV, Transform target) {
			if (scrollV != null && scrollV.panel != null)
			{
				Vector3[] corners = scrollV.panel.worldCorners;
				Vector3 panelCenter = (corners[2] + corners[0]) * 0.5f;
				CenterOn(scrollV, target, panelCenter);
			}
    }
 
    // Centers the scroll view on the given target
    private void CenterOn (UIScrollView scrollV, Transform target, Vector3 panelCenter) {
			// The offset is the target minus the centre in panel-local space, and the panel
			// springs to its position minus that offset, e.g. a target 120 units below the centre
			// gives an offset of -120 and the panel moves +120 on y.
			if (target != null && scrollV != null && scrollV.panel != null)
			{
				Transform panelTrans = scrollV.panel.cachedTransform;
				
				// Figure out the difference between the chosen child and the panel's center in local coordinates
				Vector3 cp = panelTrans.InverseTransformPoint(target.position);
				Vector3 cc = panelTrans.InverseTransformPoint(panelCenter);
				Vector3 localOffset = cp - cc;
				
				// Locks the y value to original position if panel can only move horizontally. Prevents weirdness.
				if (!scrollV.canMoveVertically)
					localOffset.y = 0f ;
					
				// Locks the x value to original position if panel can only move vertically. Prevents weirdness.
				if (!scrollV.canMoveHorizontally)
					localOffset.x = 0f ;
				
				// Zero out the distance on the z axis
				localOffset.z = 0f;			
				
				// Spring panel to the calculated position
				SpringPanel.Begin(scrollV.panel.cachedGameObject, panelTrans.localPosition - localOffset, 8f);
			}
	}


	/// <summary>
	/// The divider is always added under the world grid, and the percent is passed to its
	/// ScoresDivider.
	/// </summary>
	void addDividerTopPercent(UIGrid grid, int percent) {
		GameObject divider = NGUITools.AddChild(scoresGridWorld.gameObject, worldScoresDividerPrefab);
		divider.GetComponent<ScoresDivider>().setPercentFromTop(percent);
	}
	
	/// <summary>
	/// Remembers the player's row so setFacebookScrollViewPosition can center on it.
	/// </summary>
	void addFriendScoreToFacebookGUI(PlayerScore fc) {
		GameObject facebookRow = NGUITools.AddChild(scoresGridFacebook.gameObject, scoresFacebookRow);
		facebookRow.GetComponent<ScoreRowFacebook>().setFriendScore(fc);
		if (fc.isPlayer) {
			playerRowFacebookGameObject = facebookRow;
		}
	}

	/// <summary>
	/// The new invite row is explicitly activated after being added to the Facebook grid.
	/// </summary>
	void addInviteFriendsRow() {
		GameObject inviteRow = NGUITools.AddChild(scoresGridFacebook.gameObject, scoresInviteFriendsRowGameObject);
		inviteRow.SetActive(true);
	}
	
	/// <summary>
	/// Remembers the player's row so setWorldScrollViewPosition can center on it.
	/// </summary>
	void addFriendScoreToWorldGUI(PlayerScore fc) {
		GameObject worldRow = NGUITools.AddChild(scoresGridWorld.gameObject, scoresWorldRow);
		worldRow.GetComponent<ScoreRowWorld>().setFriendScore(fc);
		
		if (fc.isPlayer) {
			playerRowWorldGameObject = worldRow;
		}
	}
	
	void hideWindow() {
		window.SetActive(false);
	}
	
}
