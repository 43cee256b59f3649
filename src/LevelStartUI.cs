/*
 * Shows the map's level-start window for a chosen level and fills it with the level's number,
 * distance goal, best score, stars and completion or special-level state, plus a friends
 * (Facebook) or world high-score list. showLevelStartWindowForLevel stores the level and calls
 * fillWithData, then plays the scale tween. The tween's completion callback,
 * windowAnimationComplete, then either reveals the scores or hides the window, depending on
 * lastActionWasShowingWindow. Each score list is first drawn from cached UserData, and then a
 * fetch starts whose callback clears the grid and redraws it. The start button saves abilities,
 * fades map audio and loads the level scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class LevelStartUI : MonoBehaviour {
	
	public GameObject loadingScores;
	
	public GameObject noHighscoresToShow;
	
	public GameObject scoresInviteFriendsRowGameObject;
	public GameObject worldScoresDividerPrefab;
	public UIToggle toggleWorldScores;
	public UIToggle toggleFacebookScores;
	
	public GameObject scoreListFacebook;
	public GameObject scoreListWorld;
	
	public FluffiesNGUIManager fluffyNGUIManager;
	
	private int level;
	public MapController mapController;
	public AbilityData abilityData;
	
	public GameObject NoScoresConnectFBWindow;
	
	public GameObject WorldScoresWindow;
	public GameObject FacebookScoresWindow;
	
	public Collider scoresFacebookScrollCollider;
	
	public UILabel[] levelNumberLabels;
	public UILabel distanceNumberLabel;
	public GameObject highScoresLevelNumber;
	public GameObject highScoresLevelLabel;
	public GameObject highScoresLevelName;
	
	public TweenScale animateWindowTweenScale;
	private TweenPosition animateWindowTweenPosition;
	
	public UISprite[] levelStars;
	public GameObject[] hasCompletedLevelObjects;
	public GameObject[] hasNotCompletedLevelObjects;
	public GameObject[] isViewingSpecialLevelObjects;
	public GameObject[] isViewingNormalLevelObjects;
	
	public UILabel[] specialLevelNames;
	public UILabel[] highscoreLabels;
	
	public GameObject highscoresWindow;
	public GameObject scoresFacebookRow;
	public GameObject scoresWorldRow;
	
	public UIGrid scoresGridFacebook;
	public UIGrid scoresGridWorld;
	
	public UIScrollView scoresFacebookScrollView;
	public UIScrollView scoresWorldScrollView;
	
	public Camera uiCamera;
	public GameObject window;
	
	/// <summary>
	/// Set true when the window opens and false on exit. One tween plays in both directions, so
	/// windowAnimationComplete reads this flag to tell which direction just finished.
	/// </summary>
	[HideInInspector]
	public 
	
	bool lastActionWasShowingWindow;
	
	static int timeShowedGlobalScores=0;

	/// <summary>
	/// Number of rows listed before the player's own row in the latest fill. The scroll-position
	/// methods center on the player only past a threshold: 6 rows for world scores, 5 for friends.
	/// </summary>
	private int numberOfScoresAbovePlayerWorld;
	private int numberOfScoresAbovePlayerFacebook;

	// Use this for initialization
	void Start () {
		// Scores are preloaded only outside testing modes and after the first Parse data load.
		// Otherwise the lists are filled when the window opens.
		if(FirstRunningScriptLevelScene.isInSomeTestingMode())
			return;
		
		if(Tools.hasLoadedDataFromParseFirstTime)
			initScoresData();
	}
	
	// Update is called once per frame
	void Update () {

	}
	
	public void backButtonPressedAndroid()
	{
			exitButtonClicked();
	}
	
	/// <summary>
	/// Plays the open tween backwards, and its completion callback hides the window because the
	/// flag is now false. The score rows are destroyed 0.5 s later by waitAndCleanUpFriendsListsGUI
	/// rather than at once.
	/// </summary>
	public void exitButtonClicked()
	{
		lastActionWasShowingWindow = false;
		animateWindowTweenScale.PlayReverse();
		StartCoroutine(waitAndCleanUpFriendsListsGUI());
	}
	
	public void ConnectWithFacebookButtonClicked()
	{
		StartCoroutine(connectWithFBCoroutine());
	}
	
	IEnumerator connectWithFBCoroutine()
	{
		fluffyNGUIManager.hideFluffies();
		mapController.showLoadingWindowSmall("Connecting to Facebook...");

		yield return StartCoroutine(Tools.instance.loginWithFacebook());
		if(FB.IsLoggedIn)
		{
			// The Parse user id is captured before syncing so that a change afterwards can be
			// detected. A different id means conflict handling switched to another account.
			string idBefore = Parse.ParseUser.CurrentUser.ObjectId;

			yield return StartCoroutine(Tools.instance.syncWithParseAndHandleConflicts());
			
			string idAfter = Parse.ParseUser.CurrentUser.ObjectId;
			
			//just to be sure.
			if(!UserData.Instance.isParseAccountConnectedToFacebook())
			{
				yield return StartCoroutine(mapController.dialogController.tellPlayer("Could not sync with your facebook account. Please try again later.",null));
				fluffyNGUIManager.showFluffies();
				mapController.hideLoadingWindow();
				yield break;
			}
			
			//if Id is kept, no conflicts, else reset everything.
			if(idBefore == idAfter)
			{
				Tools.instance.saveHasLoggedInWithFacebook(true);
				yield return StartCoroutine(Tools.instance.loadFacebookFriends());
				yield return StartCoroutine(mapController.placeFBFriendsOnMap());
				mapController.hideLoadingWindow();
				
				fluffyNGUIManager.showFluffies();
				hideConnectToFBWindow();
				StartCoroutine(UserData.Instance.getFacebookScoresForLevel(level,levelScoreFacebookComplete,false));
			}
			else
			{
				// Different account: MapScene is reloaded behind the large loading window, so
				// every view is rebuilt from the new account's data. The small loading window is
				// not hidden here because the scene is replaced.
				Tools.instance.saveHasLoggedInWithFacebook(true);			
				yield return StartCoroutine(Tools.instance.loadFacebookFriends());
				
				LoadingUI.Instance.showLargeLoadingWindow();
				H.loadLevel("MapScene");				
				
			}
		}
		else
		{
			// Log-in refused: the fluffies come back.
			fluffyNGUIManager.showFluffies();
		}
	}
	
	public void InviteFriendsButtonClicked()
	{
		try{
		StartCoroutine(InviteFriendsRoutine());
		}catch(Exception e)
		{
			Debug.LogWarning(e.ToString());
		}
		
	}
	
	/// <summary>
	/// Hides the fluffies and shows the small loading window while the Facebook invite dialog runs,
	/// then restores both after it returns.
	/// </summary>
	public IEnumerator InviteFriendsRoutine()
	{
		
		fluffyNGUIManager.hideFluffies();
		LoadingUI.Instance.showLoadingWindow("Opening Facebook dialog...");
		yield return StartCoroutine(Tools.instance.inviteFacebookFriends());
		LoadingUI.Instance.hideLoadingWindowSmall();
		fluffyNGUIManager.showFluffies();
		
	}
	
	
	IEnumerator waitAndCleanUpFriendsListsGUI()
	{
		yield return new WaitForSeconds(0.5f);
		cleanUpFriendsListsFacebookGUI();
		cleanUpFriendsListsWorldGUI();
	}
	
	GameObject playerRowFacebookGameObject;
	GameObject playerRowWorldGameObject;
	private void cleanUpFriendsListsFacebookGUI()
	{
		// Destroy only takes effect at the end of the frame, so these rows still exist until then.
		// The fill coroutines yield a frame before Reposition, after these removals apply.
		BetterList<Transform> list = scoresGridFacebook.GetChildList();
		for(int i=0;i<list.size;i++)
		{
			Destroy(list[i].gameObject);
		}
		// Cleared so the scroll-position method never centers on a destroyed row. The next fill
		// sets it again if the player appears.
		playerRowFacebookGameObject=null;
	}
	
	private void cleanUpFriendsListsWorldGUI()
	{
		BetterList<Transform> list = scoresGridWorld.GetChildList();
		for(int i=0;i<list.size;i++)
		{
			Destroy(list[i].gameObject);
		}
		playerRowWorldGameObject=null;
	}

	/// <summary>
	/// Runs when the scale tween finishes in either direction. After reverse play it hides the
	/// window and re-enables map input; after forward play it reveals the high-score panel.
	/// </summary>
	public void windowAnimationComplete()
	{
		if(!lastActionWasShowingWindow)
		{
			hideWindow();
		}
		else
		{
			showHighscoresView();
		}
	}
	
	public void showSpecialLevelUnlockForLevel(int levelNR, Vector3 lerpFromPosition)
	{
	}
	
	public void showLevelStartWindowForLevel(int levelNR, Vector3 lerpFromPosition)
	{
		// Disables map input and fills the window for levelNR before it becomes visible, then
		// scales it in.
		H.trackStartupProcess("014",1);
		lastActionWasShowingWindow = true;
		level = levelNR;
		showWindow();
		animateWindowTweenScale.PlayForward();
	}
	
	public void startLevelButtonClicked(){
		StartCoroutine(startLevelRoutine());
	}
	
	/// <summary>
	/// The large loading window is shown and one frame is yielded first, so the window is drawn
	/// before map input is locked and the abilities are saved.
	/// </summary>
	private IEnumerator startLevelRoutine()
	{
			LoadingUI.Instance.showLargeLoadingWindow();
			window.SetActive(false);
			yield return null;
			
			MapController.inputDisabled = true;
			abilityData.saveAbilitiesToStaticVariable();
			StartCoroutine(startSelectedLevel());
	}
	
	/// <summary>
	/// Records the level number on MapBridge and fades the MapSceneBus audio bus to zero over one
	/// second. It waits that second before loading LevelScene.
	/// </summary>
	IEnumerator startSelectedLevel()
	{


			GA.SettingsGA.SubmitInterval = 999f;
			MapBridge.get().currentLevelNumber = level;
			MasterAudio.FadeBusToVolume("MapSceneBus",0,1,null);
			yield return new WaitForSeconds(1.0f);
			H.loadLevel("LevelScene");
		
	}
	
	
	private void hideHighscoresView()
	{
		highscoresWindow.SetActive(false);
	}
	
	private void showHighscoresView()
	{
		highscoresWindow.SetActive(true);
	}
	
	private void showWindow()
	{
		MapController.inputDisabled = true;
		
		fillWithData();
		if(!window.activeSelf)
		{
			window.SetActive(true);
		}
	}
	
	
	
	/// <summary>
	/// Callback for the world-score fetch. It clears the world grid and redraws it from the fresh
	/// cache if the level has any top-ten entries. Otherwise it only hides the loading indicator,
	/// leaving the list empty.
	/// </summary>
	void levelScoreWorldComplete(bool success)
	{

		cleanUpFriendsListsWorldGUI();
		scoresGridFacebook.animateSmoothly = false;
		scoresGridWorld.animateSmoothly = false;
		
		if(UserData.Instance.worldLevelScoresTopTen.ContainsKey(level) && UserData.Instance.worldLevelScoresTopTen[level].scores.Count>0)
		{
			StartCoroutine(fillHighScoresWorld());
		}
		else
		{
			loadingScores.SetActive(false);
		}
	}
	
	/// <summary>
	/// Friend-score counterpart of levelScoreWorldComplete. With no entries for the level, the grid
	/// gets only the invite row, is repositioned, and its scroll position is reset.
	/// </summary>
	private void levelScoreFacebookComplete(bool success)
	{
		cleanUpFriendsListsFacebookGUI();
		scoresGridFacebook.animateSmoothly = false;
		scoresGridWorld.animateSmoothly = false;
		
		if(UserData.Instance.friendsLevelScores.ContainsKey(level) && UserData.Instance.friendsLevelScores[level].scores.Count>0)
		{
			StartCoroutine(fillHighScoresFacebook());
		}
		else
		{
			loadingScores.SetActive(false);
			addInviteFriendsRow();
			scoresGridFacebook.Reposition();
			setFacebookScrollViewPosition();
		}
	}
	
	
	/// <summary>
	/// Called from Start while level may still be 0, so the fetch uses getLevelNumberForToggles,
	/// whereas fillHighScoresFacebook reads level directly.
	/// </summary>
	void initScoresData()
	{
		scoresGridFacebook.animateSmoothly = false;
		scoresGridWorld.animateSmoothly = false;

		StartCoroutine(fillHighScoresFacebook());
		StartCoroutine(UserData.Instance.getFacebookScoresForLevel(getLevelNumberForToggles(),levelScoreFacebookComplete,false));
	}
	
	/// <summary>
	/// The active tab's toggle is disabled so it cannot be clicked off, and only the other toggle
	/// stays clickable; setWorldCheckbox mirrors this.
	/// </summary>
	private void setFacebookCheckbox()
	{
		toggleWorldScores.value = false;
		toggleFacebookScores.value = true;
		toggleWorldScores.enabled = true;
		toggleFacebookScores.enabled = false;
		
		WorldScoresWindow.SetActive(false);
		FacebookScoresWindow.SetActive(true);
	}
	
	private void setWorldCheckbox()
	{
		toggleWorldScores.value = true;
		toggleFacebookScores.value = false;
		toggleWorldScores.enabled = false;
		toggleFacebookScores.enabled = true;
		
		WorldScoresWindow.SetActive(true);
		FacebookScoresWindow.SetActive(false);
	}
	
	
	private void fillWithData()
	{
		
		DRANERIXLevel dranerixLevel = LevelsManager.getLevelForLevelNumber(level);
		
		scoresGridFacebook.animateSmoothly = false;
		scoresGridWorld.animateSmoothly = false;
		
		
		// The world tab opens only when the account has no Facebook link and cached world scores
		// exist for this level. Otherwise the friends tab opens, and fillHighScoresFacebook itself
		// shows the connect prompt for an unlinked account.
		if(!UserData.Instance.isParseAccountConnectedToFacebook() && UserData.Instance.worldLevelScoresTopTen != null  && UserData.Instance.worldLevelScoresTopTen.ContainsKey(level))
		{
			showConnectToFBWindow();
			cleanUpFriendsListsWorldGUI();
			StartCoroutine(fillHighScoresWorld());
			setWorldCheckbox();
			StartCoroutine(UserData.Instance.getWorldScoresForLevel(level,levelScoreWorldComplete,false));

		}
		else
		{
			cleanUpFriendsListsFacebookGUI();
			StartCoroutine(fillHighScoresFacebook());
			setFacebookCheckbox();
			StartCoroutine(UserData.Instance.getFacebookScoresForLevel(level,levelScoreFacebookComplete,false));
		}
		
		StartCoroutine(fluffyNGUIManager.loadFluffies(dranerixLevel));
		
		for(int i=0;i<levelNumberLabels.Length;i++)
		{
			// Three-digit zero padding: level 7 shows as "007".
			levelNumberLabels[i].text = level.ToString("D3");
		}
		
		distanceNumberLabel.text = dranerixLevel.distanceGoal.ToString();
		
		
		
		if(dranerixLevel.isSpecialLevel)
		{
			for(int i=0;i<specialLevelNames.Length;i++)
			{
				specialLevelNames[i].text = dranerixLevel.levelName.ToUpper();
			}
		}
		
		// All stars are hidden first so that a previously viewed level's stars do not remain.
		for(int i=0;i<levelStars.Length;i++)
		{
			levelStars[i].enabled = false;
		}
		
		// A normal level counts as completed once levelsCompleted has reached it; a special level
		// needs a completed result. With 2 stars, levelStars[0] and levelStars[1] are enabled.
		if(UserData.Instance.levelsCompleted >= level || (dranerixLevel.isSpecialLevel && UserData.Instance.getLevelResult(dranerixLevel.levelNumber) != null && UserData.Instance.getLevelResult(dranerixLevel.levelNumber).completed))
		{
			string highScore = UserData.Instance.getLevelResult(level).levelScore.ToString();
			int stars = UserData.Instance.getLevelResult(level).levelStars;
			for(int i=0;i<highscoreLabels.Length;i++)
			{
				highscoreLabels[i].text = highScore;
			}
			
			for(int i=0; i<stars;i++)
			{
				UISprite star =  levelStars[i];
				star.enabled =true;
			}
		}
		
		
		
		// For the object groups below, completion comes from the level result alone, independent
		// of levelsCompleted.
		LevelResult levelResult = UserData.Instance.getLevelResult(dranerixLevel.levelNumber);
		
		bool hasCompletedLevel = levelResult != null && levelResult.completed;
		
		// Special-level objects are switched off first, and normal-level objects are switched on
		// for normal levels. Below, an uncompleted special level swaps these sets. A completed
		// special level replaces the number and label in the high-score header with the level
		// name.
		for(int i=0;i<isViewingSpecialLevelObjects.Length;i++)
		{
			isViewingSpecialLevelObjects[i].SetActive(false);
		}
		
		if(!dranerixLevel.isSpecialLevel)
		{
			for(int i=0;i<isViewingNormalLevelObjects.Length;i++)
			{
				isViewingNormalLevelObjects[i].SetActive(true);
			}
		}
		
		
		for(int i=0;i<hasCompletedLevelObjects.Length;i++)
		{
			hasCompletedLevelObjects[i].SetActive(hasCompletedLevel);
		}
		
		for(int i=0;i<hasNotCompletedLevelObjects.Length;i++)
		{
			hasNotCompletedLevelObjects[i].SetActive(!hasCompletedLevel);
		}
		
		if(!hasCompletedLevel && dranerixLevel.isSpecialLevel)
		{
			for(int i=0;i<isViewingSpecialLevelObjects.Length;i++)
			{
				isViewingSpecialLevelObjects[i].SetActive(true);
			}
			
			for(int i=0;i<isViewingNormalLevelObjects.Length;i++)
			{
				isViewingNormalLevelObjects[i].SetActive(false);
			}
		}
		else if(hasCompletedLevel && dranerixLevel.isSpecialLevel)
		{
			highScoresLevelNumber.SetActive(false);
			highScoresLevelLabel.SetActive(false);
			highScoresLevelName.SetActive(true);
		}
		
	}
	
	//connect with facebook
	private void showConnectToFBWindow()
	{
		scoreListFacebook.SetActive(false);
		NoScoresConnectFBWindow.SetActive(true);
	}

	private void hideConnectToFBWindow()
	{
		scoreListFacebook.SetActive(true);
		NoScoresConnectFBWindow.SetActive(false);
	}
	
	private void setScrollActiveOnScores(bool active)
	{
		scoresFacebookScrollCollider.enabled = active;
	}
	
	/// <summary>
	/// With no cached world scores for the level, this only shows the loading indicator, and
	/// levelScoreWorldComplete runs it again once data arrives. Otherwise it adds the top-ten rows,
	/// then, if an around-player list exists, a percent-from-top divider followed by those rows.
	/// </summary>
	IEnumerator fillHighScoresWorld()
	{
		if(UserData.Instance.worldLevelScoresTopTen == null ||  !UserData.Instance.worldLevelScoresTopTen.ContainsKey(level))
		{
			loadingScores.SetActive(true);
			yield break;
			
		}
		else
		{
			loadingScores.SetActive(false);
			
		}
		List<PlayerScore> topTenScores = UserData.Instance.worldLevelScoresTopTen[level].scores;
		
		numberOfScoresAbovePlayerWorld = 0;
		
		bool hasLoopThroughPlayer =false;
		
		// Counts rows before the player's row. With the player at index 3, indices 0 to 2 give
		// numberOfScoresAbovePlayerWorld = 3.
		for(int i=0; i < topTenScores.Count; i++)
		{
			if(topTenScores[i].isPlayer)
				hasLoopThroughPlayer = true;
			
			
			if(!hasLoopThroughPlayer)
			{
				numberOfScoresAbovePlayerWorld ++;
			}
			addFriendScoreToWorldGUI(topTenScores[i]);
			
		}
		
		if(UserData.Instance.worldLevelScoresAroundPlayer != null && UserData.Instance.worldLevelScoresAroundPlayer.ContainsKey(level))
		{
			LevelScores worldLevelScoreAroundPlayer = UserData.Instance.worldLevelScoresAroundPlayer[level];
			addDividerTopPercent(scoresGridWorld,worldLevelScoreAroundPlayer.percentFromTop);
			
			for(int i = 0; i < worldLevelScoreAroundPlayer.scores.Count; i++)
				addFriendScoreToWorldGUI(worldLevelScoreAroundPlayer.scores[i]);
		}
			
		// One frame passes before Reposition lays out the grid, after the destroyed rows are gone.
		// Another frame passes before the scroll position is computed from the new layout.
		yield return null;
		scoresGridWorld.Reposition();
		yield return null;
		setWorldScrollViewPosition();
	}
	
	/// <summary>
	/// Exits early in three cases: no Facebook link shows the connect prompt, while a missing
	/// friend cache or no entry for this level shows the loading indicator until
	/// levelScoreFacebookComplete refills. An entry with zero scores still falls through and draws
	/// only the invite row.
	/// </summary>
	IEnumerator fillHighScoresFacebook()
	{
		//if the player is not connected to fb, show the connect window
		if(!UserData.Instance.isParseAccountConnectedToFacebook())
		{
			showConnectToFBWindow();
			loadingScores.SetActive(false);
			yield break;
		}
		
		//if the player is connected to fb but the friendscores is null, show the loading state, elsewise load stuff into the grid.
		if(UserData.Instance.friendsLevelScores == null)
		{
			loadingScores.SetActive(true);
			NoScoresConnectFBWindow.SetActive(false);
			yield break;
		}
		
		List<PlayerScore> friendScores = null;
		
		if(UserData.Instance.friendsLevelScores.ContainsKey(level))
		{
			friendScores = UserData.Instance.friendsLevelScores[level].scores;
			
			if(friendScores.Count>0)
			{
				loadingScores.SetActive(false);
			}
			
			else
			{
				loadingScores.SetActive(true);
			}
		}
		else
		{
			loadingScores.SetActive(true);
			scoreListFacebook.SetActive(true);
			NoScoresConnectFBWindow.SetActive(false);
			setScrollActiveOnScores(false);
			yield break;
			
		}
		
		scoreListFacebook.SetActive(true);
		NoScoresConnectFBWindow.SetActive(false);
		// Dragging is enabled only when there are at least 5 friend rows.
		setScrollActiveOnScores(friendScores.Count >= 5);
		
		
		
		
		
		numberOfScoresAbovePlayerFacebook = 0;
		
		bool hasLoopThroughPlayer =false;
		
		for(int i=0; i < friendScores.Count; i++)
		{
			if(friendScores[i].isPlayer)
				hasLoopThroughPlayer = true;
			
			
			if(!hasLoopThroughPlayer)
			{
				numberOfScoresAbovePlayerFacebook ++;
			}
			addFriendScoreToFacebookGUI(friendScores[i]);
			
		}
		
		
		if(friendScores.Count >= 0)
		{
			addInviteFriendsRow();
		}
		
		
		yield return null;
		scoresGridFacebook.Reposition();
		yield return null;
		setFacebookScrollViewPosition();
	}
	
	
	
	public void scoresToggleWorld()
	{
		if(toggleWorldScores.value && Tools.hasLoadedDataFromParseFirstTime)
		{
			StartCoroutine(UserData.Instance.getWorldScoresForLevel(getLevelNumberForToggles(),levelScoreWorldComplete,false));
			setWorldCheckbox();
			cleanUpFriendsListsWorldGUI();
			StartCoroutine(fillHighScoresWorld());
		}
	}
	
	public void scoresToggleFacebook()
	{
		if(toggleFacebookScores.value && Tools.hasLoadedDataFromParseFirstTime)
		{
			setFacebookCheckbox();
			cleanUpFriendsListsFacebookGUI();
			StartCoroutine(fillHighScoresFacebook());
			StartCoroutine(UserData.Instance.getFacebookScoresForLevel(getLevelNumberForToggles(),levelScoreFacebookComplete,false));
		}
	}
	
	/// <summary>
	/// Centers on the player's row only when at least 5 rows precede it; otherwise the view is
	/// reset.
	/// </summary>
	private void setFacebookScrollViewPosition()
	{
		if(playerRowFacebookGameObject!=null && numberOfScoresAbovePlayerFacebook >= 5)
		{
			CenterOn(scoresFacebookScrollView, playerRowFacebookGameObject.transform);
		}
		else
		{
			scoresFacebookScrollView.ResetPosition();
		}
	}
	
	private void setWorldScrollViewPosition()
	{
		if(playerRowWorldGameObject!=null && numberOfScoresAbovePlayerWorld >= 6)
		{
			CenterOn(scoresWorldScrollView, playerRowWorldGameObject.transform);
		}
		else
		{
			scoresWorldScrollView.ResetPosition();
		}
	}
	
	
	/// <summary>
	/// Takes the panel's center as the midpoint of worldCorners[0] and worldCorners[2], which are
	/// diagonally opposite corners, and springs the panel so that the target lands there.
	/// </summary>
	public void CenterOn (UIScrollView scrollV, Transform target)
	{
		if (target != null && scrollV != null && scrollV.panel != null)
		{
			Vector3[] corners = scrollV.panel.worldCorners;
			Vector3 panelCenter = (corners[2] + corners[0]) * 0.5f;
			CenterOn(scrollV ,target, panelCenter);
		}
	}
	
	private void CenterOn (UIScrollView scrollV, Transform target, Vector3 panelCenter)
	{
		if (target != null && scrollV != null && scrollV.panel != null)
		{
			Transform panelTrans = scrollV.panel.cachedTransform;
			
			// Figure out the difference between the chosen child and the panel's center in local coordinates
			Vector3 cp = panelTrans.InverseTransformPoint(target.position);
			Vector3 cc = panelTrans.InverseTransformPoint(panelCenter);
			// Moving the panel by -localOffset brings the target to the center. A row 120 units
			// below the center gives an offset y of -120, so the panel moves up by 120.
			Vector3 localOffset = cp - cc;
			
			// Offset shouldn't occur if blocked
			if (!scrollV.canMoveHorizontally) localOffset.x = 0f;
			if (!scrollV.canMoveVertically) localOffset.y = 0f;
			localOffset.z = 0f;
			
			// Spring the panel to this calculated position
			SpringPanel.Begin(scrollV.panel.cachedGameObject, panelTrans.localPosition - localOffset, 8f);
		}
	}
	
	//select either the last one tried to play, the next one to play or the one clicked.
	private int getLevelNumberForToggles()
	{
		
		if(level == 0)
		{
			if(MapController.hasJustUnlockedNewLevel || MapController.lastLevelAttempted == 0)
			{
				return ((int)UserData.Instance.levelsCompleted)+1;
			}
			else
			{
				return MapController.lastLevelAttempted;
			}
		}
		return level;
	}
	
	private void addDividerTopPercent(UIGrid grid, int percent)
	{
		// Instantiates the divider prefab as a child of the world grid and sets its percent label.
		GameObject divider = NGUITools.AddChild(scoresGridWorld.gameObject, worldScoresDividerPrefab);
		ScoresDivider worldDivider = divider.GetComponent<ScoresDivider>();
		
		worldDivider.setPercentFromTop(percent);	
	}
	
	
	private void addFriendScoreToFacebookGUI(PlayerScore fc)
	{
		
		GameObject scorerow = NGUITools.AddChild(scoresGridFacebook.gameObject, scoresFacebookRow);
		ScoreRowFacebook scoreRow = scorerow.GetComponent<ScoreRowFacebook>();
		scoreRow.setFriendScore(fc);
		
		// Remembers the player's row so that setFacebookScrollViewPosition can center on it; if
		// several rows are marked as the player, the last one wins.
		if(fc.isPlayer)
			playerRowFacebookGameObject = scorerow;
	}
	
	private void addInviteFriendsRow()
	{
		
		GameObject scorerow = NGUITools.AddChild(scoresGridFacebook.gameObject, scoresInviteFriendsRowGameObject);
		// The clone is activated explicitly, so it shows even if the source row object is
		// inactive.
		scorerow.SetActive(true);
		
	}
	
	private void addFriendScoreToWorldGUI(PlayerScore fc)
	{
		
		GameObject scorerow = NGUITools.AddChild(scoresGridWorld.gameObject, scoresWorldRow);
		ScoreRowWorld scoreRow = scorerow.GetComponent<ScoreRowWorld>();
		scoreRow.setFriendScore(fc);
		
		if(fc.isPlayer)
			playerRowWorldGameObject = scorerow;
	}
	
		
	/// <summary>
	/// Undoes showWindow by re-enabling map input and deactivating the window.
	/// </summary>
	private void hideWindow(){
		MapController.inputDisabled = false;
		window.SetActive(false);
	}
}
