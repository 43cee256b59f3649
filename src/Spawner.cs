/*
 * Builds a level from the current DRANERIXLevel layout and brings it into play as the spawner
 * moves right. Start waits for remote data, loads the layout, places the goal, builds every part
 * at once in a row along x, fills placeholders with collectables and hands out DNA to enemies.
 * Built parts wait in levelPartsInScene, and FixedUpdate moves each one into levelPartsSpawned
 * once the spawner's x reaches it. resetPartsForLifeLoss and restartLevel rebuild that queue,
 * while side coroutines tint the background and switch portal particles on near the camera.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Spawner : MonoBehaviour {

	public bool SPAWN_ITEMS_MIRROR;
	public bool hideLevelParts = true;

	[HideInInspector]
	public DRANERIXLevel currentDRANERIXLevel;

	public GameObject parentToSet;
	public GameObject goalPrefab;
	public GameObject ninjaCoinPrefab;
	public GameObject potionSolidPrefab, potionFloatingPrefab;
	public GameObject silverKeyPrefab, goldKeyPrefab;
	public GameObject dnaSolidPrefab, dnaFloatingPrefab;
	public GameObject AcidShieldPrefab, LighnShieldPrefab, FireShieldPrefab;
	public GameObject InfJumpsPrefab, FastRunPrefab, ExtraHeartPrefab, ItemMagnetPrefab, DamageShieldPrefab;
	public GameObject ThrowingStarsPrefab, SlowTimePrefab;
	public GameObject jumpEffectGameObject;
	public PowerupsData powerupsData;

	/// <summary>
	/// Width of the part being placed: its collider's x size, or 10 when the prefab has no
	/// collider.
	/// </summary>
	float widthOfPart;
	public LevelController levelController;
	public CameraController camController;
	public Light mLight;

	public SpriteRenderer[] backgroundMatRenderers;
	// stuff the spawner needs
	SmartPool smartPoolToSpawn;
	List<SmartPool> smartPoolPrefabs, smartPoolPrefabs1, smartPoolPrefabs2, smartPoolPrefabs3, smartPoolPrefabs4, smartPoolPrefabs5;
	List<GameObject> levelPrefabs, levelPrefabs1, levelPrefabs2, levelPrefabs3, levelPrefabs4, levelPrefabs5;
	/// <summary>
	/// World x positions that level parts must not cover; spawnGoalForLevel adds the goal's x, and
	/// the overlap test in spawnAllObjects adds 10 to each entry.
	/// </summary>
	List<float> dontSpawnHere;
	float longestLevelPartAndGameObject;
	/// <summary>
	/// Built parts not yet activated, in placement order; checkIfShouldActivateObjects only ever
	/// looks at the head.
	/// </summary>
	[HideInInspector] public Queue<LevelPartAndGameObject> levelPartsInScene;	
	/// <summary>
	/// Copy of the full built queue, used as the start state in restartLevel.
	/// </summary>
	Queue<LevelPartAndGameObject> levelPartsInSceneOriginal;
	Queue<LevelPart> manualLevelParts, manualLevelPartsOriginal;
	public LevelPart[] manualLevelPartsArray;

	/// <summary>
	/// Parts already activated, in activation order; resetPartsForLifeLoss replays them from the
	/// last checkpoint.
	/// </summary>
	List<LevelPartAndGameObject> levelPartsSpawned;
	public LevelPartAndGameObject[] levelPartsInSceneMirror, levelPartsSpawnedMirror; // these are just here to be easier to see in the inspector



    [HideInInspector]
    public GameObject goalInstance;
    public GameObject parallaxNormal, parallaxBorg;
    [HideInInspector]
    public GameObject parallaxObject;
	public GameObject lastCheckpoint;

	/// <summary>
	/// Static, so it is shared by every Spawner; it is false while a level is being built and true
	/// once the build has finished.
	/// </summary>
	public static bool hasSpawnedAllObjects = false;
	/// <summary>
	/// Width plus gap of the last part that advanced the x cursor; it is added to the cursor only
	/// when the next advancing part is placed.
	/// </summary>
	float lastPositivePartWidthAndMargin;

	/// <summary>
	/// Keeps the portal coroutine from starting a second time when spawnAllObjects runs again after
	/// a restart.
	/// </summary>
	bool hasStartedParticleEffectsCheck;
	ParticleSystem[] portalParticles;

	/// <summary>
	/// Waits until the remote data has loaded at least once, because the level layout and the drop
	/// ranges come from currentDRANERIXLevel.
	/// </summary>
	IEnumerator Start () {
		// The flag is cleared before the wait so that other code sees the level as unbuilt while
		// the remote data loads.
		hasSpawnedAllObjects = false;

		while (!Tools.hasLoadedDataFromParseFirstTime){
			yield return null;
		}
		loadDRANERIXLevel(MapBridge.get().currentLevel);
        


		// FixedUpdate activates nothing while this is false, so the parts built below stay in the
		// queue.
		Settings.get().SPAWN_ITEMS = false;
		levelPartsSpawned = new List<LevelPartAndGameObject>();
		// dontSpawnHere must exist before spawnGoalForLevel adds to it, and the goal must be
		// placed before spawnAllObjects so the overlap test sees the goal's x.
		dontSpawnHere = new List<float>();
		spawnGoalForLevel();
		spawnAllObjects();
		hasSpawnedAllObjects = true;

        if (MapBridge.get().currentLevel != null && MapBridge.get().currentLevel.isSpecialLevel){
            parallaxObject = parallaxBorg;
        }
        else{
            parallaxObject = parallaxNormal;
        }
        parallaxBorg.SetActive(false);
        parallaxNormal.SetActive(false);
        parallaxObject.SetActive(true);

        // Both lookups go by child name and need the chosen parallax object to have children named
        // ParallaxFront and ParallaxWayBack.
        levelController.parallaxFront = parallaxObject.transform.FindChild("ParallaxFront").gameObject;
        backgroundMatRenderers = parallaxObject.transform.FindChild("ParallaxWayBack").GetComponentsInChildren<SpriteRenderer>();

        mLight.color = currentDRANERIXLevel.lightColor;
        mLight.intensity = currentDRANERIXLevel.lightIntensity;
		StartCoroutine(changeColor(currentDRANERIXLevel.shaderColorForArea, currentDRANERIXLevel.shaderShiftForArea));

        Shader.WarmupAllShaders();
	}

	void FixedUpdate () {
		if (Settings.get().SPAWN_ITEMS){
			checkIfShouldActivateObjects();
		}
	}
	
	public void spawnGoalForLevel(){
		if (currentDRANERIXLevel.distanceGoal == 0){ // initial value of distance goal is 0, and it should not be possible to reach this level
			return;
		}
		// The goal sits 5 units per distance step past the level start; for example, a start of 0
		// and a distanceGoal of 100 put it at x = 500.
		goalInstance = (GameObject) Instantiate(goalPrefab, new Vector3(levelController.startPlacingLevelPartsAt + currentDRANERIXLevel.distanceGoal * 5, this.transform.position.y, goalPrefab.transform.position.z), Quaternion.identity);
		goalInstance.transform.parent = parentToSet.transform;
		CheckpointGoalBehaviour cgb = goalInstance.GetComponent<CheckpointGoalBehaviour>();
		cgb.distance = currentDRANERIXLevel.distanceGoal;
		// Marks the goal's x so that a level part cannot be placed across it.
		dontSpawnHere.Add(goalInstance.transform.position.x);
	}
	
	public void loadDRANERIXLevel(DRANERIXLevel dranerixLevel){
		currentDRANERIXLevel = dranerixLevel;
		// initCurrentLevel runs before the parts are copied, and loadManualLevelParts reads this
		// level's levelParts.
		currentDRANERIXLevel.initCurrentLevel();
		loadManualLevelParts();
	}
	public void playerEnteredCheckpoint(GameObject checkpoint){
		lastCheckpoint = checkpoint;
	}
	
	
	public void playerEnteredGoal(CheckpointGoalBehaviour cgb){
		cgb.enabled = false;
	}
	
	public GameObject getRandomLevelPart(float distance){
		return null;
	}
	
	public int getTotalDNAForLevel(){
		// Passing true makes inactive objects count too, so parts that are still hidden are
		// included in the total.
		return parentToSet.GetComponentsInChildren<BrainBehaviour>(true).Length;
	}
	
	public void loadManualLevelParts(){
		// The working queue is emptied by spawnAllObjects, so an untouched copy is kept for
		// restartLevel, plus an array copy in a public field.
		manualLevelParts = new Queue<LevelPart>(currentDRANERIXLevel.levelParts);
		manualLevelPartsOriginal = new Queue<LevelPart>(manualLevelParts);
		manualLevelPartsArray = new List<LevelPart>(manualLevelPartsOriginal).ToArray();
	}
	
	public void loadLevelParts(){
		levelPrefabs = new List<GameObject>();
		levelPrefabs1 = new List<GameObject>();
		levelPrefabs2 = new List<GameObject>();
		levelPrefabs3 = new List<GameObject>();
		levelPrefabs4 = new List<GameObject>();
		levelPrefabs5 = new List<GameObject>();
		
		// read all the level parts
		levelPrefabs = new List<GameObject>(Resources.LoadAll<GameObject>("LevelParts"));
		for (int i = 0; i < levelPrefabs.Count; i++){
			if (levelPrefabs[i].name.StartsWith("jumpBlocks_L1")){
				levelPrefabs1.Add(levelPrefabs[i]);
			}
			else if (levelPrefabs[i].name.StartsWith("jumpBlocks_L2")){
				levelPrefabs2.Add(levelPrefabs[i]);
			}
			else if (levelPrefabs[i].name.StartsWith("jumpBlocks_L3")){
				levelPrefabs3.Add(levelPrefabs[i]);
			}
			else if (levelPrefabs[i].name.StartsWith("jumpBlocks_L4")){
				levelPrefabs4.Add(levelPrefabs[i]);
			}
			else if (levelPrefabs[i].name.StartsWith("jumpBlocks_L5")){
				levelPrefabs5.Add(levelPrefabs[i]);
			}
		}
	}
	
	/// <summary>
	/// Builds every part in the queue at once. Each part is placed and then hidden, and
	/// checkIfShouldActivateObjects switches it on later. This does nothing if loadDRANERIXLevel has not
	/// run.
	/// </summary>
	void spawnAllObjects(){
		if (manualLevelParts == null){
			return;
		}
		levelPartsInScene = new Queue<LevelPartAndGameObject>();
		
		float currentPosX = levelController.startPlacingLevelPartsAt;
		lastPositivePartWidthAndMargin = 0;
		
		while (manualLevelParts.Count > 0){
			GameObject goToSpawn = null;

			LevelPart currentLevelPart = manualLevelParts.Dequeue();

            // The prefab is looked up by name under Resources; if it is missing, a warning is
            // logged and the part is skipped without moving the x cursor.
            string levelPartPath = "LevelParts/jumpBlocks_" + currentLevelPart.prefabEnding;
            goToSpawn = Resources.Load<GameObject>(levelPartPath);
            widthOfPart = 10; // default it to something so objects dont spawn on top of each other

			if (goToSpawn == null){
				Debug.LogWarning("Could not load prefab: " + levelPartPath);
			}
			else{

				GameObject prefabInstance = (GameObject)Instantiate(goToSpawn);	
				// The instance is shown or hidden according to hideLevelParts, and the root object
				// itself is kept active.
				H.SetActiveLevelPart(prefabInstance, !hideLevelParts);
				prefabInstance.SetActive(true);
                if (prefabInstance.collider != null){
                    widthOfPart = prefabInstance.collider.bounds.size.x;
				}
				bool advancesPosition = true;
				
				// distanceAfter sets the gap after this part. 0 uses the level's minimum obstacle
				// distance, n > 0 gives a gap of n-1, and n < 0 places the part at the cursor plus
				// (|n|-1) without moving the cursor.
				int distanceToNext = currentLevelPart.distanceAfter;
				
				float gapOrOffset = 0;
				float widthWithGap = 0;
				
				if (distanceToNext == 0){
					distanceToNext = currentDRANERIXLevel.minDistanceBetweenObstacles;
					gapOrOffset = distanceToNext;
					
					widthWithGap = widthOfPart + distanceToNext;
				}
				else if (distanceToNext > 0){
					advancesPosition = true;
					distanceToNext--;
					gapOrOffset = distanceToNext;
					widthWithGap = widthOfPart + distanceToNext;
				}
				else{
					advancesPosition = false;
					distanceToNext++;
					gapOrOffset = Mathf.Abs(distanceToNext);
					widthWithGap = gapOrOffset;
				}
				
				float xpos = 0;
				
				// For example, a part A of width 20 with distanceAfter 4 stores 23 here. A
				// following part with distanceAfter -3 goes at A.x + 2, and the next advancing
				// part goes at A.x + 23.
				if (advancesPosition){
					currentPosX += lastPositivePartWidthAndMargin;
					lastPositivePartWidthAndMargin = widthWithGap;
					
					xpos = currentPosX;
				}
				else{
					xpos = currentPosX + gapOrOffset;
				}

				// The world position is set before parenting, and assigning transform.parent keeps
				// that world position.
				prefabInstance.transform.localPosition = Vector3.zero;
				prefabInstance.transform.position = new Vector3(xpos, this.transform.position.y + currentLevelPart.yOffset, this.transform.position.z);
				prefabInstance.transform.parent = parentToSet.transform;

				bool hasOverlappingObstacles = false;
				for (int i = 0; i < dontSpawnHere.Count; i++){
					// A part overlaps when a marked x plus 10 lies inside its span; for example, a
					// goal at 500 gives 510, which a part at 505 with width 20 covers.
					if (xpos < (dontSpawnHere[i] + 10f) && xpos + widthOfPart > (dontSpawnHere[i] + 10f)){
						hasOverlappingObstacles = true;
					}
				}
				
				if (hasOverlappingObstacles){
					// break ends the whole loop, so this part and every part still left in the
					// queue are not built.
					Destroy(prefabInstance);
					break;
				}
				
				setCollectablesFromPlaceholders(prefabInstance, currentLevelPart);
				
				H.SetActiveLevelPart(prefabInstance, !hideLevelParts);
				prefabInstance.SetActive(true);
                // Inactive children are searched too, so a hidden checkpoint still marks the part.
                bool isCheckPoint = prefabInstance.GetComponentsInChildren<CheckpointBehaviour>(true).Length > 0;
				levelPartsInScene.Enqueue(new LevelPartAndGameObject(prefabInstance, isCheckPoint));
			}
		}
		
		// Runs after all parts exist, because it hands out DNA among every enemy under
		// parentToSet.
		setDNAAndGoldKeyDrops();
		
		levelPartsInSceneOriginal = new Queue<LevelPartAndGameObject>(levelPartsInScene);

		// The particle list is rebuilt on each build, so after a restart the coroutine reads the
		// new systems.
		Portal[] portals = parentToSet.GetComponentsInChildren<Portal>(true);
		List<ParticleSystem> allParticles = new List<ParticleSystem>();
		for (int i = 0; i < portals.Length; i++){
			allParticles.AddRange(portals[i].transform.GetComponentsInChildren<ParticleSystem>(true));
		}
		portalParticles = allParticles.ToArray();

		if (!hasStartedParticleEffectsCheck){
			StartCoroutine(checkIfPortalEffectsShouldBeActive());
		}
		hasStartedParticleEffectsCheck = true;
	}

	void initPortalEffects(){
	}

	/// <summary>
	/// Runs for as long as the Spawner lives. About every 0.1 seconds it turns each portal's
	/// emission on or off, yielding a frame after every four systems so the checks are spread over
	/// several frames.
	/// </summary>
	IEnumerator checkIfPortalEffectsShouldBeActive(){
		while (true){
			yield return null;
			yield return new WaitForSeconds(0.1f);
			int particlesChecked = 0;
			for (int i = 0; i < portalParticles.Length; i++){
				ParticleSystem ps = portalParticles[i];
                // Destroyed particle systems compare equal to null in Unity and are skipped.
                if (ps == null)
                {
                    continue;
                }
                ps.enableEmission = transformIsSeenByCamera(ps.transform);
				particlesChecked++;
				if (particlesChecked > 3){
					yield return null;
					particlesChecked = 0;
				}
			}
		}
	}

	/// <summary>
	/// The viewport spans 0 to 1 on screen, so allowing up to 2 also counts points within one
	/// screen width to the right or one screen height above; x = 1.5 counts, and x = -0.1 does not.
	/// </summary>
	bool transformIsSeenByCamera(Transform trans){
		Vector3 viewPos = Camera.main.WorldToViewportPoint(trans.position);
		return viewPos.x <= 2 && viewPos.x >= 0 && viewPos.y <= 2 && viewPos.y >= 0;
	}

	public void setDNAAndGoldKeyDrops(){
		EnemyBehaviour[] enemyBehaviours = parentToSet.transform.GetComponentsInChildren<EnemyBehaviour>(true);

		// set DNA
		int dnaMin = Mathf.Clamp(currentDRANERIXLevel.dnaMinimum, currentDRANERIXLevel.dnaMinimum, currentDRANERIXLevel.dnaMaximum);
		int dnaMax = Mathf.Clamp(currentDRANERIXLevel.dnaMaximum, currentDRANERIXLevel.dnaMinimum, currentDRANERIXLevel.dnaMaximum);
		// Random.Range with int arguments excludes the upper bound, so +1 lets the budget reach
		// dnaMax.
		int dnaBudget = Random.Range(dnaMin, dnaMax+1);

		if (enemyBehaviours != null && enemyBehaviours.Length > 0 && dnaBudget > 0){
			H.Shuffle(enemyBehaviours);
			// Goes over the shuffled enemies again and again, giving each 0 to 3 DNA capped by
			// what is left. For example, a budget of 5 with two enemies could end as 3 and 2 after
			// one pass. The amounts are added to any dnaToDrop already set.
			while (dnaBudget > 0){
				for (int i = 0; i < enemyBehaviours.Length; i++){
					int dnaAssigned = Random.Range(0, 4);
					if (dnaAssigned > dnaBudget){
						dnaAssigned = dnaBudget;
					}
					enemyBehaviours[i].dnaToDrop += dnaAssigned;
					dnaBudget -= dnaAssigned;
					if (dnaBudget <= 0){
						break;
					}
				}
			}
		}
	}
	
	public void setCollectablesFromPlaceholders(GameObject prefabInstance, LevelPart levelPart){
		PlaceholderCollectable[] placeholders = prefabInstance.GetComponentsInChildren<PlaceholderCollectable>(true);
		if (placeholders == null){
			return;
		}
		// Placeholders are sorted by world x so that collectables[i] fills the i-th placeholder
		// from the left; placeholders past the end of the array stay in place.
		placeholders = placeholders.OrderBy(x => x.transform.position.x).ToArray();
		for (int i = 0; i < placeholders.Length; i++){
			PlaceholderCollectable placeholder = placeholders[i];
			if (levelPart.collectables != null && levelPart.collectables.Length > i){
				LevelPart.CollectableType colType = levelPart.collectables[i];
				Vector3 pos = placeholder.transform.position;
				Transform parent = placeholder.transform.parent;
				// The placeholder is removed even when no prefab is chosen below, so Empty and
				// withheld keys leave nothing there.
				Destroy(placeholder.gameObject);
				GameObject collectablePrefab = null;
				if (colType.Equals(LevelPart.CollectableType.Empty)){
					collectablePrefab = null;
				}
				else if (colType.Equals(LevelPart.CollectableType.NinjaCoin)){
					collectablePrefab = ninjaCoinPrefab;
				}
				else if (colType.Equals(LevelPart.CollectableType.PotionFloating)){
					collectablePrefab = potionFloatingPrefab;
				}
				else if (colType.Equals(LevelPart.CollectableType.PotionSolid)){
					collectablePrefab = potionSolidPrefab;
				}
				else if (colType.Equals(LevelPart.CollectableType.DNAFloating)){
					collectablePrefab = dnaFloatingPrefab;
				}
				else if (colType.Equals(LevelPart.CollectableType.DNASolid)){
					collectablePrefab = dnaSolidPrefab;
				}
				else if (colType.Equals(LevelPart.CollectableType.SilverKey)){
					// A key spawns only if the player's key list exists and lacks this level's
					// number, or in testing mode; with a null list outside testing mode, nothing
					// spawns.
					if ((UserData.Instance.silverKeysForLevels != null && !H.oIntListContains(UserData.Instance.silverKeysForLevels, currentDRANERIXLevel.levelNumber)) || FirstRunningScriptLevelScene.isInSomeTestingMode() ){
						collectablePrefab = silverKeyPrefab;
					}
				}
				else if (colType.Equals(LevelPart.CollectableType.GoldKey)){
					if ((UserData.Instance.goldKeysForLevels != null && !H.oIntListContains(UserData.Instance.goldKeysForLevels, currentDRANERIXLevel.levelNumber)) || FirstRunningScriptLevelScene.isInSomeTestingMode() ){
						collectablePrefab = goldKeyPrefab;
					}
				}
				else if (colType.Equals(LevelPart.CollectableType.AcidShield)){
					collectablePrefab = AcidShieldPrefab;
				}
				else if (colType.Equals(LevelPart.CollectableType.DamageShield)){
					collectablePrefab = DamageShieldPrefab;
				}
				else if (colType.Equals(LevelPart.CollectableType.ExtraHeart)){
					collectablePrefab = ExtraHeartPrefab;
				}
				else if (colType.Equals(LevelPart.CollectableType.FastRun)){
					collectablePrefab = FastRunPrefab;
				}
				else if (colType.Equals(LevelPart.CollectableType.FireShield)){
					collectablePrefab = FireShieldPrefab;
				}
				else if (colType.Equals(LevelPart.CollectableType.InfJumps)){
					collectablePrefab = InfJumpsPrefab;
				}
				else if (colType.Equals(LevelPart.CollectableType.ItemMagnet)){
					collectablePrefab = ItemMagnetPrefab;
				}
				else if (colType.Equals(LevelPart.CollectableType.LighnShield)){
					collectablePrefab = LighnShieldPrefab;
				}
				else if (colType.Equals(LevelPart.CollectableType.ThrowingStars)){
					collectablePrefab = ThrowingStarsPrefab;
				}
				else if (colType.Equals(LevelPart.CollectableType.SlowTime)){
					collectablePrefab = SlowTimePrefab;
				}

				if (collectablePrefab != null){
					GameObject newCollectableInstance = (GameObject)Instantiate(collectablePrefab, pos, collectablePrefab.transform.rotation);
					newCollectableInstance.transform.parent = parent;
				}
			}
		}
	}

	/// <summary>
	/// Activates at most one part per call, and only the head of the queue, once the spawner's x
	/// reaches the part's x. A part placed further left later in the queue waits behind the head.
	/// </summary>
	public void checkIfShouldActivateObjects(){
		if (levelPartsInScene == null || levelPartsInScene == null||  levelPartsInScene.Count <= 0 || levelPartsInScene.Peek() == null || levelPartsInScene.Peek().gameObjectToSpawn == null){
			return;
		}
		if (this.transform.position.x >= levelPartsInScene.Peek().gameObjectToSpawn.transform.position.x){
			LevelPartAndGameObject partToActivate = levelPartsInScene.Dequeue();
			GameObject partObject = partToActivate.gameObjectToSpawn;

			// Parts whose first child has the name in GlobalStates.GameObjectString and has
			// children of its own are filled in over several frames by activeGameobjectSlowly; all
			// other parts are switched on at once.
			if ((partObject.transform.childCount > 0) && partObject.transform.GetChild(0).name.Equals(GlobalStates.GameObjectString)){
				if (partObject.transform.GetChild(0).childCount > 0){
					H.SetActiveLevelPart(partObject, false);
					partObject.SetActive(true);
					StartCoroutine(activeGameobjectSlowly(partObject));
				}
				else{
					partObject.SetActive(true);
				}
			}
			else{
                partObject.SetActive(true);
            }
			levelPartsSpawned.Add(partToActivate);
		}
	}

	/// <summary>
	/// Waits one frame, then tints every background sprite; the camera background becomes a fixed
	/// light grey multiplied channel by channel by the given colour.
	/// </summary>
	IEnumerator changeColor(Color toColor, float toHue){

		yield return null;
		for (int i = 0; i < backgroundMatRenderers.Length; i++){
            backgroundMatRenderers[i].color = toColor;
		}
        Camera.main.backgroundColor = new Color(0.9296875f, 0.9296875f, 0.9296875f, 1f) * toColor;
	}

	/// <summary>
	/// Needs the part to have at least one child, because GetChild(0) is read without a check.
	/// </summary>
	void deactivateObjectToSpawn(GameObject part){
		part.SetActive(false);
		GameObject child = part.transform.GetChild(0).gameObject;
		child.SetActive(false);
		foreach(Transform childTrans in child.transform){
			childTrans.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Spreads activation over frames: first the container child, then one plain child per frame
	/// from left to right. Children with SpawnMetersFromCamera are held back until their x plus
	/// unityUnitsFromCamera is left of the camera's right side.
	/// </summary>
	IEnumerator activeGameobjectSlowly(GameObject part){
		yield return null;
		GameObject firstChild = part.transform.GetChild(0).gameObject;
		firstChild.SetActive(true);
		yield return null;
		
		int childCount = firstChild.transform.childCount;
		Transform firstChildTransform = firstChild.transform;
		Transform[] children = new Transform[childCount];
		for (int i = 0; i < childCount; i++){
			children[i] = firstChildTransform.GetChild(i);
		}

		yield return null;

		System.Array.Sort<Transform> (children,
		                              delegate(Transform trans1,
		         Transform trans2) {
			// The comparison is cast to int, so children less than one unit apart compare as
			// equal.
			return (int)(trans1.localPosition.x - trans2.localPosition.x);
		});
		yield return null;

		if (!Settings.get().SPAWN_ITEMS) { yield break; } // if the conditions have changed, break (probably player has died)

		List<SpawnMetersFromCamera> spawnTheseLater = new List<SpawnMetersFromCamera>();

		// spawn all blocks first, and then all coins and powerups etc
		for (int i = 0; i < childCount; i++){
			Transform innerChild = children[i];
			if (innerChild == null){ continue; }
			SpawnMetersFromCamera smfc = innerChild.GetComponent<SpawnMetersFromCamera>();
			if (smfc != null){
				spawnTheseLater.Add(smfc);
			}
			else{
				innerChild.gameObject.SetActive(true);
			}
			if (Settings.get().SPAWN_ITEMS) {
				yield return null;
			}
			else{
				yield break;
			}
		}
		
		// At most one held item is released per frame, and break restarts the scan after each
		// Remove so the indexes stay valid.
		while(spawnTheseLater.Count > 0){
			for (int i = 0; i < spawnTheseLater.Count; i++){
				if (spawnTheseLater[i].transform.position.x + spawnTheseLater[i].unityUnitsFromCamera < camController.getCameraRightSideCoord()){
					spawnTheseLater[i].gameObject.SetActive(true);
					spawnTheseLater.Remove(spawnTheseLater[i]);
					break;
				}
			}
			if (Settings.get().SPAWN_ITEMS) {
				yield return null;
			}
			else{
				yield break;
			}
		}
	}
	
	public void disableLevelPartsBehindPlayer(float howMuchBehind = 0){
		// A child is disabled when its right edge is left of the player's x minus howMuchBehind.
		// For example, a player at 100 with howMuchBehind 20 gives 80, and a part at 50 with a
		// collider of width 25 ends at 75 and is disabled.
		float deactivateLeftOfX = levelController.characterBehaviour.transform.position.x - howMuchBehind;
		
		
		GameObject spawnedObjects = levelController.spawnedObjects;
		for (int i = 0; i < spawnedObjects.transform.childCount; i++){
			Transform child = spawnedObjects.transform.GetChild(i);

			float childWidth = 0;
			if (child.collider != null){
				childWidth = child.collider.bounds.size.x;
			}

			float xPosDeactivate = child.position.x + childWidth;
			
			if (xPosDeactivate < deactivateLeftOfX && child.gameObject != null){
				child.gameObject.SetActive(false);
			}
		}

		// The goal is switched back on afterwards in case it sits among the disabled children.
		if (goalInstance != null){
			goalInstance.SetActive(true);
		}
	}
	
	/// <summary>
	/// Disables every child under levelController.spawnedObjects, whatever its position, then keeps
	/// the goal active.
	/// </summary>
	public void disableLevelParts(){
		GameObject spawnedObjects = levelController.spawnedObjects;
		for (int i = 0; i < spawnedObjects.transform.childCount; i++){
			Transform child = spawnedObjects.transform.GetChild(i);
			
			if (child.gameObject != null){
				child.gameObject.SetActive(false);
			}
		}
		if (goalInstance != null){
			goalInstance.SetActive(true);
		}
	}
	
	public void restartLevel(){
		lastCheckpoint = null;
		levelPartsSpawned.Clear();
		// The caller has destroyed the parts and goal built before; spawnAllObjects builds a new
		// set from the stored layout and refills levelPartsInScene.
		levelPartsInScene = new Queue<LevelPartAndGameObject>(levelPartsInSceneOriginal);
		hasSpawnedAllObjects = false;
		// The goal's x must be marked again because the list is recreated before
		// spawnGoalForLevel.
		dontSpawnHere = new List<float>();
		manualLevelParts = new Queue<LevelPart>(manualLevelPartsOriginal);
		spawnGoalForLevel();
		spawnAllObjects();
		hasSpawnedAllObjects = true;
	}
	
	IEnumerator resetPosition(){
		yield return new WaitForSeconds(2.0f);
	}

	/// <summary>
	/// Rebuilds the pending queue so that parts replay from the last checkpoint. For example, with
	/// activated parts [A, CP, B] and lastCheckpoint CP, the new queue is CP, B, then the parts
	/// still pending. With no matching checkpoint, every activated part is queued again.
	/// </summary>
	public void resetPartsForLifeLoss( GameObject killer ){
		Queue<LevelPartAndGameObject> newLevelPartsSpawned = new Queue<LevelPartAndGameObject>();
		
		for (int i = 0; i < levelPartsSpawned.Count; i++){
			// Equals on GameObject compares references, so only the exact checkpoint instance
			// restarts the list.
			if (lastCheckpoint != null && levelPartsSpawned[i].isCheckpoint && levelPartsSpawned[i].gameObjectToSpawn.Equals(lastCheckpoint)){
				newLevelPartsSpawned.Clear();
			}
			newLevelPartsSpawned.Enqueue(levelPartsSpawned[i]);
		}
		
		while (levelPartsInScene.Count > 0){
			newLevelPartsSpawned.Enqueue(levelPartsInScene.Dequeue());
		}
		
		levelPartsInScene = newLevelPartsSpawned;
		
		levelPartsSpawned.Clear();
	}
	

	
	/// <summary>
	/// levelPartsSpawned must hold at least one part even when a checkpoint is set, because index 0
	/// is read first.
	/// </summary>
	public Transform getFirstInSequence(GameObject lastKiller){
		LevelPartAndGameObject firstSpawnedPart = levelPartsSpawned[0];

		if (lastCheckpoint != null){
			return lastCheckpoint.transform;
		}

		return firstSpawnedPart.gameObjectToSpawn.transform;
	}

	/// <summary>
	/// Pairs a built part instance with whether it contains a checkpoint; Serializable lets the
	/// mirror arrays show in the inspector.
	/// </summary>
	[System.Serializable]
	public class LevelPartAndGameObject
	{
		public GameObject gameObjectToSpawn;
		public bool isCheckpoint;
		public LevelPartAndGameObject(GameObject go, bool isCheck){
			this.gameObjectToSpawn = go;
			this.isCheckpoint = isCheck;
		}
	}
}
