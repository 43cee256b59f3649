/*
 * Runs the in-level NGUI overlay: the optional powerup purchase panel, the pause, FPS, tutorial
 * and dev-tools windows, sound toggling, and the DNA, potion and key displays. The coroutine
 * showAndCompletePowerupsGUI is the core of the file: it polls flags that the button handlers set
 * (hasClickedOpenPowerupsButton, stopWaitingForPurchase, isPurchasingDNA, purchasedPowerup), then
 * spawns whatever powerup was bought. Most windows pause by setting Time.timeScale to 0, pausing
 * MasterAudio and setting controller.gameIsPaused, and their close handlers undo all three.
 * Pause-window close buttons install a tween-finished callback before playing the tween in
 * reverse, so the real work runs only after the window has shrunk.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelSceneGUI:MonoBehaviour{
	
	
	
	public BadGuyUI badGuyUI;
	public GameObject fpsSettingsWindow;
	
	public UILabel timePassedLabel;
	/// <summary>
	/// Set by clickedSkipShopInLevel and cleared again by showStoreSkipButton.
	/// </summary>
	public bool clickedSkipForShopInLevel = false;
	
	public SimpleDialogsController simpleDialogsController;
	public ContinueWindowController continueWindowController;
	
	public FloatingMessageManager messageManager;
	public GameObject floatingMessagePrefab;
	
	public Color messageComboFromColor;
	public Color messageComboToColor;
	public Color messageBonusFromColor;
	public Color messageBonusToColor;
	
	
	public Transform messageAnchorFrom;
	public Transform messageAnchorTo;
	
	
	public GameObject devToolsWindow;
	
	
	
	public LevelController controller;
	public ShopController shopController;
	public DistanceGUI distanceGUI;
	
	
	public GameObject soundOnButton;
	public GameObject soundOffButton;
	
	public GameObject runningWindow;
	public GameObject pausedWindow;
	public GameObject refillLifeWindow;
	
	
	public GameObject tutorialPanel;
	public UITweener tutorialPanelTween;
	public UI2DSprite tutorialSprite;
	
	public TweenScale pauseTweenScale;
	public TweenScale refillLifeTweenScale;
	
	public UIButton restartButton;
	public UILabel dnaLabel;
	public UILabel potionsLabel;
	
	public UILabel fillUpLifeCostLabel;
	
	public GameObject goldenKey;
	public GameObject silverKey;
	
	public GameObject fillUpLifeButton;
	
	public GameObject sadFaceGameObject;
	public GameObject happyFaceGameObject;
	public Collider nguiUIBlocker;
	
	public UI2DSpriteAnimation dnaTubeAnimation;

	public UI2DSpriteAnimation happyFaceAnimation;
	
	//POWERUPS STUFF
	public GameObject powerupsPanel;
	public TweenScale powerupsTween;
	public PowerupGUILoader[] powerupLoaders; 
	
	public GameObject skipPowerupsButton;
	public GameObject showPowerupsButton;
	
	public UILabel powerupsDNATank;
	
	public Camera guiCamera;
	
	public UI2DSprite activePowerupSprite;
	public PowerupsData powerupsData;
	
	/// <summary>
	/// Reset at the start of each powerup panel run and set once a bought powerup has been spawned.
	/// </summary>
	public bool justDroppedPowerup = false;
	
	public bool shopInLevelWaitingForInput = false;
	
	/// <summary>
	/// True while a store opened from a powerup slot may still be in use. The powerup coroutine
	/// will not close the panel while it is set.
	/// </summary>
	bool isPurchasingDNA = false;
	bool stopWaitingForPurchase = false;
	
	bool hasClickedOpenPowerupsButton = false;
	
	/// <summary>
	/// Set by a slot purchase and consumed by spawnPowerupIfPurchased. Clearing it after the spawn
	/// keeps a later panel run from spawning it again.
	/// </summary>
	private PowerupsData.PowerupData purchasedPowerup = null;
	
	/// <summary>
	/// Records whether music was switched on during the current pause, so closing the lite settings
	/// can restart the level music.
	/// </summary>
	bool justTurnedOnMusic = false;
	
	void Start(){
		soundOnButton.SetActive(Settings.get().SETTING_MUSIC);
		soundOffButton.SetActive(!Settings.get().SETTING_MUSIC);
		
		setDNALabelToStash();
		
		
		// The elapsed-time label is destroyed unless GUI testing is on.
		if(FirstRunningScriptLevelScene.testingGUI == false){
			Destroy(timePassedLabel.gameObject);
			return;
		}
	}
	void Update(){
	}
	public void clickedSkipShopInLevel(){
		clickedSkipForShopInLevel = true;
		
		storeSkipButton.SetActive(false);
		controller.setNoInput(false);
	}
	/// <summary>
	/// Fills each loader slot in order from the level's start powerup IDs. Slots beyond the ID
	/// count are loaded empty, and IDs beyond the loader count are ignored. Under testingNewLevel
	/// the ID list stays empty, so every slot is loaded empty.
	/// </summary>
	public void loadStartPowerups(){
		var powerupIDS = new int[]{};
		if(!FirstRunningScriptLevelScene.testingNewLevel)
			powerupIDS = MapBridge.get().currentLevel.powerUpsStart.Cast<int>().ToArray();
		
		powerupsDNATank.text = UserData.Instance.dnaStash.ToString();
		
		for(var i=0;i<powerupLoaders.Length;i++){
			if(i < powerupIDS.Length){
				var data = powerupsData.getPowerupDataForID(powerupIDS[i]);
				var buttonLabelText = data.costInDNA + " DNA";
				
				// A slot costing more than the stash shows "SHOP" instead of its price, e.g. cost
				// 50 with a stash of 30. Equal cost counts as affordable.
				if(data.costInDNA > UserData.Instance.dnaStash){
					buttonLabelText = "SHOP";
				}
				
				powerupLoaders[i].loadPowerup(data, buttonLabelText);
			} 
			else {
				powerupLoaders[i].loadPowerupEmpty();
			}
		}
	}
	public void checkIfShouldChangePowerup(GameObject killer){
	}
	/// <summary>
	/// When isStartingFromBeggining is false, the open button is shown first and the panel only
	/// opens if it is clicked within 3 seconds. After opening, the player has up to 20 seconds to
	/// buy or skip. The timers add Time.deltaTime, so they do not advance while timeScale is 0.
	/// </summary>
	public IEnumerator showAndCompletePowerupsGUI(bool isStartingFromBeggining){
		if(FirstRunningScriptLevelScene.testingNewLevel)
			yield break;
		
		var powerupIDS = MapBridge.get().currentLevel.powerUpsStart.Cast<int>().ToArray();
		if(powerupIDS.Length < 1)
			yield break;
		isPurchasingDNA = false;
		justDroppedPowerup = false;
		skipPowerupsButton.SetActive(false);
		showPowerupsButton.SetActive(!isStartingFromBeggining);
		
		if(isStartingFromBeggining == false){
			float timeToRespondOpenPowerups = 3;
			float timePassedPowerups = 0;
			
			hasClickedOpenPowerupsButton = false;
			
			while(timePassedPowerups < timeToRespondOpenPowerups){
				if(hasClickedOpenPowerupsButton)
					break;
				timePassedPowerups += Time.deltaTime;
				yield return null;
			}
			
			if(hasClickedOpenPowerupsButton == false){
				showPowerupsButton.SetActive(false);
				
				yield break;
			}
		}
		
		// Input is blocked before the panel appears.
		controller.setNoInput(true);
		
		
		showPowerupsButton.SetActive(false);
		
		loadStartPowerups();
		powerupsPanel.SetActive(true);
		powerupsTween.PlayForward();
		
		// Matches the open tween, so the skip button is only shown once the panel is in place.
		yield return new WaitForSeconds(0.4f);
		
		
		skipPowerupsButton.SetActive(true);
		
		float timeToRespond = 20;
		float timePassed = 0;
		
		stopWaitingForPurchase = false;
		
		while(timePassed < timeToRespond){
			if(stopWaitingForPurchase)
				break;
			timePassed += Time.deltaTime;
			
			yield return null;
		}
		
		// If a store opened from a slot is still marked active, the panel stays up past the
		// 20-second limit until a purchase or skip clears the flag.
		while(isPurchasingDNA){
			yield return null;
		}
		
		skipPowerupsButton.SetActive(false);
		powerupsTween.PlayReverse();
		
		yield return new WaitForSeconds(0.4f);
		
		powerupsPanel.SetActive(false);
		// The powerup is spawned only after the panel has closed.
		spawnPowerupIfPurchased();
		
		
		yield return null;
	}
	
	private void spawnPowerupIfPurchased(){
		if(purchasedPowerup == null)
			return;
		
		// The powerup appears 7 units ahead of the character and 10 above, tilted 40 degrees about
		// z, e.g. a character at (100, 2) gives (107, 12).
		var pos = controller.characterBehaviour.transform.position;
		pos.x += 7;
		pos.y += 10;
		
		var rotation = Quaternion.Euler(new Vector3(0,0,40));
		
		var powerupGO = (GameObject) Instantiate(purchasedPowerup.prefab, pos, rotation);
		var powerupBehaviour = powerupGO.GetComponent<Powerup>();
		
		powerupBehaviour.isPurchased = true;
		
		// The stash was charged when the slot was clicked. Here the cost only lowers the DNA from
		// enemies that a restart or exit takes back off the stash, as that DNA has been spent.
		UserData.Instance.addToDNAFromEnemies(-powerupBehaviour.myData.costInDNA);
		
		H.trackDNASpent(powerupBehaviour.type.ToString(), powerupBehaviour.myData.costInDNA);
			
		
		purchasedPowerup = null;
		
		justDroppedPowerup = true;
	}

	/// <summary>
	/// Slot handlers index loaders 0 to 2, so at least three loaders must be assigned.
	/// </summary>
	public void clickedPowerUpSlot1(){
		handleClickOnPowerupData(powerupLoaders[0].data);
	}
	public void clickedPowerUpSlot2(){
		handleClickOnPowerupData(powerupLoaders[1].data);
	}
	public void clickedPowerUpSlot3(){
		handleClickOnPowerupData(powerupLoaders[2].data);
	}
	
	/// <summary>
	/// Ends both waits in the powerup coroutine, including the wait on an open store.
	/// </summary>
	public void skipButtonClicked(){
		stopWaitingForPurchase = true;
		isPurchasingDNA = false;
	}
	
	public void showPowerupStoreButtonClicked(){
		hasClickedOpenPowerupsButton = true;
		showPowerupsButton.SetActive(false);
	}
	/// <summary>
	/// Refreshes the level DNA label after the store closes, since purchases there can change the
	/// stash.
	/// </summary>
	public IEnumerator openStoreAndFinish(){
		yield return StartCoroutine(shopController.openWindowAndHandlePurchases());
		setDNALabelToStash();
	}
	
	/// <summary>
	/// The purchasing flag is not cleared here. After the store closes the slots are reloaded so
	/// newly affordable ones show their price, and the panel waits for a purchase or skip.
	/// </summary>
	private IEnumerator openStoreAndReloadUI(){
		isPurchasingDNA = true;
		
		yield return StartCoroutine(shopController.openWindowAndHandlePurchases());
		
		loadStartPowerups();
	}
	
	private void handleClickOnPowerupData(PowerupsData.PowerupData data){		
		if(data.costInDNA > UserData.Instance.dnaStash){//open store
			StartCoroutine(openStoreAndReloadUI());
		}
		else{//buy powerup with dna
		
			// The stash is charged immediately, e.g. 120 minus a cost of 50 leaves 70. Both the
			// panel's tank label and the level label are updated to match.
			UserData.Instance.dnaStash -= data.costInDNA;
			powerupsDNATank.text = UserData.Instance.dnaStash.ToString();
			setDNALabelToStash();
			
			purchasedPowerup = data;
			// Ends the 20-second wait so the panel closes and the powerup spawns.
			stopWaitingForPurchase = true;
			isPurchasingDNA = false;
		}
		
	}
	public void showGUIForStartRunning(){
		runningWindow.SetActive(true);
	}
	
	public void showFillUpLifeWindow(bool forceToClickBuy = false){
		continueWindowController.showFillUpLifeWindow(forceToClickBuy);
	}
	
	public void SoundSettingButtonPressed(){
		Settings.get().SETTING_MUSIC = !Settings.get().SETTING_MUSIC;
		Settings.get().saveBoolNormal(Settings.get().SETTING_MUSIC_STRING, Settings.get().SETTING_MUSIC);
		
		soundOnButton.SetActive(Settings.get().SETTING_MUSIC);
		soundOffButton.SetActive(!Settings.get().SETTING_MUSIC);
		
		
		// True only if this press turned music on. Turning it off clears it.
		justTurnedOnMusic = Settings.get().SETTING_MUSIC;
	}
	public void backButtonPressedAndroid(){
		// The Android back button does nothing while the level-finished UI has just shown a
		// window.
		if(!controller.levelfinishedUI.lastActionWasShowingWindow)
			PauseButtonPressed();
	}
	
	public void PauseButtonPressed(){
		
		Time.timeScale = 0;
		
		MasterAudio.PauseEverything();
		
		// Restart is only enabled and drawn as normal when items are spawned.
		restartButton.enabled = Settings.get().SPAWN_ITEMS;
		
		if(Settings.get().SPAWN_ITEMS)
			restartButton.SetState(UIButtonColor.State.Normal, true);
		else
			restartButton.SetState(UIButtonColor.State.Disabled, true);
		
		controller.gameIsPaused = true;
		pausedWindow.SetActive(true);
		
		// Replaces any finish callback left by a close button, so restart, exit or resume does not
		// run again when the open tween ends.
		pauseTweenScale.SetOnFinished(delegate{
		});
		
		pauseTweenScale.PlayForward();
		
		// Only a music toggle made during this pause should trigger a restart of the music on
		// close.
		justTurnedOnMusic = false;
	}
	public void FPSButtonPressed(){
		Time.timeScale = 0;
		
		MasterAudio.PauseEverything();
		
		
		controller.gameIsPaused = true;
		fpsSettingsWindow.SetActive(true);
	}
	public void hideFPSWindow(){
		Time.timeScale = 1;
		
		MasterAudio.UnpauseEverything();
		
		controller.gameIsPaused = false;
		fpsSettingsWindow.SetActive(false);
	}
	public void RestartButtonClicked(){
		pauseTweenScale.SetOnFinished(delegate{
			Time.timeScale = 1;
			
			MasterAudio.UnpauseEverything();
			
			controller.gameIsPaused = false;
			pausedWindow.SetActive(false);
			controller.restartLevel();
		});
		
		pauseTweenScale.PlayReverse();
	}
	
	public void BackToMapButtonClicked(){
		// The player is made passive and input is blocked at once, before the closing tween runs,
		// and the map exit happens in the finish callback.
		controller.characterBehaviour.setPlayerInPassiveState();
		controller.noInput = true;
		StartCoroutine(controller.setPlayerIdle());
		
		pauseTweenScale.SetOnFinished(delegate{
			Time.timeScale = 1;
			
			MasterAudio.UnpauseEverything();
			
			controller.gameIsPaused = false;
			pausedWindow.SetActive(false);
			controller.exitToMapWithoutCompleting();
		});
		
		pauseTweenScale.PlayReverse();	
	}
	public void ExitSettingsLiteButtonClicked(){
		pauseTweenScale.SetOnFinished(delegate{
			Time.timeScale = 1;
			MasterAudio.UnpauseEverything();
			controller.gameIsPaused = false;
			pausedWindow.SetActive(false);
			
			// Music switched on while paused is restarted and ramped up, because it was off when
			// the level music would have started.
			if(justTurnedOnMusic){
				H.PlayMainLevelMusic(false);
				H.RampUpAccentMainLevelMusic(3);
			}
			
		});
		
		pauseTweenScale.PlayReverse();
			
	}
	
	
	
	IEnumerator exitSettingsLiteRoutine(){
		yield return null;
	}
	
	public void hideLargeLoadingWindow(){
		LoadingUI.Instance.hideLoadingWindow();
	}
	public void showLargeLoadingWindow(){
		LoadingUI.Instance.showLargeLoadingWindow(null);
	}
	
	public void setPotionsLabelTo(int number){
		potionsLabel.text = number.ToString();
	}
	public void setDNALabelToStash(){
		dnaLabel.text = UserData.Instance.dnaStash.ToString();
	}
	public void setDNALabelTo(int number){
		dnaLabel.text = number.ToString();
	}
	public void setKeyVisible(bool visible){
		goldenKey.SetActive(visible);
	}
	public void setSilverKeyVisible(bool visible){
		silverKey.SetActive(visible);
	}
	
	public void showTutorialForSprite(Sprite spriteToSet){
		Time.timeScale = 0;
		// Tutorials pause only the mixer, unlike the other windows, which pause everything.
		// tutorialOKButtonPressed undoes this with UnpauseMixer.
		MasterAudio.PauseMixer();
		
		controller.gameIsPaused = true;
		tutorialPanel.SetActive(true);
		tutorialSprite.sprite2D = spriteToSet;
		
		tutorialPanelTween.SetOnFinished(delegate{
		});
		
		tutorialPanelTween.PlayForward();
		
		MasterAudio.PlaySoundAndForget(GlobalStates.sound_newability);
	}
	
	public void showTutorialForAbility(Ability ability){
		Time.timeScale = 0;
		MasterAudio.PauseMixer();
		
		controller.gameIsPaused = true;
		tutorialPanel.SetActive(true);
		// The ability's sprite is loaded from Resources by its spriteName.
		tutorialSprite.sprite2D = Resources.Load<Sprite>(ability.spriteName);
		
		tutorialPanelTween.SetOnFinished(delegate{
		});
		
		tutorialPanelTween.PlayForward();
		
		MasterAudio.PlaySoundAndForget(GlobalStates.sound_newability);
	}
	
	public void tutorialOKButtonPressed(){
		tutorialPanelTween.SetOnFinished(delegate{
			Time.timeScale = 1;
			MasterAudio.UnpauseMixer();
			
			controller.gameIsPaused = false;
			
			// The sprite is cleared and the panel hidden only after the closing tween finishes.
			tutorialSprite.sprite2D = null;
			tutorialPanel.SetActive(false);
		});
		
		tutorialPanelTween.PlayReverse();
	}
	
	public void addFloatingMessage(string message, FloatingMessageManager.FloatingMessageType type, float normalizedColorStrenght){
		messageManager.addFloatingMessage(message, type, normalizedColorStrenght);
	}
	
	
	public void devToolsButtonClicked(){
		Time.timeScale = 0;
		MasterAudio.PauseEverything();		
		controller.gameIsPaused = true;
		
		devToolsWindow.SetActive(true);
	}
	public void exitDevToolsClicked(){
		Time.timeScale = 1;
		MasterAudio.UnpauseEverything();		
		controller.gameIsPaused = false;
		
		devToolsWindow.SetActive(false);
	}
	
	/// <summary>
	/// Resets the kill count and fills potions to the level's maximum, then closes the tools.
	/// </summary>
	public void maxPotionsEnemiesClicked(){
		controller.killedEnemies = 0;
		controller.potions = MapBridge.get().currentLevel.numberOfPotions;
		setPotionsLabelTo(controller.potions);
		
		exitDevToolsClicked();
	}
	public void completeLevelClicked(){
		// Moves the character 15 units before the goal on x, keeping its y and z, e.g. a goal at
		// x=500 puts it at x=485.
		controller.characterBehaviour.transform.position = new Vector3(controller.obstacleSpawner.goalInstance.transform.position.x -15,
		                                                               controller.characterBehaviour.transform.position.y,
		                                                               controller.characterBehaviour.transform.position.z);
		
		exitDevToolsClicked();
	}
	public void completeLevelGetBackClicked(){
		// Unpauses before starting the finish coroutine, so it runs at normal time scale.
		exitDevToolsClicked();
		
		StartCoroutine(controller.finishLevelQuick());
	}
	public void setDNAStashZeroClicked(){
		UserData.Instance.dnaStash = 0;
		
		exitDevToolsClicked();
	}
	public void InfLivesClicked(){
		controller.characterBehaviour.infiniteLives = !controller.characterBehaviour.infiniteLives;
		
		exitDevToolsClicked();
	}
	public void unlockAbilitiesClicked(){
		controller.unlockAllAbilities();
		
		exitDevToolsClicked();
	}
	
	public GameObject storeSkipButton;
	public UILabel storeSkipLabel;
	
	public void hideStoreSkipButton(){
		storeSkipButton.SetActive(false);
	}
	
	
	public void showStoreSkipButton(){
		// Clears any earlier skip so a new store prompt waits for a fresh click.
		clickedSkipForShopInLevel = false;
		
		storeSkipButton.SetActive(true);
	}
	
	/// <summary>
	/// Changed only by pauseButtonClicked, so it does not follow pauses started by the other
	/// windows.
	/// </summary>
	bool isPaused = false;
	public void pauseButtonClicked(){
		isPaused = !isPaused;
		
		if(isPaused){
			Time.timeScale = 0;
			MasterAudio.PauseEverything();
			controller.gameIsPaused = true;
			
		}
		else{
			Time.timeScale = 1;
			MasterAudio.UnpauseEverything();
			controller.gameIsPaused = false;
		}
	}
	
}
