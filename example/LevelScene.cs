/*
 * Builds the running level: a camera, the ninja character with physics, ground checks, animator
 * events and effects, a level controller, a ground strip, a spawner with its prefabs, and the
 * whole GUI. References are handed between these parts as they are made, so each component already
 * holds its partners. Build creates objects in a fixed order: the character object comes before
 * the controller, the SpawnedObjects container comes before anything looks it up, and the camera
 * controller comes after the character's center point exists. The designer, power-up and wiring
 * helpers run last. RegisterPrefabs registers builders with EngineHost under the same names that
 * Build and the spawner pass to Resources.Load.
 */
using System;
using System.Linq;
using UnityEngine;
using static Example.Build;

namespace Example
{
	/// <summary>
	/// The level scene and the prefabs it loads, built from the game's components with the inspector values a designer
	/// would set. Level parts are plain boxes: ground to run on, an enemy, a checkpoint, a hole.
	/// </summary>
	static class LevelScene
	{
		/// <summary>
		/// Combines the named layers into one bitmask, e.g. Mask("Ground") for the simple-ground
		/// test or three names for the full ground test.
		/// </summary>
		static int Mask(params string[] names) => LayerMask.GetMask(names);

		/// <summary>
		/// Creates and links the level scene, then calls the designer-scene, power-up and wiring
		/// helpers. WireAll is called only after every object here has been added.
		/// </summary>
		public static void Build()
		{
			var cameraGo = Obj("Main Camera").At(0, 5, -10);
			// The MainCamera tag is what Camera.main looks for.
			cameraGo.tag = "MainCamera";
			cameraGo.AddComponent<Camera>().orthographicSize = 10f;

			// The character comes first in the scene, so its scripts start before the controller's.
			var characterGo = Obj("Character");
			var controllerGo = Obj("Controller");
			controllerGo.AddComponent<FirstRunningScriptLevelScene>();
			var controller = controllerGo.AddComponent<LevelController>();
			// AdManager keeps its object across scenes, so it has one of its own; the spawned parts sit under a container.
			controller.adManager = Obj("AdManager").AddComponent<AdManager>();
			// SpawnedObjects is made as a child of LevelObjects before the Find below, which would
			// return null if the object did not exist yet.
			Obj("SpawnedObjects", Obj("LevelObjects").transform);
			// The spawner below looks the container up the same way, so the controller and the
			// spawner share one parent for spawned parts.
			controller.SpawnedObjectsGameObject = GameObject.Find("SpawnedObjects");
			// Level parts start at x 25, ahead of the character, which stands at x 0.
			controller.startPlacingLevelPartsHere = Obj("StartPlacingLevelPartsHere").At(25, 0);
			controller.dnaTorque = 50f;
			controller.dnaVelocity = new Vector2(2f, 10f);

			// The character's object already exists earlier in scene order. It is filled in only
			// now because Character needs the controller, and Character also sets
			// controller.characterBehaviour in return.
			var character = Character(characterGo, controller);
			// The camera follows both the character's root and its PlayerCenter child, so it is
			// set up only after Character has created that child.
			var camController = cameraGo.AddComponent<CameraController>();
			camController.player = character.transform;
			camController.playerCenterTransform = character.playerCenterTransform;
			camController.characterBehaviour = character;
			// The bottom limit is a bare marker at y -2, one unit under the ground strip's centre.
			camController.camBottomLimit = Obj("CamBottomLimit").At(0, -2).transform;
			camController.camWidth = 35.5f; camController.playerXdirOffset = 0.25f; camController.zoomAmountMax = 1.5f;
			camController.dampTime = 0.05f; camController.restartDamp = 0.5f; camController.dampTimeZoom = 0.3f;
			camController.dampYMin = 0.3f; camController.dampYMax = 0.1f; camController.dampYDistanceMax = 10f;
			camController.zoomTopLowerLimit = -2f; camController.zoomTopUpperLimit = 2f; camController.zoomBottomLowerLimit = -2f; camController.zoomBottomUpperLimit = 2f;
			camController.endingDampX = 0.5f; camController.endingDampY = 0.5f; camController.endingDampZoom = 0.5f;
			controller.cameraController = camController;

			// The ground is centred at x 475, y -1. For a box sized around its centre, Box(1050,
			// 2) runs from x -50 to 1000 with its top at y 0, where the 2-high body centred at y 1
			// rests. SuperGround puts it in whatIsGround and superGroundLayerMask but not in
			// whatIsSimpleGround.
			var ground = Obj("Ground").Layer("SuperGround").At(475, -1);
			ground.Box(1050, 2);
			controller.groundBlock = ground.AddComponent<GroundBlock>();

			// As a child of the camera, the spawner keeps its local offset of (30, -8, 10) and
			// moves with the view, staying 30 units ahead of it.
			var spawner = Obj("Spawner", cameraGo.transform).At(30, -8, 10).AddComponent<Spawner>();
			spawner.parentToSet = GameObject.Find("SpawnedObjects");
			spawner.levelController = controller;
			spawner.camController = camController;
			spawner.mLight = Obj("Light").AddComponent<Light>();
			// Two parallax sets, normal and Borg, each built the same way by Parallax.
			spawner.parallaxNormal = Parallax("ParallaxNormal");
			spawner.parallaxBorg = Parallax("ParallaxBorg");
			// Each name matches a builder in RegisterPrefabs. Resources.Load returns null for a
			// name it cannot find.
			spawner.goalPrefab = Resources.Load<GameObject>("Goal");
			spawner.ninjaCoinPrefab = Resources.Load<GameObject>("NinjaCoin");
			spawner.potionSolidPrefab = Resources.Load<GameObject>("PotionSolid");
			spawner.potionFloatingPrefab = Resources.Load<GameObject>("PotionFloating");
			spawner.dnaSolidPrefab = Resources.Load<GameObject>("DNASolid");
			spawner.dnaFloatingPrefab = Resources.Load<GameObject>("DNAFloating");
			spawner.silverKeyPrefab = Resources.Load<GameObject>("SilverKey");
			spawner.goldKeyPrefab = Resources.Load<GameObject>("GoldKey");
			controller.obstacleSpawner = spawner;
			// The controller reuses the spawner's DNA and potion prefabs instead of loading them
			// again. The solid keys and the chest are loaded only for the controller.
			controller.solidDNAPrefab = spawner.dnaSolidPrefab;
			controller.potionSolidPrefab = spawner.potionSolidPrefab;
			controller.keySolidPrefab = Resources.Load<GameObject>("GoldKeySolid");
			controller.silverKeySolidPrefab = Resources.Load<GameObject>("SilverKeySolid");
			controller.goldChestPrefab = Resources.Load<GameObject>("GoldChest");
			controller.chemicalFactory = Obj("ChemicalFactory").transform;

			// Gui also fills the controller's lifeManager, inputControls, distanceLeftController
			// and levelfinishedUI fields, so they are set before the FPS, power-up and wiring
			// steps run.
			var gui = Gui(controller);
			controller.gui = gui;
			DesignerScenes.Fps(controller, gui);
			PowerupsAndParts.Level(controller);
			WireAll();
		}

		/// <summary>
		/// A parallax root with a front child and a far-back child carrying a SpriteRenderer. The
		/// root is made with false as Obj's third argument.
		/// </summary>
		static GameObject Parallax(string name)
		{
			var p = Obj(name, null, false);
			Obj("ParallaxFront", p.transform);
			Obj("ParallaxWayBack", p.transform).AddComponent<SpriteRenderer>();
			return p;
		}

		/// <summary>
		/// Turns the existing character object into the player. It gets a Rigidbody2D, a
		/// CharacterBehaviour linked both ways with the controller, input, a 1x2 body collider, a
		/// centre point, four ground checks, animator events, a separate enemy detector, particle
		/// effects, layer masks and the movement tuning. The CharacterBehaviour is returned for the
		/// camera controller.
		/// </summary>
		static CharacterBehaviour Character(GameObject go, LevelController controller)
		{
			go.Layer("Character").At(0, 1);
			// fixedAngle stops physics from rotating the runner. go.rigidbody2D then reaches the
			// body just added, to set its mass to 10.
			go.AddComponent<Rigidbody2D>().fixedAngle = true;
			go.rigidbody2D.mass = 10f;
			var cb = go.AddComponent<CharacterBehaviour>();
			cb.levelController = controller;
			controller.characterBehaviour = cb;
			// CharacterInput's ch field is given the level controller, not the character.
			go.AddComponent<CharacterInput>().ch = controller;
			var body = Obj("Body", go.transform).Layer("Character");
			body.Box(1f, 2f);
			body.AddComponent<Bodypart>().cb = cb;
			// Only the body's box is listed as a body collider; the enemy detector's box is on an
			// object of its own.
			cb.bodyColliders = new Collider2D[] { body.GetComponent<BoxCollider2D>() };
			var center = Obj("PlayerCenter", go.transform).At(0, 0);
			cb.playerCenterTransform = center.transform;
			// Three short checks at x -0.4, 0 and 0.4, each 0.3 long, and one 2-long landing
			// check, all starting at local y -0.9. That is just above the bottom of the 2-high
			// body centred on the root.
			cb.groundCheckLeft = GroundCheck("GroundCheckLeft", go.transform, -0.4f, 0.3f);
			cb.groundCheckCenter = GroundCheck("GroundCheckCenter", go.transform, 0f, 0.3f);
			cb.groundCheckRight = GroundCheck("GroundCheckRight", go.transform, 0.4f, 0.3f);
			cb.groundLandingCheck = GroundCheck("GroundLandingCheck", go.transform, 0f, 2f);
			// The rig's root sits low behind the body, so the point a revive pulls the dropped items to is in the ninja's hands.
			var animatorGo = Obj("Animator", go.transform).At(-2.5f, -3.5f);
			// The ninja's clips and their events: the kick, the sword and hair attacks, and the glide.
			var animator = animatorGo.AddComponent<Animator>();
			// The combo value splits one attack state. When attackCombo is 0, the two kick events
			// are raised, almost-done at 0.3 before last-frame at 0.4. When attackCombo is above
			// 0, only attackAnimationLastFrame at 0.4 is raised.
			animator.HostEvent(GlobalStates.isInAttackStateString, 0.3f, "kickAttackAlmostDone", a => a.GetInteger(GlobalStates.attackComboString) == 0);
			animator.HostEvent(GlobalStates.isInAttackStateString, 0.4f, "kickAttackAnimationLastFrame", a => a.GetInteger(GlobalStates.attackComboString) == 0);
			animator.HostEvent(GlobalStates.isInAttackStateString, 0.4f, "attackAnimationLastFrame", a => a.GetInteger(GlobalStates.attackComboString) > 0);
			// Gliding has an unconditional start event at 0 and an exit event at 0.6.
			animator.HostEvent(GlobalStates.isGlidingString, 0f, "GlidingStartFrameFor2DMat");
			animator.HostEvent(GlobalStates.isGlidingString, 0.6f, "GlideExitAnimationLastFrame");
			animatorGo.AddComponent<CharacterAnimatorBehaviour>().cb = cb;
			controller.characterAnimatorTransform = animatorGo.transform;
			// The enemy detector is an object of its own that follows a point ahead of the ninja.
			var detector = Obj("EnemyDetector").Layer("EnemyDetector");
			// The body is kinematic, so gravity and collisions do not move it and only
			// FollowObject places it.
			detector.AddComponent<Rigidbody2D>().isKinematic = true;
			// The anchor is a child 1.5 units ahead of the character. The detector itself stays
			// unparented and tracks the anchor only through FollowObject.
			detector.AddComponent<FollowObject>().target = Obj("EnemyDetectorAnchor", go.transform).At(1.5f, 0).transform;
			detector.Box(3f, 2f, true);
			detector.AddComponent<EnemyDetector>().character = cb;
			cb.jumpEffectPSGameObject = Obj("JumpEffect", go.transform);
			cb.jumpEffectPS = cb.jumpEffectPSGameObject.AddComponent<ParticleSystem>();
			cb.runEffectPS = Obj("RunEffect", go.transform).AddComponent<ParticleSystem>();
			cb.glideEffectPS = Obj("GlideEffect", go.transform).AddComponent<ParticleSystem>();
			// The fast-jump and quick-double-jump effects are made with false as Obj's third
			// argument. Only the fast-jump one gets a particle system.
			cb.fastJumpEffectGameObject = Obj("FastJumpEffect", go.transform, false);
			cb.fastJumpEffectGameObject.AddComponent<ParticleSystem>();
			cb.quickDoubleJumpEffect = Obj("QuickDoubleJumpEffect", go.transform, false);
			// whatIsGround covers the jump blocks' Ground layer, the SuperGround strip and holes,
			// and the SuperUnderGround pit walls. whatIsSimpleGround covers only Ground.
			cb.whatIsGround = Mask("Ground", "SuperGround", "SuperUnderGround");
			cb.whatIsSimpleGround = Mask("Ground");
			cb.superGroundLayerMask = Mask("SuperGround");
			cb.CollectableAllLayers = Mask("CollectableFloating", "CollectableRigid");
			// Speed bands keep min below base below max: 10, 15 and 20 when running normally, and
			// 20, 25 and 30 when running fast.
			cb.runSpeed = 15f; cb.maxRunSpeed = 20f; cb.minRunSpeed = 10f; cb.runSpeedCatchTargetValue = 5f;
			cb.fastRunSpeed = 25f; cb.fastRunSpeedMax = 30f; cb.fastRunSpeedMin = 20f;
			cb.maxJumps = 2;
			// Both jumps set the velocity directly. The first uses force 18 with a hold time of
			// 0.25, the second force 16 with a hold time of 0.2.
			cb.firstJumpMode = CharacterBehaviour.JumpMode.SetVelocity; cb.firstJumpForce = 18f; cb.firstJumpHoldTime = 0.25f; cb.firstJumpPowerPerTimestep = 1f;
			cb.secondJumpMode = CharacterBehaviour.JumpMode.SetVelocity; cb.secondJumpForce = 16f; cb.secondJumpHoldTime = 0.2f; cb.secondJumpPowerPerTimestep = 1f;
			cb.firstJumpCartMultiplier = 1f; cb.secondJumpCartMultiplier = 1f;
			cb.minTimeInJumpStateToHold = 0.1f; cb.quickJumpTimePermitted = 0.15f; cb.quickJumpVelocityAmount = 15f;
			cb.timeForBunnyJump = 0.2f; cb.bunnyJumpVelocityIncrease = 1f; cb.bunnyJumpMaxSpeedIncrease = 3f; cb.decreaseBunnySpeedScalar = 0.5f;
			cb.airKickFallSpeed = -30f; cb.bonusCoinBaseAmount = 10; cb.itemMagnetRadius = 10f; cb.itemMagnetSmoothTime = 0.4f;
			// Three star velocities, all 30 along x, with y of 5, 0 and -5, so the three fan out
			// upward, level and downward.
			cb.starVelocities = new[] { new Vector2(30, 5), new Vector2(30, 0), new Vector2(30, -5) };
			return cb;
		}

		/// <summary>
		/// Makes a check point at local (x, -0.9) under the parent, with a LineEnding child length
		/// units straight below it, and returns the GroundCheck on the point. For the landing check
		/// (x 0, length 2), the pair spans local y -0.9 to -2.9 under the character.
		/// </summary>
		static GroundCheck GroundCheck(string name, Transform parent, float x, float length)
		{
			var g = Obj(name, parent).At(x, -0.9f);
			Obj("LineEnding", g.transform).At(0, -length);
			return g.AddComponent<GroundCheck>();
		}

		/// <summary>
		/// Builds the HUD and its windows under one UI-layer root. Several pieces go straight into
		/// controller fields, so Gui both returns the LevelSceneGUI and fills the controller.
		/// </summary>
		static LevelSceneGUI Gui(LevelController controller)
		{
			var root = Obj("GUI").Layer("UI");
			Add<UICamera>("GUICamera", root.transform);
			var gui = root.AddComponent<LevelSceneGUI>();
			gui.controller = controller;
			gui.floatingMessagePrefab = Resources.Load<GameObject>("FloatingMessage");
			gui.powerupsData = Obj("PowerupsData", root.transform).AddComponent<PowerupsData>();
			// An empty array rather than null, so walking the power-up list finds nothing.
			gui.powerupsData.powerups = new PowerupsData.PowerupData[0];

			gui.goldenKey = Add<UISprite>("GoldenKeyIcon", root.transform, false).gameObject;
			gui.goldenKey.GetComponent<UISprite>().spriteName = "gold key";
			gui.silverKey = Add<UISprite>("SilverKeyIcon", root.transform, false).gameObject;
			gui.silverKey.GetComponent<UISprite>().spriteName = "silver key";
			// Life1 to Life4 are made at the top level, each given a UISprite and a Life with
			// heart sprite names, and then moved under Lives. SetParent with false keeps their
			// local values rather than their world position.
			var lifeGos = Enumerable.Range(1, 4).Select(i => Obj("Life" + i)).ToList();
			foreach (var l in lifeGos) { l.AddComponent<UISprite>(); var life = l.AddComponent<Life>(); life.activeSpriteName = "heart"; life.emptySpriteName = "heart_empty"; }
			var lives = Obj("Lives", root.transform);
			foreach (var l in lifeGos) l.transform.SetParent(lives.transform, false);
			// LifeManager is added only after the four lives are in place under Lives.
			controller.lifeManager = lives.AddComponent<LifeManager>();

			var inputs = Obj("InputControls", root.transform);
			var controls = inputs.AddComponent<InputControls>();
			controls.levelController = controller;
			controls.panel = inputs.AddComponent<UIPanel>();
			// Each control's trigger calls the prefix with _onPress and _onRelease on
			// InputControls, e.g. jumpButton_onPress and jumpButton_onRelease.
			controls.jumpButton = Pressable("jumpButton", inputs.transform, controls, "jumpButton");
			controls.hitButton = Pressable("hitButton", inputs.transform, controls, "hitButton");
			controls.glideButton = Pressable("glideButton", inputs.transform, controls, "glideButton");
			controls.fadeTime = 0.3f;
			controller.inputControls = controls;

			var distance = Obj("DistanceLeft", root.transform).AddComponent<DistanceLeftController>();
			distance.levelController = controller;
			distance.moveInTime = 0.3f; distance.moveInTimeLower = 0.3f; distance.metersInterval = 5; distance.secondsBetweenMin = 5f;
			controller.distanceLeftController = distance;

			// The manager gets the FloatingMessage prefab that the GUI loaded and keeps a pool of
			// 5.
			var messages = gui.messageManager = Add<FloatingMessageManager>("FloatingMessages", root.transform);
			messages.poolSize = 5;
			messages.floatingMessagePrefab = gui.floatingMessagePrefab;
			var score = Obj("NinjaScoreWindow", root.transform).AddComponent<NinjaScoreGUI>();
			score.totalScoreSmoothTime = 0.3f;
			// The results window goes to the controller; the continue window goes to the GUI.
			controller.levelfinishedUI = Results(root.transform, controller);
			gui.continueWindowController = Continue(root.transform, gui);
			Windows(root.transform, gui);
			return gui;
		}

		/// <summary>The results window: level, stars, the counted rows and the high-score lists.</summary>
		static LevelFinishedUI Results(Transform root, LevelController controller)
		{
			var results = Add<LevelFinishedUI>("LevelFinishedUI", root);
			results.controller = controller;
			var window = results.window = Obj("ResultsWindow", results.transform);
			results.animateWindowTweenScale = Tween<TweenScale>(window.transform);
			// EventDelegate finds windowAnimationComplete on the results by its name, so the
			// string must match that method.
			results.animateWindowTweenScale.onFinished.Add(new EventDelegate(results, "windowAnimationComplete"));
			var number = Label("ResultsLevelNumber", window.transform);
			var castle = Label("ResultsCastleName", window.transform);
			// A single number label and a single castle label fill each pair of lists, so one
			// label serves as both the text and the shown element for its kind of level.
			results.levelNumberLabels = new[] { number };
			results.specialLevelNames = new[] { castle };
			results.normalLevelElements = new[] { number.gameObject };
			results.specialLevelElements = new[] { castle.gameObject };
			results.levelScoreLabels = new[] { Label("ResultsScore", window.transform) };
			// Three stars, each given the star sprite and a scale tween of its own.
			results.levelStars = Enumerable.Range(1, 3).Select(i => { var star = Add<UISprite>("ResultsStar" + i, window.transform); star.spriteName = "star"; Tween<TweenScale>(star); return star; }).ToArray();
			// Local helper: makes a container named with the Row suffix, gives it a scale tween,
			// and puts the number label inside. It returns the label and passes the row out, e.g.
			// "EnemiesKilled" gives EnemiesKilledRow holding EnemiesKilled.
			UILabel Row(string name, out GameObject row) { row = Obj(name + "Row", window.transform); Tween<TweenScale>(row.transform); return Label(name, row.transform); }
			results.potionsCollectedNumberLabel = Row("PotionsCollected", out results.potionsCollectedGameObject);
			results.enemiesKilledNumberLabel = Row("EnemiesKilled", out results.enemiesKilledGameObject);
			results.fluffiesNotSavedNumberLabel = Row("FluffiesNotSaved", out results.fluffiesNotSavedGameObject);
			results.ninjaBonusLabel = Label("NinjaBonus", window.transform);
			Tween<TweenScale>(results.ninjaBonusLabel);
			results.timeBonusLabel = Label("TimeBonus", window.transform);
			Tween<TweenScale>(results.timeBonusLabel);
			results.continueButton = Button("ContinueButton", window.transform, results, "continueButtonClicked");
			// The restart button's label is kept, not the button; the continue button itself is
			// kept.
			results.restartButtonLabel = Label("RestartButtonLabel", Button("RestartButton", window.transform, results, "restartButtonClicked").transform);
			var scores = results.highscoresWindow = Obj("ResultsHighScores", window.transform);
			Leaderboards.Lists(results, scores, "Results");
			Wire(results);
			// After Lists and Wire, every direct child of the results object except the window is
			// moved into the high-score window, keeping local values.
			foreach (var t in results.transform.Cast<Transform>().Where(t => t != window.transform)) t.SetParent(scores.transform, false);
			// The window starts hidden, with its scale tween and finish callback already attached.
			window.SetActive(false);
			return results;
		}

		/// <summary>The continue window that game over opens.</summary>
		static ContinueWindowController Continue(Transform root, LevelSceneGUI gui)
		{
			var continueWindow = Add<ContinueWindowController>("ContinueWindow", root);
			continueWindow.mainGUI = gui;
			var window = continueWindow.window = Obj("ContinueDialog", continueWindow.transform);
			continueWindow.windowTween = Tween<TweenScale>(window.transform);
			// The DNA cost label and the count of ads left sit in the dialog next to the yes and
			// no buttons.
			continueWindow.dnaCost = Label("ContinueCost", window.transform);
			continueWindow.adsLeftLabel = Label("AdsLeft", window.transform);
			continueWindow.yesButton = Button("ContinueYes", window.transform, continueWindow, "yesButtonClicked");
			continueWindow.noButton = Button("ContinueNo", window.transform, continueWindow, "noButtonClicked");
			continueWindow.buyWithDNAGameObject = Obj("BuyWithDNA", window.transform, false);
			continueWindow.buyWithDNAButton = Button("BuyLifeWithDNA", continueWindow.buyWithDNAGameObject.transform, continueWindow, "refillWithDNAClicked");
			// This tween scales the whole BuyWithDNA group, not just its button.
			continueWindow.buyWithDNAButtonTween = Tween<TweenScale>(continueWindow.buyWithDNAGameObject.transform);
			continueWindow.watchAdButton = Button("WatchAdForLife", window.transform, continueWindow, "refillWithAdClicked", false);
			continueWindow.watchAdButtonTween = Tween<TweenScale>(continueWindow.watchAdButton);
			continueWindow.shopRibbon = Obj("ShopRibbon", window.transform, false);
			window.SetActive(false);
			return continueWindow;
		}

		/// <summary>The pause, tutorial, power-ups, store-skip and developer windows with their buttons.</summary>
		static void Windows(Transform root, LevelSceneGUI gui)
		{
			// The pause, FPS and dev-tools buttons sit directly on the GUI root rather than in a
			// window.
			Button("PauseButton", root, gui, "PauseButtonPressed");
			// The FPS window and the dev tools pause the run themselves: their buttons are on the running level's HUD.
			Button("FPSButton", root, gui, "FPSButtonPressed");
			Button("DevToolsButton", root, gui, "devToolsButtonClicked");
			var paused = gui.pausedWindow = Obj("PausedWindow", root);
			gui.pauseTweenScale = Tween<TweenScale>(paused.transform);
			// Resume calls ExitSettingsLiteButtonClicked. Both sound buttons below call the same
			// SoundSettingButtonPressed, and the GUI keeps each object.
			Button("ResumeButton", paused.transform, gui, "ExitSettingsLiteButtonClicked");
			gui.restartButton = Button("PauseRestartButton", paused.transform, gui, "RestartButtonClicked");
			Button("BackToMapButton", paused.transform, gui, "BackToMapButtonClicked");
			gui.soundOnButton = Button("SoundOnButton", paused.transform, gui, "SoundSettingButtonPressed").gameObject;
			gui.soundOffButton = Button("SoundOffButton", paused.transform, gui, "SoundSettingButtonPressed").gameObject;
			gui.fpsSettingsWindow = Obj("FPSSettingsWindow", root, false);
			Button("FPSWindowOk", gui.fpsSettingsWindow.transform, gui, "hideFPSWindow");
			// The paused window is hidden only after all its buttons are in place.
			paused.SetActive(false);
			var tutorial = gui.tutorialPanel = Obj("TutorialPanel", root, false);
			gui.tutorialPanelTween = Tween<TweenScale>(tutorial.transform);
			gui.tutorialSprite = Add<UI2DSprite>("TutorialSprite", tutorial.transform);
			Button("TutorialOk", tutorial.transform, gui, "tutorialOKButtonPressed");
			gui.storeSkipButton = Button("StoreSkipButton", root, gui, "clickedSkipShopInLevel", false).gameObject;
			gui.storeSkipLabel = Label("StoreSkipLabel", gui.storeSkipButton.transform);
			var dev = gui.devToolsWindow = Obj("DevToolsWindow", root, false);
			// Each dev-tool button is named after the GUI method it calls.
			foreach (var method in new[] { "exitDevToolsClicked", "maxPotionsEnemiesClicked", "completeLevelClicked", "completeLevelGetBackClicked", "setDNAStashZeroClicked", "InfLivesClicked", "unlockAbilitiesClicked" })
				Button(method, dev.transform, gui, method);
			var powerups = gui.powerupsPanel = Obj("PowerupsPanel", root, false);
			gui.powerupsTween = Tween<TweenScale>(powerups.transform);
			gui.powerupsDNATank = Label("PowerupsDNATank", powerups.transform);
			// Three slots, each with a buy button calling clickedPowerUpSlot1 to 3, a price label
			// on that button and an icon.
			gui.powerupLoaders = Enumerable.Range(1, 3).Select(i =>
			{
				var slot = Add<PowerupGUILoader>("PowerupSlot" + i, powerups.transform);
				slot.button = Button("PowerupSlot" + i + "Buy", slot.transform, gui, "clickedPowerUpSlot" + i);
				slot.buttonLabel = Label("PowerupSlot" + i + "Price", slot.button.transform);
				slot.icon = Add<UI2DSprite>("PowerupSlot" + i + "Icon", slot.transform);
				return slot;
			}).ToArray();
			gui.skipPowerupsButton = Button("SkipPowerupsButton", powerups.transform, gui, "skipButtonClicked").gameObject;
			gui.showPowerupsButton = Button("ShowPowerupsButton", root, gui, "showPowerupStoreButtonClicked", false).gameObject;
		}

		/// <summary>A control that reacts to being pressed and released, as the on-screen controls' event triggers do.</summary>
		static UIButton Pressable(string name, Transform parent, MonoBehaviour target, string prefix)
		{
			// Made with no click target, so it acts only through the press and release lists added
			// next.
			var button = Button(name, parent, null, null);
			var trigger = button.gameObject.AddComponent<UIEventTrigger>();
			trigger.onPress.Add(new EventDelegate(target, prefix + "_onPress"));
			trigger.onRelease.Add(new EventDelegate(target, prefix + "_onRelease"));
			return button;
		}

		// ---- prefabs

		public static void RegisterPrefabs()
		{
			// Four jump blocks, jumpBlocks_L1_1 to L1_4. Each is a Ground-layer root with a 20x1x1
			// box whose centre is moved 10 to the right, so the box spans x 0 to 20 from the
			// part's origin. The builder paired with each name fills a content child named
			// GlobalStates.GameObjectString.
			foreach (var (part, build) in new (string, Action<GameObject>)[] { ("L1_1", PlainPart), ("L1_2", EnemyPart), ("L1_3", CheckpointPart), ("L1_4", HolePart) })
				EngineHost.Prefab("LevelParts/jumpBlocks_" + part, go => { go.Layer("Ground").AddComponent<BoxCollider>().size = new Vector3(20, 1, 1); go.GetComponent<BoxCollider>().center = new Vector3(10, 0, 0); build(Obj(GlobalStates.GameObjectString, go.transform)); });
			// Each collectable has two forms: a floating one on CollectableFloating and a solid
			// one on CollectableRigid. The ninja's CollectableAllLayers mask covers both.
			Collectable<PotionBehaviour>("PotionFloating", "CollectableFloating", false);
			Collectable<PotionBehaviour>("PotionSolid", "CollectableRigid", true);
			Collectable<DNABehaviour>("DNAFloating", "CollectableFloating", false);
			Collectable<DNABehaviour>("DNASolid", "CollectableRigid", true);
			Collectable<ChestKeyBehaviour>("GoldKey", "CollectableFloating", false);
			Collectable<ChestKeyBehaviour>("GoldKeySolid", "CollectableRigid", true);
			Collectable<SilverKeyBehaviour>("SilverKey", "CollectableFloating", false);
			Collectable<SilverKeyBehaviour>("SilverKeySolid", "CollectableRigid", true);
			// The coin's box sits on its root; its rendered part is a separate Coin child handed
			// to the behaviour.
			EngineHost.Prefab("NinjaCoin", go => { go.Layer("CollectableFloating").Box(0.8f, 0.8f, true); go.AddComponent<NinjaCoinBehaviour>().CoinThatRenders = Obj("Coin", go.transform); });
			EngineHost.Prefab("Goal", go => { go.Box(2f, 40f, true, 0, 10f); go.AddComponent<CheckpointGoalBehaviour>(); });
			// The chest starts with its Closed child and an Open child made with false as Obj's
			// third argument.
			EngineHost.Prefab("GoldChest", go => { var c = go.AddComponent<ChestBehaviour>(); c.yOffset = 0.5f; c.closedObject = Obj("Closed", go.transform); c.openObject = Obj("Open", go.transform, false); });
			EngineHost.Prefab("StarToSky", go => go.AddComponent<StarToSkyBehaviour>());
			EngineHost.Prefab("FloatingMessage", go => { var fm = go.AddComponent<FloatingMessage>(); fm.label = go.AddComponent<TextMesh>(); });
			EngineHost.Prefab("MidlleSquareTest2", go => go.AddComponent<SpriteRenderer>());
			EngineHost.Prefab("FluffyHappyEffect", go => { });
			EngineHost.Prefab("FluffySadEffect", go => { });
			EngineHost.Prefab("FluffyPotionsLeft", go => Obj("Label", go.transform).AddComponent<TextMesh>());
			// The loop copies id into fluffyId so each builder keeps its own number. A for loop's
			// variable is a single variable, so a builder that captured id and ran after the loop
			// would see 10 for all nine fluffies.
			for (int id = 1; id <= 9; id++)
			{
				int fluffyId = id;
				EngineHost.Prefab("Fluffies/Fluffy" + id, go => Fluffy(go, fluffyId));
			}
		}

		/// <summary>
		/// Registers one collectable builder with T added to the root. A solid one puts the 0.8 box
		/// and a Rigidbody2D on the root. A floating one puts the box, with true as the third
		/// argument, on a Collider child on the same layer.
		/// </summary>
		static void Collectable<T>(string name, string layer, bool solid) where T : CollectableBehaviour
		{
			EngineHost.Prefab(name, go =>
			{
				go.Layer(layer);
				// A floating one holds its collider on a child, as the ninja's item magnet expects.
				(solid ? go : Obj("Collider", go.transform).Layer(layer)).Box(0.8f, 0.8f, !solid);
				if (solid) go.AddComponent<Rigidbody2D>();
				go.AddComponent<T>();
			});
		}

		/// <summary>
		/// Adds a PlaceholderCollectable at (x, y) in a part's content. Every part gets two, e.g. x
		/// 6 and 14 on the plain part.
		/// </summary>
		static void Placeholder(Transform parent, float x, float y) => Obj("Placeholder", parent).At(x, y).AddComponent<PlaceholderCollectable>();

		static void PlainPart(GameObject content)
		{
			Placeholder(content.transform, 6, 2);
			Placeholder(content.transform, 14, 2);
		}

		/// <summary>
		/// The enemy stands at x 10, y 1 in the middle of the 20-wide block, with placeholders
		/// before it at x 4 and after it at x 16.
		/// </summary>
		static void EnemyPart(GameObject content)
		{
			var enemy = Obj(GlobalStates.EnemyString, content.transform).Layer("Enemy").At(10, 1);
			enemy.Box(1.5f, 2f);
			enemy.AddComponent<EnemyBehaviour>();
			Obj("Animator", enemy.transform).AddComponent<Animator>();
			Placeholder(content.transform, 4, 2);
			Placeholder(content.transform, 16, 4);
		}

		/// <summary>
		/// The checkpoint is a 1x12 box centred at y 5, so it reaches from y -1 up to 11 in the
		/// middle of the block.
		/// </summary>
		static void CheckpointPart(GameObject content)
		{
			var cp = Obj(GlobalStates.CheckpointString, content.transform).Layer("Checkpoint").At(10, 5);
			cp.Box(1f, 12f, true);
			cp.AddComponent<CheckpointBehaviour>();
			Placeholder(content.transform, 5, 2);
			Placeholder(content.transform, 15, 2);
		}

		/// <summary>
		/// A 4-wide SuperGround hole at x 10, with an acid box at y -6 below it. The walls at x 7.5
		/// and 12.5 are 6 high, centred at -5, and the floor spans x 7 to 13 at y -7.5. Their
		/// SuperUnderGround layer is part of whatIsGround but not whatIsSimpleGround.
		/// </summary>
		static void HolePart(GameObject content)
		{
			var hole = Obj("Hole", content.transform).Layer("SuperGround").At(10, -1);
			hole.Box(4f, 2f, true);
			hole.AddComponent<HoleBehaviour>();
			var acid = Obj("HoleBottom", content.transform).Layer("Acid").At(10, -6);
			acid.Box(4f, 1f, true);
			// The pit under the hole: its walls and floor hold a ninja who fell into the acid.
			foreach (var (name, x, y, w, h) in new[] { ("PitWallLeft", 7.5f, -5f, 1f, 6f), ("PitWallRight", 12.5f, -5f, 1f, 6f), ("PitFloor", 10f, -7.5f, 6f, 1f) })
				Obj(name, content.transform).Layer("SuperUnderGround").At(x, y).Box(w, h);
		}

		/// <summary>
		/// Builds fluffy number id, named "Fluffy" plus the id. Happy and sad eye animators sit
		/// under Look/Eyes, with one object each for the happy, sad and shadow sets. shadowSprites
		/// is an empty array rather than null.
		/// </summary>
		static void Fluffy(GameObject go, int id)
		{
			go.Box(1f, 1f, true);
			go.AddComponent<Animator>();
			var fluffy = go.AddComponent<FluffyBehaviour>();
			fluffy.fluffyName = "Fluffy" + id;
			var look = Obj("Look", go.transform);
			var eyes = Obj("Eyes", look.transform);
			Obj("HappyEyes", eyes.transform).AddComponent<Animator>();
			Obj("SadEyes", eyes.transform).AddComponent<Animator>();
			fluffy.happyObjects = new[] { Obj("Happy", go.transform) };
			fluffy.sadObjects = new[] { Obj("Sad", go.transform) };
			fluffy.shadowObjects = new[] { Obj("Shadow", go.transform) };
			fluffy.shadowSprites = new SpriteRenderer[0];
		}
	}
}
