/*
 * Runs one level from start to results. Start waits for the first server data load, sets gravity
 * and layers, assigns abilities and launches startGameSequence. After that, FixedUpdate counts
 * bonus and checkpoint time, and Update turns the player's distance to the goal into meters.
 * Pickups arrive through gotCollectable and killedEnemy and change potions, keys, kills and the
 * DNA stash. A death in lostALife leads either to a respawn near the killer's level part or, with
 * no lives left, to dropping all carried items and a revive offer. Reaching the goal runs
 * levelEnded, which scores the run, awards stars and fluffies and saves user data.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Threading.Tasks;
using Parse;
using System.Linq;

public class LevelController : MonoBehaviour {
	/// <summary>
	/// Set true when a run starts or restarts, and false on entering the goal. Pausing the app or
	/// quitting to the map makes the extra quit-tracking call only while it is true.
	/// </summary>
	private bool isRunningUnfinishedLevel = false;
	public FPSCounter fpsCounter;
	public GroundBlock groundBlock;
	public Sprite goldKeyTutorial;
	public Sprite silverKeyTutorial;
	/// <summary>
	/// FixedUpdate checks this object every physics step and throws while it is inactive.
	/// </summary>
	public GameObject SpawnedObjectsGameObject;
	public DistanceLeftController distanceLeftController;
	public InputControls inputControls;
	public bool unlockAbilitiesIfTesting = false;
	public AbilityLevelBehaviour abilityLevelBehaviour;
	/// <summary>
	/// Parent of the level ending's chest and fluffies and of the key, DNA and potions thrown at
	/// the end. restartLevelSequence destroys all its children before the ending is spawned again.
	/// </summary>
	public GameObject tempObjects;
	/// <summary>
	/// Parent of the items tossed out by tossUpPrefab after the last life is lost. The revive
	/// sequence pulls these back to the player, and a restart destroys them.
	/// </summary>
	public GameObject lostItems;
	public CharacterBehaviour characterBehaviour;
	public Transform characterAnimatorTransform;
	public LevelSceneGUI gui;
	public LevelFinishedUI levelfinishedUI;
	public GameObject startPlacingLevelPartsHere;
	public Transform chemicalFactory;
	public GameObject parallaxFront;
	/// <summary>
	/// Potions collected in this run. The value is held as an anti-cheat obscured int. It is zeroed
	/// by resetCountedDataForThisLevel, multiplied by scorePotionMultiplier for the score and
	/// handed to the fluffies at the level end.
	/// </summary>
	public ObscuredInt potions = 0;
	public ObscuredInt starsEarnedThisLevel;
	public ObscuredInt killedEnemies = 0;
	
	/// <summary>
	/// Fluffies not yet saved. It starts at the level's fluffy count, or 3 when testing a new
	/// level. levelEnded lowers it once for each fluffy whose potion requirement the collected
	/// potions cover; 0 left gives 3 stars and 1 left gives 2.
	/// </summary>
	public ObscuredInt fluffiesLeft = 0;
	[HideInInspector]
	public ObscuredFloat startPlacingLevelPartsAt = 25f;
	/// <summary>
	/// True until a start or respawn sequence enables input. While this or
	/// noInputButStillShowControls is true, the button and charging handlers do nothing.
	/// </summary>
	public ObscuredBool noInput = true;
	public ObscuredBool noInputButStillShowControls = false;
	public ObscuredBool isBoosting = false;
	/// <summary>
	/// Points per potion and per killed enemy. A run with 10 potions, 4 kills and no bonuses scores
	/// 10*50 + 4*25 = 600.
	/// </summary>
	public ObscuredInt scorePotionMultiplier = 50;
	public ObscuredInt scoreEnemiesMultiplier = 25;
	public ObscuredInt scoreFluffyMultiplier = 100;
	/// <summary>
	/// Gold key carried this run. It is tossed out when the last life is lost, thrown into the
	/// chest at the level end, and added to goldKeysForLevels when the result is saved.
	/// </summary>
	public ObscuredBool hasChestKey;
	public ObscuredBool hasSilverKey;
	public ObscuredInt calculatedScore;
	/// <summary>
	/// Player position captured in Start. A restart puts the player back here, and respawns reuse
	/// its y and z.
	/// </summary>
	private ObscuredVector3 playerStartPosition;
	[HideInInspector]
	public CameraController cameraController;
	public GameObject silverKeySolidPrefab;
	public GameObject keySolidPrefab;
	public GameObject potionSolidPrefab;
	public GameObject solidDNAPrefab;
	public GameObject goldChestPrefab;
	public float dnaTorque;
	public Vector2 dnaVelocity;
	public GroundSpawner groundSpawner;
	public Spawner obstacleSpawner;
	public AdManager adManager;
	public LifeManager lifeManager;
	/// <summary>
	/// Layer indices looked up by name in Start. Items tossed from the player go to
	/// EnemyPassingLayer, and the revive sequence moves them to CollectableRigidLayer.
	/// </summary>
	public int EnemyPassingLayer;
	public int CollectableRigidLayer; // dna, potions etc are in this layer
	/// <summary>
	/// Found by name in Start rather than set in the inspector. Enemies, dropped DNA and keys are
	/// parented here, and death and restart code searches or clears its children.
	/// </summary>
	public GameObject spawnedObjects;
	
	[HideInInspector]
	public bool hasStartedGameSequence = false;
	
	private int deathCountForAds = 0;
	private int lastUpdatedMetersToCheckpoint;
	private int metersToCheckpoint = 0;
	
	private int lastUpdatedBrains = 0;
	private int lastUpdatedScore = 0;
	private Vector3 cameraEndingPosition;
	public Transform powerupDestination;
	/// <summary>
	/// Object that caused the most recent life loss. Both respawn routines climb from it to its
	/// level part to choose the respawn x and the parts to reset.
	/// </summary>
	private GameObject lastKiller;
	
	/// <summary>
	/// Purchased powerup that was active at the last death, kept with its countdown stopped. Its
	/// timer is reset when running resumes. It is null when no purchased powerup was active.
	/// </summary>
	public Powerup purchasedPowerUpDropped;
	public bool gameIsPaused = false;
	[HideInInspector]
	public int dnaStashFrom = 0;
	public int metersLeft = 0;
	/// <summary>
	/// Seconds of running since the last checkpoint, respawn or reset. It grows only while the
	/// player is alive and either running or in a cart, and dontCountTimePassed is false.
	/// </summary>
	public float runningTimeSinceLastCheckpoint = 0f;
	private ObscuredInt tmpPotionsBeforeDrop;
	/// <summary>
	/// Stops both timers during restartLevelSequence, from the reset until the player starts
	/// running again.
	/// </summary>
	private bool dontCountTimePassed = false;
	/// <summary>
	/// Running seconds read by calculateTimeBonus; the fewer seconds, the larger the bonus.
	/// </summary>
	public float timePassedForBonus = 0f;
	/// <summary>
	/// X the player keeps running to after the goal, 6 units before the gold chest. levelEnded
	/// waits until the player reaches it before stopping him.
	/// </summary>
	private float runToXWhenLevelEnds = 0f;
	private ChestBehaviour chestBehaviour;
	/// <summary>
	/// Fluffies spawned after the goal, in the level's order. Both the star count and the potion
	/// handout go through them in this order.
	/// </summary>
	private List<FluffyBehaviour> spawnedFluffies;
	/// <summary>
	/// Set by saveGameInBackground once its save returns; levelEnded waits on it before showing
	/// results.
	/// </summary>
	private bool backgroundSaveComplete = false;
	[HideInInspector]
	public int lastCalculatedScore = 0;
	
	/// <summary>
	/// True for the whole of restartLevelSequence. lostALife returns at once while it is set, so a
	/// death during the restart starts no second sequence.
	/// </summary>
	private bool isRestarting = false;
	
	// vars for restartafterlifeloss
	private bool hasCompletedRestartAfterLifelossRoutine = false;
	/// <summary>
	/// X where the last life was lost. The bonus timer stays stopped until the respawned player
	/// passes this x again, and 0 means there is no pending death spot.
	/// </summary>
	[HideInInspector]
	public float lastDeathXForTimeBonus = 0f;
	
	
	/// <summary>
	/// Awake runs before any Start, so the character is published as CharacterBehaviour.instance
	/// before other components' Start methods run.
	/// </summary>
	private void Awake() {
		CharacterBehaviour.instance = characterBehaviour;
	}
	
	/// <summary>
	/// Unity runs this Start as a coroutine. The ground under the player is spawned first.
	/// Everything from the wait on, which reads MapBridge level data and AbilityData, runs only
	/// after Tools.hasLoadedDataFromParseFirstTime is set.
	/// </summary>
	IEnumerator Start() {
		// Gravity of -30 on y applies to all 2D physics in the scene and is set before any part
		// spawns.
		Physics2D.gravity = new Vector2(0f, -30f);
		EnemyPassingLayer = LayerMask.NameToLayer("EnemyPassing");
		CollectableRigidLayer = LayerMask.NameToLayer("CollectableRigid");
		LoadingUI.Instance.fadeController.showBlack(true);
		startPlacingLevelPartsAt = startPlacingLevelPartsHere.transform.position.x;
		

		if (groundSpawner != null) {
			groundSpawner.spawnGroundBeneathPosition(characterBehaviour.transform.position);
		}
		
		// Polls once per frame with no timeout, so the scene stays on the black screen shown above
		// until the flag is set.
		while (!Tools.hasLoadedDataFromParseFirstTime) {
			yield return null;
		}
		
		spawnedObjects = GameObject.Find("SpawnedObjects");
		
		cameraController = Camera.main.GetComponent<CameraController>();
		playerStartPosition = characterBehaviour.transform.position;
		H.setMusicBackgroundStrings();
		H.PlayMainLevelMusic (false);
		
		// testing new level
		if (!FirstRunningScriptLevelScene.isInSomeTestingMode()) {
			// In testing modes this is not assigned, so lastLevelAttempted keeps its earlier value
			// for the tutorial lookup below.
			MapController.lastLevelAttempted = MapBridge.get().getCurrentLevel().levelNumber;
		}
		
		initAbilities();
		// initTutorialForAbility matches abilities against lastLevelAttempted, so it relies on the
		// assignment above.
		initTutorialForAbility();
		StartCoroutine(startGameSequence());
	}
	
	/// <summary>
	/// Inside FixedUpdate, Time.deltaTime is the fixed step, so both timers advance in physics
	/// time. The check after them stops the step with an exception whenever the spawned-objects
	/// container is inactive.
	/// </summary>
	void FixedUpdate() {
		checkIfShouldCountTimePassedForBonus();
		checkIfShouldCountRunningCheckpoint();
		if (!SpawnedObjectsGameObject.activeSelf) {
			throw new Exception("SpawnedObjectsGameObject was just deactivted!");
		}
	}
	
	/// <summary>
	/// When input is blocked, any held jump or glide charge is released before noInput is set,
	/// because the charging methods ignore calls once it is true. If noInputButStillShowControls is
	/// already true, the release calls are ignored as well.
	/// </summary>
	public void setNoInput(bool noInputValue) {
		if (noInputValue) {
			chargingGlideChanged(false);
			chargingJumpChanged(false);
		} 
		noInput = noInputValue;
	}
	
	/// <summary>
	/// Activates the ability tutorial object for the first ability whose atLevel equals
	/// lastLevelAttempted. It returns without changes when there is no ability data or no match.
	/// </summary>
	private void  initTutorialForAbility() {
		if (AbilityData.abilities == null) {
			return;
		}
		
		Ability abilityForLevel = AbilityData.abilities.FirstOrDefault( x => x.atLevel == MapController.lastLevelAttempted);
		if (abilityForLevel == null) {
			return;
		}
		abilityLevelBehaviour.ability = abilityForLevel;
		abilityLevelBehaviour.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Every slot gets the same Ability instance with isActive true, so a change to that one object
	/// affects all slots. The buttons are then refreshed for the new set.
	/// </summary>
	public void unlockAllAbilities() {
		Ability all = new Ability();
		all.isActive = true;
		characterBehaviour.abilityGlide = all;
		characterBehaviour.abilityAttackBackflipKick = all;
		characterBehaviour.abilityAttackSword =	all;
		characterBehaviour.abilityAttackHairWhip = all;
		characterBehaviour.abilityDoubleJump = all;
		characterBehaviour.abilityDoubleJumpHold = all;
		characterBehaviour.abilityQuickJump = all;
		characterBehaviour.abilityJumpAttack = all;
		characterBehaviour.abilitySingleJumpHold = all;
		characterBehaviour.abilityNinjaBonus = all;
		inputControls.updateAvaliableButtons();
	}
	
	/// <summary>
	/// Without ability data, a testing run with unlockAbilitiesIfTesting unlocks everything;
	/// otherwise only single jump hold and ninja bonus are active. With data, single jump hold and
	/// ninja bonus always get a fresh active ability, and every other slot gets the first data
	/// entry of its type.
	/// </summary>
	private void initAbilities() {
		Ability activeAbility = new Ability();
		activeAbility.isActive = true;
		if (AbilityData.abilities == null) {
			if (FirstRunningScriptLevelScene.isInSomeTestingMode() && unlockAbilitiesIfTesting) {
				unlockAllAbilities();
			} else {
				characterBehaviour.abilitySingleJumpHold = activeAbility;
				characterBehaviour.abilityNinjaBonus = activeAbility;
			}
		} else {
			for (int i = 0; i < AbilityData.abilities.Length; i++) {
				// An ability is active when its level is already completed or is the one being
				// played. With 4 levels completed and level 7 being played, abilities at levels 1
				// to 4 and 7 are active, and 5 and 6 are not.
				AbilityData.abilities[i].isActive = (AbilityData.abilities [i].atLevel <= UserData.Instance.levelsCompleted || AbilityData.abilities [i].atLevel == MapBridge.get ().currentLevelNumber);
			}
			characterBehaviour.abilitySingleJumpHold = activeAbility;
			characterBehaviour.abilityNinjaBonus = activeAbility;
			// FirstOrDefault yields null for a type missing from the data, so that slot is left
			// null.
			characterBehaviour.abilityGlide = AbilityData.abilities.FirstOrDefault (x => x.type.Equals (Ability.AbilityType.GLIDE));
			characterBehaviour.abilityAttackBackflipKick = AbilityData.abilities.FirstOrDefault (x => x.type.Equals (Ability.AbilityType.ATTACK_1));
			characterBehaviour.abilityAttackSword = AbilityData.abilities.FirstOrDefault (x => x.type.Equals (Ability.AbilityType.ATTACK_2));
			characterBehaviour.abilityAttackHairWhip = AbilityData.abilities.FirstOrDefault (x => x.type.Equals (Ability.AbilityType.ATTACK_3));
			characterBehaviour.abilityDoubleJump = AbilityData.abilities.FirstOrDefault (x => x.type.Equals (Ability.AbilityType.DOUBLE_JUMP));
			characterBehaviour.abilityDoubleJumpHold = AbilityData.abilities.FirstOrDefault (x => x.type.Equals (Ability.AbilityType.DOUBLE_JUMP_HOLD));
			characterBehaviour.abilityQuickJump = AbilityData.abilities.FirstOrDefault (x => x.type.Equals (Ability.AbilityType.QUICK_JUMP));
			characterBehaviour.abilityJumpAttack = AbilityData.abilities.FirstOrDefault (x => x.type.Equals (Ability.AbilityType.JUMP_ATTACK));
		}
		inputControls.updateAvaliableButtons();
	}
	
	public void addFloatingMessage(string message, FloatingMessageManager.FloatingMessageType type, float normalizedColorStrenght) {
		gui.addFloatingMessage(message, type, normalizedColorStrenght);
	}
	
	/// <summary>
	/// Fills sample counts and opens the results screen without touching score, stars or saved
	/// data.
	/// </summary>
	public void testLevelFinishedUI() {
		dnaStashFrom = 25;
		potions = 23;
		killedEnemies = 18;
		StartCoroutine(levelfinishedUI.showResultsGUI());
	}
	
	/// <summary>
	/// Both charging callbacks are dropped while either input-blocking flag is true.
	/// </summary>
	public void chargingJumpChanged(bool charging) {
		if (noInput || noInputButStillShowControls) return;
		characterBehaviour.chargingJumpChanged(charging);
	}
	
	public void chargingGlideChanged(bool charging) {
		if (noInput || noInputButStillShowControls) return;
		characterBehaviour.chargingGlideChanged(charging);
	}
	
	/// <summary>
	/// Runs only when the app goes to the background; nothing happens on resume.
	/// exitToMapWithoutCompleting makes the same pair of tracking calls.
	/// </summary>
	void OnApplicationPause(bool pauseStatus) {
		if (pauseStatus) {
			if (isRunningUnfinishedLevel) {
				H.trackLifeLossAverageQuit();
			}
			H.trackLevelStarts();
		}
	}
	


	void Update() {
		// Unity maps the Android back button to KeyCode.Escape.
		if (Input.GetKeyDown(KeyCode.Escape)) {
			gui.backButtonPressedAndroid();
		}
		
		updateMetersLeft();
	}
	
	/// <summary>
	/// Positions are taken relative to startPlacingLevelPartsAt. The player's x is clamped into
	/// 0..goal and divided by 5 world units per meter. With start 25, goal 525 and player 125, the
	/// goal is 500 and the player 100, so 400/5 = 80 meters are left. Without a goal, metersLeft
	/// keeps its last value.
	/// </summary>
	private void updateMetersLeft() {
		if (obstacleSpawner.goalInstance == null) {
			return;
		}
		float xPosOfGoal = obstacleSpawner.goalInstance.transform.position.x - startPlacingLevelPartsAt;
		float playerPosX = characterBehaviour.transform.position.x - startPlacingLevelPartsAt;
		playerPosX = Mathf.Clamp(playerPosX, 0, xPosOfGoal);
		float totalXToRace = xPosOfGoal - playerPosX;
		totalXToRace /= 5f; // make it into meters
		metersLeft = Mathf.RoundToInt(totalXToRace);
	}
	
	/// <summary>
	/// Sets the fraction of the course covered, clamped to 0..1. Using the numbers above, 100/500 =
	/// 0.2. Without a goal, it is 0.
	/// </summary>
	private void updateProgressDistance() {
		if (obstacleSpawner.goalInstance == null) {
			gui.distanceGUI.progressDistance = 0f;
			return;
		}
		float xPosOfGoal = obstacleSpawner.goalInstance.transform.position.x - startPlacingLevelPartsAt;
		float playerPosX = characterBehaviour.transform.position.x - startPlacingLevelPartsAt;
		gui.distanceGUI.progressDistance = Mathf.Clamp01(playerPosX / xPosOfGoal);
	}
	
	public void playerEnteredCheckpoint() {
		runningTimeSinceLastCheckpoint = 0f;
	}
	
	/// <summary>
	/// The hit, jump and glide handlers reach the character only when both input-blocking flags are
	/// false.
	/// </summary>
	public void hitButtonPressed() {
		if (!noInput && !noInputButStillShowControls) {
			characterBehaviour.hit();
		}
	}
	
	public void jumpButtonPressed() {
		if (!noInput && !noInputButStillShowControls) {
			characterBehaviour.jump();
		}
	}
	
	public void glideButtonPressed() {
		if (!noInput && !noInputButStillShowControls) {
			characterBehaviour.glide();
		}
	}
	
	/// <summary>
	/// Hides the killer's level part unless its layer is set in the character's whatIsGround mask.
	/// A part on layer 8 is tested against bit 256, and ground parts stay active.
	/// </summary>
	private void disableParentOfKiller(Transform parentOfKiller) {
		if ( (characterBehaviour.whatIsGround.value & 1 << parentOfKiller.gameObject.layer) == 0)  {
			parentOfKiller.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Callers yield on this, so they continue only after the state change, both idle triggers and
	/// the frames between them have passed.
	/// </summary>
	public IEnumerator setPlayerIdle() {
		yield return null;
		characterBehaviour.currentState = CharacterBehaviour.PlayerState.Idle;
		characterBehaviour.currentState = CharacterBehaviour.PlayerState.Idle;
		yield return null;
		characterBehaviour.anim.SetTrigger(GlobalStates.triggerIdleString);
		// because it falls otherwise
		yield return null;
		characterBehaviour.anim.SetTrigger(GlobalStates.triggerIdleString);
		// because it falls otherwise
		yield return null;
	}
	
	/// <summary>
	/// Saves the count before noLivesLeftRoutine drops every potion; resetPotionsAfterDrop restores
	/// it when the player is revived.
	/// </summary>
	private void setPotionsBeforeDrop() {
		tmpPotionsBeforeDrop = potions;
	}
	
	private void resetPotionsAfterDrop() {
		potions = tmpPotionsBeforeDrop;
		gui.setPotionsLabelTo(tmpPotionsBeforeDrop);
	}
	
	/// <summary>
	/// Revive after the last life is lost. It resets the killer's part and camera, brings the
	/// tossed items back to the player and refills a life. Only then does it teleport the player
	/// and resume running. Input is enabled last, after spawning is switched back on.
	/// </summary>
	private IEnumerator refillLifeAndContinueSequence() {
		Transform parentOfKiller = cleanUpAfterLifeLossAndReturnKiller(lastKiller);
		// The respawn x is the first object of the killer's sequence, minus the current
		// spawner-to-player gap, minus 2. With the first object at 300, the spawner at 320 and the
		// player at 280, this gives 300 - 40 - 2 = 258. It uses the player's x before the
		// teleport, so it is computed here.
		Transform firstObjectInKillerSequence = obstacleSpawner.getFirstInSequence(parentOfKiller.gameObject);
		obstacleSpawner.disableLevelPartsBehindPlayer(10f);
		// Teleport copy down and join it there
		Vector3 newPlayerPos = new Vector3( 
		                                   firstObjectInKillerSequence.position.x - (obstacleSpawner.transform.position.x - characterBehaviour.transform.position.x) - 2f, 
		                                   playerStartPosition.y,
		                                   playerStartPosition.z );
		
		disableParentOfKiller(parentOfKiller);
		
		obstacleSpawner.resetPartsForLifeLoss(parentOfKiller.gameObject);
		
		cameraController.clearOffsetInstantBecauseDeath();
		
		foreach (Transform tChild in lostItems.transform) {
			// tossUpPrefab put these items on EnemyPassingLayer. Moving them to the collectable
			// layer, together with isAbleToTakeCollectablesEvenIfIdle, lets the idle player
			// collect them again.
			tChild.gameObject.layer = CollectableRigidLayer;
		}
		
		MasterAudio.PlaySoundAndForget(GlobalStates.sound_gotLife);
		if (characterBehaviour.transform.position.y < 1f) {
			characterBehaviour.transform.position = new Vector3(characterBehaviour.transform.position.x, 1.4f, characterBehaviour.transform.position.z);
		}
		H.vibrate();
		characterBehaviour.anim.SetTrigger(GlobalStates.getUpAndJumpString);
		yield return new WaitForSeconds(0.8f);
		
		characterBehaviour.isAbleToTakeCollectablesEvenIfIdle = true;
		
		// spawn lost items at player, shoot them away and animate their way back
		float timePassed = 0f;
		// Each frame, the items move from their current position toward a point 2.5 right of and
		// 3.5 above the animator transform, with t = timePassed/1.5. Because the start point moves
		// with them, they ease in rather than moving linearly. The loop after this snaps them
		// exactly onto the target.
		while (timePassed < 1.5f) {
			foreach (Transform tChild in lostItems.transform) {
				Vector3 from = tChild.position;
				Vector3 to = new Vector3(characterAnimatorTransform.position.x + 2.5f, characterAnimatorTransform.position.y + 3.5f, tChild.position.z);
				tChild.position = Vector3.Lerp(from, to, timePassed/1.5f);
			}
			timePassed += Time.deltaTime;
			yield return null;
		}
		
		foreach (Transform tChild in lostItems.transform) {
			tChild.position = new Vector3(characterAnimatorTransform.position.x + 2.5f, characterAnimatorTransform.position.y + 3.5f, tChild.position.z);
		}
		yield return null;
		// Restores the potion count that was dropped, so the revived player keeps the potions
		// collected before the death.
		resetPotionsAfterDrop();
		yield return null;
		lifeManager.refillALife ();
		yield return new WaitForSeconds(0.5f);
		characterBehaviour.changeLayerToNormalCharIfNeeded(); // glide layer control
		// The teleport happens only after the item animation and the life refill, using the
		// position computed before the player moved.
		characterBehaviour.transform.position = newPlayerPos; // tele copy down
		yield return StartCoroutine(setPlayerIdle());
		cameraController.followPlayer = true;
		
		// due to flipping and to avoid that you're in the ground when you start running again we wait a bit
		yield return new WaitForSeconds(1f);
		
		// Running resumes before the powerup timer reset, the checkpoint timer reset and spawning.
		// Input is enabled after all three.
		characterBehaviour.currentState = CharacterBehaviour.PlayerState.Running;
		resetPowerUpAfterLifeLoss();
		
		runningTimeSinceLastCheckpoint = 0f;
		obstacleSpawner.disableLevelParts();
		Settings.get().SPAWN_ITEMS = true;
		setNoInput(false);
		
		MasterAudio.FadeAllPlaylistsToVolume(1f, 1f);
		H.RampUpAccentMainLevelMusic(3f);
		characterBehaviour.isAbleToTakeCollectablesEvenIfIdle = false;
		
		yield return new WaitForSeconds(0.5f);
	}
	
	/// <summary>
	/// Queries the Parse Level class for the first row whose levelNumber matches the current level.
	/// The delegate stores its task in inTask so the result can be read after the call. If the task
	/// did not complete or found no row, the level stays as it was. Otherwise the level is rebuilt
	/// from the row, stored in MapBridge and loaded by the spawner.
	/// </summary>
	public IEnumerator forceReloadLevelFromServer() {
		DRANERIXLevel currentLevel = MapBridge.get().currentLevel;
		yield return null;
		Task inTask = null;
		yield return StartCoroutine (H.callParseFunction (delegate(System.Threading.CancellationToken tok) {
			var query = ParseObject.GetQuery ("Level").WhereEqualTo ("levelNumber", currentLevel.levelNumber);
			var theTask = query.FirstOrDefaultAsync (tok);
			inTask = theTask;
			return theTask;
		}, 5f, 20f));
		Task<ParseObject> levelObject = (Task<ParseObject>)inTask;
		if (!H.isTaskCompleted(levelObject) || levelObject.Result == null) {
			yield break;
		}
		currentLevel = DRANERIXLevel.initFromParseLevel (levelObject.Result);
		MapBridge.get().currentLevel = currentLevel;
		obstacleSpawner.loadDRANERIXLevel(MapBridge.get().currentLevel);
		yield return null;
	}

	/// <summary>
	/// Full restart with all lives refilled. In testingNewLevel mode, only the player is moved back
	/// to the start. isRestarting blocks life losses until the last step. dontCountTimePassed holds
	/// the timers from the first reset until running starts.
	/// </summary>
	private IEnumerator restartLevelSequence() {
		if (FirstRunningScriptLevelScene.testingNewLevel) {
			characterBehaviour.transform.position = playerStartPosition;
			yield break;		
		}
		isRunningUnfinishedLevel = true;
		H.addToLevelStarts();
		
		isRestarting = true;
		gui.storeSkipButton.SetActive(false);
		GA_Queue.ForceSubmit();
		H.DuckMainLevelMusic (2f);
		gui.continueWindowController.resetAdsLeftToWatch();
		
		// Players are set idle before the distance display and colliders are reset.
		yield return StartCoroutine(setPlayerIdle());
		
		distanceLeftController.reset();
		groundBlock.resetBoxColliders();


		cameraController.resetCameraHeight();
		cameraController.isAtLevelEnding = false;
		cameraController.customOrthoSize = false;
		
		// clear characters active temporary powerups effect
		yield return StartCoroutine(characterBehaviour.cancelActivePowerupAndDestroy());
		purchasedPowerUpDropped = null;
		// Counts are reset here and again after the powerups panel, so running starts from zero
		// even if something was counted while the panel was shown.
		resetCountedDataForThisLevel();
		dontCountTimePassed = true;
		lifeManager.resetAllLives();
		gui.setPotionsLabelTo(0);
		MasterAudio.MasterVolumeLevel = 1f;
		
		
		characterBehaviour.changeLayerToNormalCharIfNeeded();
		if (Tools.instance.forceSpecificLevelReloadFromServer) {
			yield return StartCoroutine(forceReloadLevelFromServer());
		}
		parallaxFront.SetActive(true);
		yield return null;
		MasterAudio.FadeAllPlaylistsToVolume (0.5f, 1f);
		MasterAudio.FadeAllPlaylistsToVolume (1f, 1f);
		yield return new WaitForSeconds (0.5f);
		obstacleSpawner.disableLevelPartsBehindPlayer(10f);
		yield return null;
		characterBehaviour.transform.position = playerStartPosition;
		// Moves this controller's own object back to the world origin.
		transform.position = new Vector3(0f, 0f, 0f);
		cameraController.clearOffsetInstantBecauseDeath();
		yield return null;
		cameraController.followPlayer = true;
		yield return new WaitForSeconds(0.7f);
		
		// Unity's Destroy takes effect at the end of the frame, so childCount stays the same
		// during each loop and every child is removed. The ending is spawned again afterwards,
		// because its chest and fluffies lived under tempObjects.
		for (int i = 0; i < tempObjects.transform.childCount; i++) {
			GameObject go = tempObjects.transform.GetChild(i).gameObject;
			Destroy(go);
		}
		for (int i = 0; i < spawnedObjects.transform.childCount; i++) {
			GameObject go = spawnedObjects.transform.GetChild(i).gameObject;
			Destroy(go);
		}
		for (int i = 0; i < lostItems.transform.childCount; i++) {
			GameObject go = lostItems.transform.GetChild(i).gameObject;
			Destroy(go);
		}
		yield return StartCoroutine(spawnLevelEnding());
		obstacleSpawner.disableLevelParts();
		obstacleSpawner.restartLevel();
		yield return new WaitForSeconds(0.3f);
		// The panel shows once the ninja stands at the start again, so a bought powerup drops ahead
		// of him there.
		yield return StartCoroutine(gui.showAndCompletePowerupsGUI(true));
		// After a powerup is dropped from the panel, the run waits 2 more seconds before starting.
		if (gui.justDroppedPowerup) {
			yield return new WaitForSeconds(2f);
		}
		
		resetCountedDataForThisLevel();
		characterBehaviour.anim.SetBool(GlobalStates.setRunningString, true);
		yield return null;
		characterBehaviour.currentState = CharacterBehaviour.PlayerState.Running;
		characterBehaviour.jumpCount = 0;
		dontCountTimePassed = false;
		Settings.get().SPAWN_ITEMS = true;
		H.RampUpAccentMainLevelMusic(3f);
		setNoInput(false);
		isRestarting = false;
		distanceLeftController.showStartMetersLeft();
		fpsCounter.clearBenchMark();
	}

	/// <summary>
	/// Zeroes this run's counts, bonuses and keys, and hides the key icons. It ends by taking the
	/// DNA dropped by enemies back out of the stash.
	/// </summary>
	private void resetCountedDataForThisLevel() {
		potions = 0;
		gui.setPotionsLabelTo(potions);
		
		if (!FirstRunningScriptLevelScene.testingNewLevel) {
			// we know exactly how many possible fluffies there are
			fluffiesLeft = MapBridge.get().getCurrentLevel().fluffiesToSave.Length;
		} else {
			// we don't know this yet so set it to 3 fluffies (the max)
			fluffiesLeft = 3;
		}
		killedEnemies = 0;
		calculatedScore = 0;
		characterBehaviour.ninjaBonusTotal = 0;
		timePassedForBonus = 0f;
		runningTimeSinceLastCheckpoint = 0f;
		characterBehaviour.timeBonusTotal = 0;
		lastDeathXForTimeBonus = 0f;
		characterBehaviour.ninjaScoreGUI.resetTotalNinjaScore();
		characterBehaviour.jumpCount = 0;
		hasSilverKey = false;
		gui.setSilverKeyVisible(false);
		hasChestKey = false;
		gui.setKeyVisible(false);
		removeDNAFromEnemiesFromStash();
	}
	
	/// <summary>
	/// First start of the level. It resets counts and spawns the ending. It then shows the level
	/// with the camera zoomed in to 0.7 of its current orthographic size, instantly for two frames;
	/// a size of 10 becomes 7. It fades in and shows the powerups panel, places the player at the
	/// start and starts running. The zoom is released 0.5 s later, and input is enabled only at the
	/// end.
	/// </summary>
	private IEnumerator startGameSequence() {
		if (!FirstRunningScriptLevelScene.testingNewLevel) {
			MapController.lastLevelAttempted = MapBridge.get().getCurrentLevel().levelNumber;
		}
		if (Tools.instance.forceSpecificLevelReloadFromServer) {
			yield return StartCoroutine(forceReloadLevelFromServer());
		}
		
		isRunningUnfinishedLevel = true;
		UserData.Instance.resetDNAFromEnemies();
		resetCountedDataForThisLevel();
		gui.continueWindowController.resetAdsLeftToWatch();
		gui.setDNALabelToStash();
		cameraController.followPlayer = false;
		
		
		yield return null; // wait one frame to check picked up inputInfo settings
		yield return StartCoroutine(spawnLevelEnding());
		yield return null; // let level parts load first
		
		MasterAudio.MasterVolumeLevel = 1f;
		cameraController.instantMoveAndScale = true;
		cameraController.followPlayer = true;
	
		yield return null; // wait one frame
		cameraController.customOrthoSize = true;
		cameraController.customTargetOrtho = cameraController.camera.orthographicSize * 0.7f;
		yield return null;
		yield return null;
		cameraController.instantMoveAndScale = false;
		
		H.trackStartupProcess("007", 0);
		H.trackStartupProcess("015", 1);
		H.addToLevelStarts();
		gui.hideLargeLoadingWindow();
		yield return StartCoroutine(LoadingUI.Instance.fadeController.fadeToGame(1f));
		yield return StartCoroutine(gui.showAndCompletePowerupsGUI(true));
		
		// The player is placed at the start only after the panel closes.
		characterBehaviour.transform.position = playerStartPosition;
		
		characterBehaviour.currentState = CharacterBehaviour.PlayerState.Running;
		Settings.get().SPAWN_ITEMS = true;
		
		yield return new WaitForSeconds(0.5f);
		cameraController.customOrthoSize = false;
		H.RampUpAccentMainLevelMusic(3f);
		setNoInput(false);
		distanceLeftController.showStartMetersLeft();
		hasStartedGameSequence = true;
		
	}
	/// <summary>
	/// Clears the enemy-DNA counter without subtracting it from the stash, so DNA from enemies is
	/// kept once the goal is reached. It then ends the run and starts levelEnded.
	/// </summary>
	public void enteredGoal(CheckpointGoalBehaviour cgb) {
		H.trackStartupProcess("008", 0);
		if (fpsCounter != null) {
			fpsCounter.checkForFPSBenchMark();
		}
		UserData.Instance.resetDNAFromEnemies();
		isRunningUnfinishedLevel = false;
		H.trackLifeLossAverageEnteredGoal();
		obstacleSpawner.playerEnteredGoal(cgb);
		StartCoroutine(levelEnded());
	}
	
	/// <summary>
	/// Time is not counted while dead or losing a life, while idle outside a cart, or while
	/// dontCountTimePassed is set.
	/// </summary>
	private void checkIfShouldCountRunningCheckpoint() {
		if (characterBehaviour.isDeadOrLostLife()) {
			return;
		}
		
		if (!characterBehaviour.isInCart && characterBehaviour.currentState.Equals(CharacterBehaviour.PlayerState.Idle)) {
			return;
		}
		if (dontCountTimePassed) {
			return;
		}
		runningTimeSinceLastCheckpoint += Time.deltaTime;
	}																					   
	
	/// <summary>
	/// Uses the same checks as the checkpoint timer, plus a death spot. After dying at x 400 and
	/// respawning at 350, the 50 units back to 400 are not counted. The first step at or past 400
	/// clears the spot and counts from then on.
	/// </summary>
	private void checkIfShouldCountTimePassedForBonus() {
		if (characterBehaviour.isDeadOrLostLife()) {
			return;
		}
		
		if (!characterBehaviour.isInCart && H.enumEquals(characterBehaviour.currentState, CharacterBehaviour.PlayerState.Idle)) {
			return;
		}
		if (dontCountTimePassed) {
			return;
		}
		if (lastDeathXForTimeBonus > 0f) {
			if (lastDeathXForTimeBonus > characterBehaviour.transform.position.x) {
				return;
			}
		}
		if (lastDeathXForTimeBonus != 0f) {
			lastDeathXForTimeBonus = 0f; // stop counting time after passing deathspot
		}
		// if we get here after triggering the lastDeathXForTimeBonus=0, we continue to count because that reason is fullfilled
		timePassedForBonus += Time.deltaTime;
	}
	
	/// <summary>
	/// The allowance is kept in tenths of a second. A distanceGoal of 200 gives 900. A run of 60.0
	/// s subtracts 600, leaving 300. Runs over 90 s give 0, and the bonus never exceeds the
	/// allowance. Testing modes always get 0.
	/// </summary>
	private int calculateTimeBonus() {
		if (FirstRunningScriptLevelScene.isInSomeTestingMode()) {
			return 0;
		}
		int distanceGoal = MapBridge.get().currentLevel.distanceGoal;
		int timeAllowance = Mathf.RoundToInt(distanceGoal * 0.45f * 10);
		int timeBonus = timeAllowance - Mathf.RoundToInt(timePassedForBonus * 10);
		timeBonus = Mathf.Clamp(timeBonus, 0, timeAllowance);
		return timeBonus;
		// 0.45 secs per 1 m
	}
	
	/// <summary>
	/// Completes the level without the ending scene. The score has no time bonus. fluffiesLeft is
	/// set to 0, so all fluffies count as saved while stars stay at 1. The map flags are set before
	/// the stored result is changed, then it waits for the save and goes to the map.
	/// </summary>
	public IEnumerator finishLevelQuick () {
		Settings.get().SPAWN_ITEMS = false;
		setNoInput(true);
		cameraController.followPlayer = false;
		characterBehaviour.currentState = CharacterBehaviour.PlayerState.Idle;
		characterBehaviour.anim.SetBool(GlobalStates.setRunningString, false);

		

		int totalPossibleFluffies = MapBridge.get().getCurrentLevel().fluffiesToSave.Length;
		fluffiesLeft = 0;
		
		calculatedScore = potions * scorePotionMultiplier;
		calculatedScore += killedEnemies * scoreEnemiesMultiplier;
		calculatedScore += characterBehaviour.ninjaBonusTotal;
		calculatedScore = Mathf.Clamp(calculatedScore, 0, calculatedScore); // because its obscured so it might be lower than 0
		int starsEarned = 1;
		setMapStars(starsEarned);
		setMapFluffies(totalPossibleFluffies - fluffiesLeft);
		setMapCompleted();
		UserData.Instance.addOrChangeLevelResult(MapBridge.get().getCurrentLevel().levelNumber, calculatedScore, starsEarned, (totalPossibleFluffies - fluffiesLeft));
		yield return StartCoroutine(UserData.Instance.saveUserDataToServer(5f, 20f));
		continueAfterLevelCompleted();
	}
	
	/// <summary>
	/// Places the ending relative to the goal. The chest sits 36 units past it and is active only
	/// if the level has a gold key not yet taken. The chemical factory sits 11 past the chest, and
	/// the run-to x is 6 before it. Fluffies stand at chest x + 6, + 9, + 12. Without a goal,
	/// nothing is spawned and spawnedFluffies keeps its previous list.
	/// </summary>
	private IEnumerator spawnLevelEnding() {
		if (obstacleSpawner.goalInstance == null) {
			yield break;
		}

		float goalInstanceXPosition = obstacleSpawner.goalInstance.transform.position.x;
		GameObject goldChestInstance = (GameObject)Instantiate(goldChestPrefab);
		goldChestInstance.transform.parent = tempObjects.transform;
		chestBehaviour = goldChestInstance.GetComponent<ChestBehaviour>();
		goldChestInstance.transform.position = new Vector3(goalInstanceXPosition + 36f, chestBehaviour.yOffset, goldChestInstance.transform.position.z);
		
		bool hasTakenGoldKeyForThisLevel = UserData.Instance.hasTakenGoldKeyForLevel(MapBridge.get().currentLevel.levelNumber);
		bool thisLevelHasGoldKey = MapBridge.get().currentLevel.hasGoldKey;
		bool chestActive = (!hasTakenGoldKeyForThisLevel && thisLevelHasGoldKey);
		goldChestInstance.SetActive(chestActive);
		
		yield return null;
		chemicalFactory.transform.position = new Vector3(goldChestInstance.transform.position.x + 11f, chemicalFactory.position.y, chemicalFactory.position.z);
		
		runToXWhenLevelEnds = goldChestInstance.transform.position.x - 6f;
		
		int[] fluffiesToSave = MapBridge.get().getCurrentLevel().fluffiesToSave;
		int[] fluffiesToSavePotionsReq = MapBridge.get().getCurrentLevel().fluffiesToSavePotionsReq;
		
		
		spawnedFluffies = new List<FluffyBehaviour>();
		for (int i = 0; i < fluffiesToSave.Length; i++) {
			int fluffyID = fluffiesToSave[i];
			string pathToPrefab = "Fluffies/Fluffy" + fluffyID;
			GameObject fluffyPrefab = Resources.Load<GameObject>(pathToPrefab);
			// A fluffy whose prefab is not found under Resources is skipped. spawnedFluffies can
			// then hold fewer entries than the level lists, though the others keep their x slot by
			// index.
			if (fluffyPrefab == null) {
				continue;
			}
			Vector3 spawnFluffyAt = new Vector3(goldChestInstance.transform.position.x + 6f + 3 * i, 1.617158f, fluffyPrefab.transform.position.z);
			GameObject fluffy = (GameObject)Instantiate(fluffyPrefab, spawnFluffyAt, Quaternion.identity);
			fluffy.transform.parent = tempObjects.transform;
			fluffy.transform.localScale = new Vector3(1f, 1f, 1f);
			FluffyBehaviour fb = fluffy.GetComponent<FluffyBehaviour>();
			// The star object is parented to the fluffy and placed 0.1 lower in z than the
			// fluffy's spawn point.
			if (i > 0) { // Only show the star for 2nd and 3rd level star
				// we know which prefab but we need a reference later!
				spawnFluffyAt.z -= 0.1f;
				GameObject starToSky = (GameObject)Instantiate(Resources.Load<GameObject>("StarToSky"), spawnFluffyAt, Quaternion.identity);
				starToSky.transform.parent = fluffy.transform;
				fb.starToSky = starToSky.GetComponent<StarToSkyBehaviour>();
				
			}
			fb.fluffyID = fluffyID;
			fb.jumpRandomly = true;
			fb.jumpWhileHappy = true;
			fb.jumpChance = 5;
			// The requirement is read by the same index, so fluffiesToSavePotionsReq must be at
			// least as long as fluffiesToSave.
			fb.potionsReq = fluffiesToSavePotionsReq[i];
			
			fb.fluffyState = FluffyBehaviour.FluffyState.Sad;
			fb.switchFluffyState(false); // to spawn effects
			fb.showPotionsLeft(0f);
			fb.spawnHappyAndSadEffects();
			spawnedFluffies.Add(fb);
		}
	}
	
	/// <summary>
	/// After the save coroutine returns, the highscore reload and friends update are started
	/// without waiting, and the flag tells levelEnded it may show results.
	/// </summary>
	private IEnumerator saveGameInBackground() {
		backgroundSaveComplete = false;
		yield return StartCoroutine(UserData.Instance.saveUserDataToServer(10f, 10f));
		StartCoroutine(levelfinishedUI.forceLoadHighscoreLists());
		StartCoroutine(Tools.instance.updateFacebookFriendsLevelsCompleted());
		backgroundSaveComplete = true;
	}
	
	/// <summary>
	/// Goal sequence. It computes score, fluffies and stars while the player keeps running, then
	/// stops him at the chest. The result is stored and saved in the background. Then come the key
	/// and chest, then the potion handout to the fluffies. It waits for the save before the results
	/// screen. In testingNewLevel mode nothing happens.
	/// </summary>
	private IEnumerator levelEnded() {
		if (FirstRunningScriptLevelScene.testingNewLevel) {
			yield break;
		}
		H.trackLevelsCompleted();
		GA_Queue.ForceSubmit();
		MasterAudio.FadeAllPlaylistsToVolume(0.5f, 1f);
		H.DuckMainLevelMusic (2f);
		MasterAudio.PlaySoundAndForget(GlobalStates.sound_fireworks);
		
		MasterAudio.PlaySoundAndForget(GlobalStates.sound_star);
		MasterAudio.PlaySoundAndForget(GlobalStates.sound_fluffiesEnding);
		
		
		Settings.get().SPAWN_ITEMS = false;
		setNoInput(true);
		cameraController.customOrthoSize = true;
		cameraController.followPlayer = false;
		// Computed at the goal, so the time spent running on to the chest is not part of the
		// bonus.
		characterBehaviour.timeBonusTotal = calculateTimeBonus();
		
		
		yield return StartCoroutine(characterBehaviour.cancelActivePowerupAndDestroy());
		
		int totalPossibleFluffies = MapBridge.get().getCurrentLevel().fluffiesToSave.Length;
		// With 12 potions, 5 kills, a ninja bonus of 150 and a time bonus of 300, the score is 600
		// + 125 + 150 + 300 = 1175.
		calculatedScore = potions * scorePotionMultiplier;
		calculatedScore += killedEnemies * scoreEnemiesMultiplier;
		calculatedScore += characterBehaviour.ninjaBonusTotal;
		calculatedScore += characterBehaviour.timeBonusTotal;
		calculatedScore = Mathf.Clamp(calculatedScore, 0, calculatedScore); // because its obscured so it might be lower than 0
		lastCalculatedScore = calculatedScore;
		fluffiesLeft = totalPossibleFluffies;
		float potionsCollectedCopy = potions;
		
		// Fluffies are paid in order until one cannot be afforded, and later ones are not checked.
		// With requirements 5, 5, 10 and 12 potions, two are saved and 2 potions are left.
		// fluffiesLeft is then 1, giving 2 stars.
		for (int i = 0; i < spawnedFluffies.Count; i++) {
			if (spawnedFluffies[i].potionsReq <= potionsCollectedCopy) {
				potionsCollectedCopy -= spawnedFluffies[i].potionsReq;
				fluffiesLeft--;
			} else {
				break;
			}
		}
		// calcualte stars to recieve
		int starsEarned = 1;
		if (fluffiesLeft == 1) {
			starsEarned = 2;
		} else if (fluffiesLeft == 0) {
			starsEarned = 3;
		}
		starsEarnedThisLevel = starsEarned;
		H.trackLevelCollected("Potions", potions);
		H.trackLevelCollected("DNA", UserData.Instance.dnaStash);
		H.trackLevelCollected("SilverKey", hasSilverKey?1f:0f);
		H.trackLevelCollected("GoldKey", hasChestKey?1f:0f);
		H.trackLevelCollected("EnemiesKilled", killedEnemies);
		H.trackLevelCollected("Stars", starsEarned);
		H.trackLevelCollected("Score", calculatedScore);
		
		// Waits with no timeout until the still-running player reaches the point before the chest.
		while (characterBehaviour.transform.position.x < runToXWhenLevelEnds) {
			yield return null;
		}
		characterBehaviour.currentState = CharacterBehaviour.PlayerState.Idle;
		characterBehaviour.anim.SetBool(GlobalStates.setRunningString, false);
		parallaxFront.SetActive(false);
		yield return StartCoroutine(cameraController.lerpToLevelEnding(22f));
		
		// saveData to server BEFORE giving away fluffies to get accurate result
		if (!FirstRunningScriptLevelScene.testingNewLevel && !FirstRunningScriptLevelScene.testingParseLevel) {
			setMapStars(starsEarned);
			setMapFluffies(totalPossibleFluffies - fluffiesLeft);
			setMapCompleted();
			UserData.Instance.addOrChangeLevelResult(MapBridge.get().getCurrentLevel().levelNumber, calculatedScore, starsEarned, (totalPossibleFluffies - fluffiesLeft));
			// A silver key counts once per level. The amount and the map flag change only when the
			// level is not already listed.
			if (hasSilverKey && !H.oIntListContains(UserData.Instance.silverKeysForLevels, MapBridge.get().getCurrentLevel().levelNumber)) {
				UserData.Instance.silverKeysForLevels.Add(MapBridge.get().getCurrentLevel().levelNumber);
				UserData.Instance.silverKeysAmount++;
				MapController.justGainedSilverKey = true;
			}
			if (hasChestKey && !H.oIntListContains(UserData.Instance.goldKeysForLevels, MapBridge.get().getCurrentLevel().levelNumber)) {
				UserData.Instance.goldKeysForLevels.Add(MapBridge.get().getCurrentLevel().levelNumber);
			}
			StartCoroutine(saveGameInBackground()); // since we have this complex thing going on now, we cant wait for save to finish before giving keys
		}
		
		
		// The key is thrown from above the player toward 0.2 above the chest. It is removed and
		// the chest opened 1.5 s later. Then dnaInChest DNA pieces are thrown from the chest
		// toward the player's center, one every 0.05 s. Collectables stay takeable by the idle
		// player until the sequence ends.
		if (hasChestKey) {
      		yield return new WaitForSeconds(0.3f);
			
			characterBehaviour.isAbleToTakeCollectablesEvenIfIdle = true;
			gui.setKeyVisible(false);
			Vector3 spawnAt = new Vector3(characterBehaviour.transform.position.x + 1.366825f, characterBehaviour.transform.position.y + 2.5f, characterBehaviour.transform.position.z + 0.1f);
			spawnAt.z = keySolidPrefab.transform.position.z;
			Vector3 targetForKey = chestBehaviour.transform.position;
			targetForKey.y += 0.2f;
			targetForKey.z = keySolidPrefab.transform.position.z;
			Vector3 velocityToReachTarget = H.calculateBestThrowSpeed(spawnAt, targetForKey, 1.5f);
			
			GameObject tossUpInstance = (GameObject)Instantiate(keySolidPrefab, spawnAt, Quaternion.identity);
			tossUpInstance.gameObject.layer = EnemyPassingLayer; // spawn above player
			tossUpInstance.transform.parent = tempObjects.transform;
			tossUpInstance.rigidbody2D.gravityScale = 1f;
			tossUpInstance.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
			
			tossUpInstance.rigidbody2D.velocity = new Vector2(velocityToReachTarget.x, velocityToReachTarget.y);
			yield return new WaitForSeconds(1.5f);
			Destroy(tossUpInstance);
			chestBehaviour.open();
			
			
			spawnAt = chestBehaviour.transform.position;
			spawnAt.y += 0.2f;
			spawnAt.z = solidDNAPrefab.transform.position.z;
			velocityToReachTarget = H.calculateBestThrowSpeed(spawnAt, characterBehaviour.playerCenterTransform.position, 1.5f);

			for (int i = 0; i < MapBridge.get().getCurrentLevel().dnaInChest; i++) { // spawnerDNA
				tossUpInstance = (GameObject)Instantiate(solidDNAPrefab, spawnAt, Quaternion.identity);
				tossUpInstance.transform.parent = tempObjects.transform;
				tossUpInstance.transform.localScale = tossUpInstance.transform.localScale * 0.4f;
				tossUpInstance.transform.Rotate(Vector3.forward, UnityEngine.Random.Range(0f, 360f), Space.World);
				tossUpInstance.rigidbody2D.velocity = new Vector2(velocityToReachTarget.x, velocityToReachTarget.y);
				yield return new WaitForSeconds(0.05f);
			}
			yield return new WaitForSeconds(1.5f);
		}
		characterBehaviour.isAbleToTakeCollectablesEvenIfIdle = false;
		if (spawnedFluffies.Count > 0) {
			yield return new WaitForSeconds(1f);
		}
		
		int potionsBeforeGive = potions; // Used to select the "exact number" to show when all fluffies has been saved after runs
		
		for (int i = 0; i < spawnedFluffies.Count; i++) {
			
			// Each fluffy gets up to its requirement, one potion every 0.1 s, until the potions
			// run out. A fluffy that was not counted as saved above still receives whatever
			// remains. The count is put back to potionsBeforeGive afterwards.
			for (int pOfThis = 0; pOfThis < spawnedFluffies[i].potionsReq; pOfThis++) {
				if (potions > 0) {
					
					Vector3 spawnAt = new Vector3(characterBehaviour.transform.position.x + 1.366825f, characterBehaviour.transform.position.y + 3.5f, characterBehaviour.transform.position.z + 0.1f);
					spawnAt.z = potionSolidPrefab.transform.position.z;
					GameObject tossUpInstance = (GameObject)Instantiate(potionSolidPrefab, spawnAt, Quaternion.identity);
					tossUpInstance.transform.parent = tempObjects.transform;
					tossUpInstance.transform.localScale = tossUpInstance.transform.localScale * 0.6f;
					Vector3 targetFluffyPotion = new Vector3(spawnedFluffies[i].transform.position.x, spawnedFluffies[i].transform.position.y + 1.8f, spawnAt.z);
					Vector3 velocityToReachTarget = H.calculateBestThrowSpeed(spawnAt, targetFluffyPotion, 1.5f);
					tossUpInstance.rigidbody2D.velocity = new Vector2(velocityToReachTarget.x, velocityToReachTarget.y);
					potions--;
					gui.setPotionsLabelTo(potions);
					
					
					yield return new WaitForSeconds(0.1f);
				}
			}
			yield return new WaitForSeconds(0.8f);
		}
		yield return new WaitForSeconds(0.8f);
		for (int i = 0; i < spawnedFluffies.Count; i++) {
			// Each fluffy re-checks its mood once the thrown potions have had time to land.
			spawnedFluffies[i].checkIfStillSad();
		}
		
		if (fluffiesLeft > 0) {
			MasterAudio.StopAllOfSound(GlobalStates.sound_fluffiesEnding);
			MasterAudio.StopAllOfSound(GlobalStates.sound_fluffiesHappy);
			MasterAudio.PlaySoundAndForget (GlobalStates.sound_fluffieSad);
		}
		yield return new WaitForSeconds(2.5f);
		potions = potionsBeforeGive;
		
		if (!FirstRunningScriptLevelScene.testingNewLevel && !FirstRunningScriptLevelScene.testingParseLevel) {
			// The loading window appears only if the background save has not finished; the wait
			// has no timeout.
			if (!backgroundSaveComplete) {
				LoadingUI.Instance.showLoadingWindow("Please wait, saving game...");
			}
			while (!backgroundSaveComplete) {
				yield return null;
			}
			LoadingUI.Instance.hideLoadingWindowSmall();
			StartCoroutine(levelfinishedUI.showResultsGUI());
		} else {
			StartCoroutine(levelfinishedUI.showResultsGUI());
		}
		hasChestKey = false;
	}
	
	public void refillLifeAndContinue() {
		StartCoroutine(refillLifeAndContinueSequence());
	}
	
	public void continueAfterLevelCompleted() {
		loadLevelSelectScreen();
	}
	
	/// <summary>
	/// Same restart as restartLevel, preceded by the ad manager's check.
	/// </summary>
	public void dieAndRestart() {
		adManager.maybeShowAnAdHere();
		StartCoroutine(restartLevelSequence());
	}
	
	public void restartLevel() {
		StartCoroutine(restartLevelSequence());
	}
	
	public void loadLevelSelectScreen() {
		StartCoroutine(loadLevelSelectScreenRoutine());
	}

	/// <summary>
	/// Does nothing in either testing mode. Otherwise it shows the loading window, fades all music
	/// over 1 s and loads MapScene.
	/// </summary>
	IEnumerator loadLevelSelectScreenRoutine() {
		if  (!FirstRunningScriptLevelScene.testingParseLevel && !FirstRunningScriptLevelScene.testingNewLevel){
			// switch to map screen
			gui.showLargeLoadingWindow();
			yield return null;
			MasterAudio.FadeAllPlaylistsToVolume (0f, 1f);
			yield return new WaitForSeconds(1f);
			H.loadLevel ("MapScene");
		}
	}
	/// <summary>
	/// Advances the current level number and reloads LevelScene directly.
	/// </summary>
	public void loadNextLevel() {
		MapBridge.get().currentLevelNumber++;
    	Application.LoadLevel("LevelScene");
	}
	
	/// <summary>
	/// Records the stash value before adding, for dnaStashFrom.
	/// </summary>
	private void saveDNAForThisLevel(int numberOfDNA) {
		dnaStashFrom = UserData.Instance.dnaStash;
		UserData.Instance.dnaStash += numberOfDNA;
	}
	
	/// <summary>
	/// Subtracting and re-adding 1 reads the result for the current level number. With no stored
	/// result, all stars count as new; otherwise only the improvement does, so having 1 and earning
	/// 3 gives 2. When there is no improvement, the field is left unchanged. This must run before
	/// addOrChangeLevelResult, which replaces the stored result.
	/// </summary>
	private void setMapStars(int numberOfStars) {
		int currentLevel = MapBridge.get().currentLevelNumber - 1; // 1 hardcoded level so 1-1
		LevelResult levelResult = UserData.Instance.getLevelResult(currentLevel + 1);
		if (levelResult == null) {
			MapController.justGainedNumberOfStars = numberOfStars;
		} else if (levelResult.levelStars < numberOfStars) {
			MapController.justGainedNumberOfStars = numberOfStars - levelResult.levelStars;
		}
	}
	
	/// <summary>
	/// Same rule as setMapStars, for saved fluffies. It must also run before the stored result is
	/// replaced.
	/// </summary>
	private void setMapFluffies(int numberOfFluffies) {
		int currentLevel = MapBridge.get().currentLevelNumber - 1; // 1 hardcoded level so 1-1
		LevelResult levelResult = UserData.Instance.getLevelResult(currentLevel + 1);
		if (levelResult == null) {
			MapController.justGainedNumberOfFluffies = numberOfFluffies;
		} else if (levelResult.levelFluffiesSaved < numberOfFluffies) {
			MapController.justGainedNumberOfFluffies = numberOfFluffies - levelResult.levelFluffiesSaved;
		}
	}
	
	/// <summary>
	/// A new level counts as unlocked when the current level has no stored result yet, or has an
	/// uncompleted result numbered above 10000.
	/// </summary>
	private void setMapCompleted() {
		MapController.completedLastLevel = true;
		UserData.Instance.lastCompletedLevel = MapBridge.get().currentLevelNumber;
		LevelResult newLevelResultIn10000Area = UserData.Instance.getLevelResult(MapBridge.get().currentLevelNumber);
		if (newLevelResultIn10000Area == null || (newLevelResultIn10000Area.levelNumber > 10000 && !newLevelResultIn10000Area.completed)) {
			MapController.hasJustUnlockedNewLevel = true;
		}
	}
	
	/// <summary>
	/// Waits one frame before counting the potion and updating the label.
	/// </summary>
	public IEnumerator incrementPotions() {
		yield return null;
		potions++;
		gui.setPotionsLabelTo(potions);
	}
	
	/// <summary>
	/// Subtracts the DNA dropped by enemies this run and clamps at 0, so a stash of 5 with 8 from
	/// enemies becomes 0. Then the counter and label are reset.
	/// </summary>
	public void removeDNAFromEnemiesFromStash() { // call when restart, exit etc
		if (UserData.Instance.dnaFromEnemies == 0) {
			return;
		}
		UserData.Instance.dnaStash -= UserData.Instance.dnaFromEnemies;
		if (UserData.Instance.dnaStash < 0) {
			UserData.Instance.dnaStash = 0;
		}
		UserData.Instance.resetDNAFromEnemies();
		gui.setDNALabelToStash();
	}
	
	/// <summary>
	/// Dispatches on the collectable's type, and each collectable is destroyed 2 s after pickup.
	/// DNA from enemies is also counted separately, so it can be taken back on restart or exit.
	/// Each key's tutorial and pickup sound play here only once, tracked by an ObscuredPrefs flag.
	/// </summary>
	public void gotCollectable(CollectableBehaviour collectable) {
		if (collectable is PotionBehaviour) {
			StartCoroutine(incrementPotions());
			StartCoroutine(destroyCollectableInSeconds(collectable, 2f));
		} else if (collectable is DNABehaviour) {
			if (collectable.comingFromEnemy) {
				UserData.Instance.addToDNAFromEnemies(1);
			}
			incrementDNA();
			StartCoroutine(destroyCollectableInSeconds(collectable, 2f));
		} else if (collectable is ChestKeyBehaviour) {
			bool tutorialShown = ObscuredPrefs.GetBool("firstGoldKey", false);
			if (!tutorialShown) {
				if (goldKeyTutorial != null) {
					gui.showTutorialForSprite(goldKeyTutorial);
				}
				ObscuredPrefs.SetBool("firstGoldKey", true);
				if (collectable.pickupSoundName != null && collectable.pickupSoundName.Length > 0) {
					MasterAudio.PlaySoundAndForget(collectable.pickupSoundName);
				}
			}
			gotChestKey();
			StartCoroutine(destroyCollectableInSeconds(collectable, 2f));
		} else if (collectable is SilverKeyBehaviour) {
			bool tutorialShown = ObscuredPrefs.GetBool("firstSilverKey", false);
			if (!tutorialShown) {
				if (silverKeyTutorial != null) {
					gui.showTutorialForSprite(silverKeyTutorial);
				}
				ObscuredPrefs.SetBool("firstSilverKey", true);
				if (collectable.pickupSoundName != null && collectable.pickupSoundName.Length > 0) {
					MasterAudio.PlaySoundAndForget(collectable.pickupSoundName);
				}
			}
			gotSilverKey();
			StartCoroutine(destroyCollectableInSeconds(collectable, 2f));
		} else if (collectable is NinjaCoinBehaviour) {
			gotNinjaCoin();
			StartCoroutine(destroyCollectableInSeconds(collectable, 2f));
		}
	}
	
	private IEnumerator destroyCollectableInSeconds(CollectableBehaviour collectable, float seconds) {
		yield return new WaitForSeconds(seconds);
		// Unity's overloaded null check also matches destroyed objects, so a collectable destroyed
		// in the meantime is skipped.
		if (collectable != null && collectable.gameObject != null) {
			Destroy(collectable.gameObject);
		}
	}
	
	public void incrementPotionsWithNumber(int num) {
		potions += num;
		gui.setPotionsLabelTo(potions);
	}
	
	public void incrementDNA() {
		UserData.Instance.dnaStash++;
		gui.setDNALabelToStash();
	}
	
	public void gotSilverKey() {
		H.vibrate();
		hasSilverKey = true;
		gui.setSilverKeyVisible(true);
		addFloatingMessage(GlobalStates.SilverKeyFoundString, FloatingMessageManager.FloatingMessageType.Bonus, 1f);
	}
	
	public void gotChestKey() {
		H.vibrate();
		hasChestKey = true;
		gui.setKeyVisible(true);
		addFloatingMessage(GlobalStates.ChestKeyFoundString, FloatingMessageManager.FloatingMessageType.Bonus, 1f);
	}
	
	/// <summary>
	/// Adds (combo + 1) times the base amount to the total, while the GUI is given only the base
	/// amount. Combo 2 with a base of 10 adds 30.
	/// </summary>
	public void gotNinjaCoin() {
		int scoreTmp = (characterBehaviour.combo+1) * characterBehaviour.bonusCoinBaseAmount;
		characterBehaviour.ninjaBonusTotal += scoreTmp;
		characterBehaviour.ninjaScoreGUI.pointsGained(characterBehaviour.bonusCoinBaseAmount);
	}
	
	public IEnumerator incrementDNAWithNumber(int num) {
		yield return null;
		UserData.Instance.dnaStash += num;
		gui.setDNALabelToStash();
	}
	
	/// <summary>
	/// Climbs while the node has at least three ancestors, which stops at the ancestor two levels
	/// below the root. For Root &gt; Container &gt; Part &gt; Child &gt; Killer, it returns Part.
	/// An object already at that depth or higher is returned unchanged.
	/// </summary>
	public Transform getLevelPartPrefabOfTransform(Transform ofThis) {
		Transform levelPartPrefab = ofThis;
		while (
		       levelPartPrefab.parent != null 
		       && levelPartPrefab.parent.parent != null 
		       && levelPartPrefab.parent.parent.parent != null)  {
			levelPartPrefab = levelPartPrefab.parent; // go up until we get the part of level prefab
		}
		return levelPartPrefab;
	}
	
	/// <summary>
	/// Resets the ground colliders and destroys loose DNA under spawnedObjects whose name equals
	/// GlobalStates.dnaSolidName. It returns the killer's level part for respawn placement.
	/// </summary>
	public Transform cleanUpAfterLifeLossAndReturnKiller(GameObject killer) {
		
		groundBlock.resetBoxColliders();
		Transform parentOfKiller = getLevelPartPrefabOfTransform(killer.transform);
		
		DNABehaviour[] dnaBehaviours = spawnedObjects.GetComponentsInChildren<DNABehaviour>();
		
		for (int i = 0; i < dnaBehaviours.Length; i++) {
			if (dnaBehaviours[i].name.Equals(GlobalStates.dnaSolidName)) {
				Destroy(dnaBehaviours[i].gameObject);
			}
		}
		return parentOfKiller;
	}
	
	/// <summary>
	/// Ignored during a restart. Otherwise it clears the combo and cart, and stops item spawning
	/// before the death coroutine runs.
	/// </summary>
	public void lostALife(GameObject killer) {
		if (isRestarting) {
			// this method should not kill us if already restarting!!
			return;
		}
		characterBehaviour.combo = 0;
		characterBehaviour.ninjaScoreGUI.lostALife();
		if (characterBehaviour.isInCart) {
			characterBehaviour.exitedCart();
		}
		characterBehaviour.lastCart = null;
		gui.storeSkipButton.SetActive(false);
		Settings.get().SPAWN_ITEMS = false;
		StartCoroutine(lostALifeCoroutine(killer));
	}
	
	/// <summary>
	/// Deactivates every spawned child whose x is more than 1 unit before the goal. It needs a goal
	/// instance.
	/// </summary>
	private void disableSpawnedLevelpartsInFront() {
		float xPosOfGoal = obstacleSpawner.goalInstance.transform.position.x - 1f;
		for (int i = 0; i < spawnedObjects.transform.childCount; i++) {
			Transform child = spawnedObjects.transform.GetChild(i);
			if (child.position.x < xPosOfGoal) {
				if (child.gameObject != null) {
					child.gameObject.SetActive(false);
				}
			} 
		}
	}
	
	/// <summary>
	/// Respawn after a life loss. After 3 s, it moves the player in front of the killer's sequence
	/// using the same formula as the revive. The level parts are reset 1 s later. The completion
	/// flag is what lostALifeCoroutine waits for.
	/// </summary>
	private IEnumerator resetAndStartoverAfterLifeLoss() {
		hasCompletedRestartAfterLifelossRoutine = false;
		yield return new WaitForSeconds(3f);
		Transform parentOfKiller = cleanUpAfterLifeLossAndReturnKiller(lastKiller);
		Transform firstObjectInKillerSequence = obstacleSpawner.getFirstInSequence(parentOfKiller.gameObject);
		obstacleSpawner.disableLevelPartsBehindPlayer(10f); // dont use setInactiveRecursive - can be prefab
		
		// Teleport copy down and join it there
		Vector3 newPlayerPos = new Vector3( 
		                                   firstObjectInKillerSequence.position.x - (obstacleSpawner.transform.position.x - characterBehaviour.transform.position.x) - 2f, 
		                                   playerStartPosition.y,
		                                   playerStartPosition.z );
		characterBehaviour.changeLayerToNormalCharIfNeeded(); // if glide changed layer to ignore normal objects
		characterBehaviour.transform.position = newPlayerPos; // tele copy down
		cameraController.clearOffsetInstantBecauseDeath();
		yield return StartCoroutine(setPlayerIdle());
		cameraController.followPlayer = true;
		yield return new WaitForSeconds(1f);
		obstacleSpawner.disableLevelParts();
		obstacleSpawner.resetPartsForLifeLoss(parentOfKiller.gameObject);
		hasCompletedRestartAfterLifelossRoutine = true;
	}
	
	private IEnumerator lostALifeCoroutine(GameObject killer) {
		if (FirstRunningScriptLevelScene.testingNewLevel) {
			yield return new WaitForSeconds(4f); // components are destroyed in LifeManager from LifeBehaviour. They play animation for a sec
			characterBehaviour.transform.position = playerStartPosition;
			characterBehaviour.currentState = CharacterBehaviour.PlayerState.Running;
			yield break;		
		}
		// The death x and killer are recorded first, because the bonus timer and the respawn
		// routines read them.
		lastDeathXForTimeBonus = characterBehaviour.transform.position.x;
		lastKiller = killer;
		H.trackLifeLossInfo(characterBehaviour.playerCenterTransform.position.x);
		H.trackLifeLossXPos(characterBehaviour.playerCenterTransform.position.x, lifeManager.getLifesLeft());

		setNoInput(true);
		MasterAudio.FadeAllPlaylistsToVolume(0.5f, 1f);
		H.DuckMainLevelMusic (2f);

		
		// cheks if a powerup having time to play is active, then wasn't purchased. if its purchased and exists we will give a time reduction
		if (characterBehaviour.activePowerup != null && characterBehaviour.activePowerup.isPurchased) {
			purchasedPowerUpDropped = characterBehaviour.activePowerup;
			purchasedPowerUpDropped.killedAtX = characterBehaviour.transform.position.x;
			purchasedPowerUpDropped.dontCountDown = true;
			purchasedPowerUpDropped.seeIfShouldStartCouting = false;
		} else {
			purchasedPowerUpDropped = null;
			yield return StartCoroutine(characterBehaviour.cancelActivePowerupAndDestroy()); // also short powerups if died before pickup timeout
		}
		
		// reset all enemies
		EnemyBehaviour[] eb = spawnedObjects.GetComponentsInChildren<EnemyBehaviour>();
		for (int i = 0; i < eb.Length; i++) {
			eb[i].playerDied();
		}
		
		if (!characterBehaviour.infiniteLives) {
			lifeManager.playerLostALife();
		}
		if (characterBehaviour.isInCart) {
			cameraController.followPlayer = false; // since we've moved the camera with the cart
		}
		
		// At zero lives, noLivesLeftRoutine runs on its own and this coroutine ends. Otherwise the
		// respawn runs, and this waits at least 2 s and until it completes, then shows the
		// powerups panel and resumes running.
		if (lifeManager.getLifesLeft() < 1) {
			StartCoroutine(noLivesLeftRoutine());
		} else {
			MasterAudio.PlaySoundAndForget (GlobalStates.sound_lostLife);
			StartCoroutine(resetAndStartoverAfterLifeLoss());
			yield return new WaitForSeconds(2f);
			while (!hasCompletedRestartAfterLifelossRoutine) {
				yield return null;
			}
			yield return StartCoroutine(gui.showAndCompletePowerupsGUI(false));
			characterBehaviour.anim.SetBool(GlobalStates.setRunningString, true);
			yield return null;
			characterBehaviour.currentState = CharacterBehaviour.PlayerState.Running;
			Settings.get().SPAWN_ITEMS = true;
			resetPowerUpAfterLifeLoss();
			runningTimeSinceLastCheckpoint = 0f;
			MasterAudio.FadeAllPlaylistsToVolume(1f, 1f);
			H.RampUpAccentMainLevelMusic(3f);
			cameraController.followPlayer = true;
			setNoInput(false);
		}
	}
	
	private void resetPowerUpAfterLifeLoss() {
		// used to reset powerup after collecting it, but not using it before dying
		if (purchasedPowerUpDropped != null) {
			purchasedPowerUpDropped.resetTimer();
		}
	}
	
	/// <summary>
	/// Final death. It drops every potion and any keys as tossed items, saving the potion count
	/// first. Without a reached checkpoint, it restarts the level; otherwise it opens the revive
	/// window.
	/// </summary>
	private IEnumerator noLivesLeftRoutine() {
		MasterAudio.PlaySoundAndForget(GlobalStates.sound_dead);
		GA_Queue.ForceSubmit();
		GC.Collect();
		MasterAudio.MasterVolumeLevel = 0.4f;
		Settings.get().SPAWN_ITEMS = false;
		setNoInput(true);
		yield return null;
		
		// toss up all collectables
		Vector3 spawnStuffAt = characterBehaviour.transform.position;
		spawnStuffAt.x += 3f;
		spawnStuffAt.y += 4f;
		spawnStuffAt.z += 0.1f;
		
		setPotionsBeforeDrop();
		while (potions > 0) {
			tossUpPrefab(potionSolidPrefab, spawnStuffAt);
			potions--;
			gui.setPotionsLabelTo(potions);
		}
		if (hasChestKey) {
			tossUpPrefab(keySolidPrefab, spawnStuffAt);
			hasChestKey = false;
			gui.setKeyVisible(false);
		}
		if (hasSilverKey) {
			tossUpPrefab(silverKeySolidPrefab, spawnStuffAt);
			hasSilverKey = false;
			gui.setSilverKeyVisible(false);
		}
		
		yield return new WaitForSeconds(1.5f);
		if (obstacleSpawner.lastCheckpoint == null) {
			dieAndRestart();
			yield break;
		}
		// The free revive is offered on the first three final deaths. The stored counter goes 0,
		// 1, 2 and then stops at 3, so later windows do not offer it.
		int freeRevivesGiven = ObscuredPrefs.GetInt("giveFreeRevive", 0);
		bool offerFreeRevive = (freeRevivesGiven < 3);
		if (freeRevivesGiven < 3) {
			freeRevivesGiven++;
			ObscuredPrefs.SetInt("giveFreeRevive", freeRevivesGiven);
		}
		gui.showFillUpLifeWindow(offerFreeRevive);
		yield return null;
	}
	
	/// <summary>
	/// Throws the item with a random velocity, 0..10 in x and 5..15 in y, and a random whole-degree
	/// z rotation. It takes the prefab's z and is parented to lostItems.
	/// </summary>
	private void tossUpPrefab(GameObject prefab, Vector3 spawnAt, float scaleDownWith = 1f) {
		Vector2 velocityToReachTarget = new Vector2( UnityEngine.Random.Range(0f, 10f), UnityEngine.Random.Range(5f, 15f));
		spawnAt.z = prefab.transform.position.z;
		GameObject tossUpInstance = (GameObject)Instantiate(prefab, spawnAt, Quaternion.identity);
		tossUpInstance.gameObject.layer = EnemyPassingLayer; // spawn above player
		tossUpInstance.transform.localRotation = Quaternion.Euler(new Vector3(0f , 0f , UnityEngine.Random.Range(0, 360)));
		tossUpInstance.transform.localScale = tossUpInstance.transform.localScale * scaleDownWith;
		tossUpInstance.rigidbody2D.velocity = velocityToReachTarget;
		tossUpInstance.transform.parent = lostItems.transform;
	}
	
	/// <summary>
	/// Drops appear 3 right of and 5 above the enemy. A gold key drops only if the enemy carries
	/// one and the player has none. DNA pieces drop one per dnaToDrop, each marked as from an enemy
	/// and pulled to the player. Torque varies by ±20%, so a dnaTorque of 10 gives 8..12. dnaToDrop
	/// is consumed to 0, so a second call drops no DNA.
	/// </summary>
	public void killedEnemy(Transform enemyTransform) {
		Vector3 spawnAt = enemyTransform.position;
		killedEnemies++;
		spawnAt.x += 3f;
		spawnAt.y += 5f;
		MasterAudio.PlaySoundAndForget(GlobalStates.sound_enemyDeath);
		
		EnemyBehaviour eb = enemyTransform.GetComponent<EnemyBehaviour>();
		if (eb != null && eb.dropGoldKey && !hasChestKey) {
			spawnAt.z = keySolidPrefab.transform.position.z;
			GameObject goldKey = (GameObject)Instantiate(keySolidPrefab, spawnAt, Quaternion.identity);
			goldKey.transform.localRotation = Quaternion.Euler(new Vector3(0f , 0f , UnityEngine.Random.Range(0, 360)));
			goldKey.rigidbody2D.AddTorque(dnaTorque);
			goldKey.rigidbody2D.velocity = dnaVelocity;
			goldKey.transform.parent = spawnedObjects.transform;
			eb.dropGoldKey = false;
		}
		if (eb != null && eb.dnaToDrop > 0) {
			spawnAt.z = solidDNAPrefab.transform.position.z;
			H.trackDNADrop(eb.dnaToDrop);
			while (eb.dnaToDrop > 0) {
				GameObject dnaInstance = (GameObject)Instantiate(solidDNAPrefab, spawnAt, Quaternion.identity);
				dnaInstance.transform.localRotation = Quaternion.Euler(new Vector3(0f , 0f , UnityEngine.Random.Range(0, 360)));
				dnaInstance.rigidbody2D.AddTorque(dnaTorque + UnityEngine.Random.Range(-(dnaTorque*0.2f), dnaTorque*0.2f));
				dnaInstance.rigidbody2D.velocity = dnaVelocity;
				dnaInstance.transform.parent = spawnedObjects.transform;
				eb.dnaToDrop --;
				CollectableBehaviour cb = dnaInstance.GetComponent<CollectableBehaviour>();
				if (cb != null) {
					cb.comingFromEnemy = true;
					cb.suckToPlayer(characterBehaviour.playerCenterTransform, 1.3f);
				}
			}
		}
	}
	
	/// <summary>
	/// Sets the layer on the object and on all of its descendants, depth first. A null object is
	/// ignored.
	/// </summary>
	public void SetLayerRecursively(GameObject obj, int newLayer) {
		if (null == obj) {
			return;
		}
		obj.layer = newLayer;
		
		foreach (Transform child in obj.transform) {
			if (null == child) {
				continue;
			}
			SetLayerRecursively(child.gameObject, newLayer);
		}
	}
	
	/// <summary>
	/// Deactivates spawned children except those whose name ends with GlobalStates.stock and those
	/// on the super ground or checkpoint layers.
	/// </summary>
	public void retryActions() {
		
		for (int i = 0; i < spawnedObjects.transform.childCount; i++) {
			GameObject go = spawnedObjects.transform.GetChild(i).gameObject;
			if (!go.name.EndsWith(GlobalStates.stock) 
			    && go.layer != characterBehaviour.superGroundLayer 
			    && go.layer != CharacterBehaviour.CheckpointLayer) {
				go.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Enemy DNA is taken out of the stash before leaving, then the same tracking as pausing runs,
	/// and the map is loaded.
	/// </summary>
	public void exitToMapWithoutCompleting() {
		removeDNAFromEnemiesFromStash();
		if (isRunningUnfinishedLevel) {
			H.trackLifeLossAverageQuit();
		}
		H.trackLevelStarts();
		loadLevelSelectScreen();
	}
}
