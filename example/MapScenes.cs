/*
 * Builds the level map and the intro scene from the game's components. Map first creates the
 * cameras, the map controller and character, and the map GUI with its settings, castle-unlock and
 * dialog windows. It then builds the level start window, and last it places one Level object per
 * loaded level in map parts. The pan camera's edges are set from how many levels were placed.
 * Intro adds the intro's scripts and two buttons; the nested IntroAnimation sends the intro's
 * timed events from a coroutine.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using static Ability.AbilityType;
using static Example.Build;

namespace Example
{
	/// <summary>Builds the map scene and the intro scene from the game's own components.</summary>
	public static class MapScenes
	{
		/// <summary>
		/// The map: one Level object for each loaded level, in map parts that each end with a special (castle) level
		/// while there are special levels; the map character, the cameras, the map's labels and windows, and the level
		/// start window. The pictures of a level (its lock, stars, key, gate) are labels, so that the screen shows them.
		/// </summary>
		public static void Map()
		{
			Obj("FirstRunningScript").AddComponent<FirstRunningScriptMapScene>();
			var mainCamera = Add<Camera>("MapCamera");
			mainCamera.tag = "MainCamera";
			mainCamera.transform.position = new Vector3(0, 0, -10);
			// The pan script sits on the main camera, and both the controller and the GUI are
			// given it.
			var pan = mainCamera.gameObject.AddComponent<Camera2DPan>();
			var controller = Add<MapController>("MapController");
			controller.camera2d = pan;
			controller.mapCharacter = Add<MapCharacaterController>("MapCharacter");

			var ui = Obj("UIRoot").transform;
			var gui = controller.levelMapGUI = Add<LevelMapGUI>("MapGUI", ui);
			gui.mapController = controller;
			gui.camera2d = pan;
			gui.mainCamera = mainCamera;
			gui.uiCamera = Add<Camera>("UICamera", ui);
			gui.fluffyCamera = Add<Camera>("FluffyCamera");
			// The fluffy camera exists but starts disabled.
			gui.fluffyCamera.enabled = false;
			gui.dnaLabel = Label("DNA", ui);
			gui.totalStarsLabel = Label("TotalStars", ui);
			gui.totalStarsLabelTween = Tween<TweenScale>(gui.totalStarsLabel);
			gui.totalFluffiesLabel = Label("TotalFluffies", ui);
			gui.totalFluffiesLabelTween = Tween<TweenScale>(gui.totalFluffiesLabel);
			gui.silverKeysGameObject = Obj("SilverKeys", ui);
			gui.silverKeysLabel = Label("SilverKeysCount", gui.silverKeysGameObject.transform);
			gui.silverKeysLabelTween = Tween<TweenScale>(gui.silverKeysLabel);
			gui.silverKeysSprite = Add<UI2DSprite>("SilverKeyIcon", gui.silverKeysGameObject.transform);
			gui.silverKeysSpriteToAnimate = Add<UI2DSprite>("FlyingSilverKey", gui.silverKeysGameObject.transform);
			// The flying silver key moves and fades, with 1.2 as Tween's second argument for both
			// tweens.
			gui.silverKeysGainedPositionTween = Tween<TweenPosition>(gui.silverKeysSpriteToAnimate, 1.2f);
			gui.silverKeysGainedAlphaTween = Tween<TweenAlpha>(gui.silverKeysSpriteToAnimate, 1.2f);
			gui.darkEdges = Obj("DarkEdges", ui);
			gui.backyardButton = Obj("BackyardSign", ui);
			gui.mapButton = Obj("MapSign", ui, false);
			Button("SettingsButton", ui, gui, "settingsButtonClicked");

			var settings = gui.settingsWindow = Obj("SettingsWindow", ui, false);
			gui.settingsScaleTween = Tween<TweenScale>(settings.transform);
			gui.soundToggle = Toggle("SoundToggle", settings.transform, gui, "soundOnOffButtonClicked");
			gui.vibrationToggle = Toggle("VibrationToggle", settings.transform, gui, "vibrationOnOffButtonClicked");
			Button("WatchIntroButton", settings.transform, gui, "watchIntroClicked");
			// The nick button is made with no click target here.
			gui.nameChangeButton = Button("ChangeNickButton", settings.transform, null, null);
			Button("SettingsExitButton", settings.transform, gui, "settingsExitButtonClicked");
			Leaderboards.DebugButtons(gui);

			var castle = gui.unlockChallengeLevelWindow = Obj("CastleUnlockWindow", ui, false);
			gui.challTween = Tween<TweenScale>(castle.transform);
			gui.challLevelName = Label("CastleName", castle.transform);
			gui.challSilverKeysLabel = Label("PlayersKeys", castle.transform);
			gui.challSilverKeysReqLabel = Label("KeysNeeded", castle.transform);
			gui.challSilverKeysReqLabelTween = Tween<TweenPosition>(gui.challSilverKeysReqLabel);
			gui.challUnlockButtton = Button("UnlockButton", castle.transform, gui, "challUnlockButtonClicked");
			Button("CastleExitButton", castle.transform, gui, "challExitButtonClicked");

			// The map controller and the GUI share one dialog controller; credits get a dialog of
			// their own.
			controller.dialogController = gui.dialogController = Dialog("Dialog", ui);
			gui.creditsController = Dialog("CreditsDialog", ui);
			MapWindows.Build(gui, controller); // the backyard, the nick dialog, the tutorials, credits, reset and redeem; the shop is built by PowerupsAndParts.Map
			Wire(gui);
			// These fields are read right after MapWindows.Build and Wire, so they must be set by
			// then; a null one throws a NullReferenceException here.
			UnderWindow(gui.inputDialogController, gui.inputDialogController.window);
			foreach (var hidden in new[] { gui.backyardTutorial.window, gui.shopController.window, gui.fluffySpeech.speechBubbleStandard })
				hidden.SetActive(false);
			PowerupsAndParts.Map(gui);

			var start = LevelStart(ui, controller, gui.uiCamera);

			// The levels, left to right, each with a path from the one before.
			var normals = LevelsManager.levels ?? new DRANERIXLevel[0];
			var specials = LevelsManager.specialLevels ?? new DRANERIXLevel[0];
			// perPart uses integer division over specials + 1 parts. With 10 normal and 2 special
			// levels, (10 + 2) / 3 = 4: parts 1 and 2 get 4 normals and a castle each, and the
			// last part's Take of normals.Length gets the remaining 2.
			int perPart = (normals.Length + specials.Length) / (specials.Length + 1), spot = 0;
			// Lays levels on a zigzag 4 units apart, with y alternating 0 and 2; from is the spot
			// before. Spot 3, for example, is at (12, 2), coming from (8, 0). spot is shared and
			// counts every placed level, castles included.
			Level Place(int number, Transform part)
			{
				var at = new Vector3(4 * spot, spot % 2 * 2, 0);
				var from = new Vector3(4 * spot - 4, (spot + 1) % 2 * 2, 0);
				spot++;
				return LevelObject("Level" + number, part, at, from, start);
			}
			controller.mapParts = Enumerable.Range(0, specials.Length + 1).Select(p =>
			{
				var part = Add<MapPart>("MapPart" + (p + 1));
				// Normal levels are placed before the part's castle, so the castle takes the next
				// spot after them.
				part.levels = normals.Skip(p * perPart).Take(p == specials.Length ? normals.Length : perPart).Select(l => Place(l.levelNumber, part.transform)).ToArray();
				if (p < specials.Length) part.specialLevel = Place(specials[p].levelNumber, part.transform);
				return part;
			}).ToArray();
			pan.leftEdge = Obj("LeftEdge").At(-10, 0).transform;
			// After n levels spot is n and the last level sits at x 4(n - 1), so 4n + 6 puts the
			// right edge 10 past it. That mirrors the left edge at -10, 10 before the first level.
			pan.rightEdge = Obj("RightEdge").At(4 * spot + 6, 0).transform;
			pan.topEdge = Obj("TopEdge").At(0, 8).transform;
			pan.bottomEdge = Obj("BottomEdge").At(0, -8).transform;
		}

		/// <summary>The level start window; Leaderboards.Lists lays out its high-score lists.</summary>
		static LevelStartUI LevelStart(Transform ui, MapController controller, Camera uiCamera)
		{
			var start = Add<LevelStartUI>("LevelStartUI", ui);
			start.mapController = controller;
			start.uiCamera = uiCamera;
			var window = start.window = Obj("LevelStartWindow", start.transform, false);
			start.animateWindowTweenScale = Tween<TweenScale>(window.transform);
			start.animateWindowTweenScale.onFinished.Add(new EventDelegate(start, "windowAnimationComplete"));
			var number = Label("LevelNumber", window.transform);
			var castleName = Label("CastleLevelName", window.transform);
			var highScore = Label("HighScore", window.transform);
			start.distanceNumberLabel = Label("Distance", window.transform);
			start.levelStars = Enumerable.Range(1, 3).Select(i => { var star = Add<UISprite>("LevelStar" + i, window.transform); star.spriteName = "star"; return star; }).ToArray();
			var fluffies = start.fluffyNGUIManager = Add<FluffiesNGUIManager>("Fluffies", window.transform);
			fluffies.fluffySprites = Enumerable.Range(1, 3).Select(i => Add<UI2DSprite>("Fluffy" + i, fluffies.transform)).ToArray();
			fluffies.savedLabel = Label("FluffiesSaved", fluffies.transform);
			Button("StartButton", window.transform, start, "startLevelButtonClicked");
			Button("ExitButton", window.transform, start, "exitButtonClicked");
			Button("BackButton", window.transform, start, "backButtonPressedAndroid");

			// The high-score window starts hidden inside the start window. Its level-name label
			// gets empty text and false.
			var scores = start.highscoresWindow = Obj("HighScoresWindow", window.transform, false);
			var scoresNumber = Label("HighScoresLevelNumber", scores.transform);
			var scoresName = Label("HighScoresLevelName", scores.transform, "", false);
			start.highScoresLevelNumber = scoresNumber.gameObject;
			start.highScoresLevelLabel = Label("HighScoresLevelLabel", scores.transform, "level").gameObject;
			start.highScoresLevelName = scoresName.gameObject;
			// The number and castle-name labels each appear twice, in the window and in the
			// high-score panel, so both lists carry both.
			start.levelNumberLabels = new[] { number, scoresNumber };
			start.specialLevelNames = new[] { castleName, scoresName };
			start.highscoreLabels = new[] { highScore };
			start.hasCompletedLevelObjects = new[] { highScore.gameObject };
			start.hasNotCompletedLevelObjects = new[] { Label("NewLevel", window.transform, "new level").gameObject };
			start.isViewingNormalLevelObjects = new[] { number.gameObject, start.distanceNumberLabel.gameObject };
			start.isViewingSpecialLevelObjects = new[] { castleName.gameObject };
			Leaderboards.Lists(start, scores);
			// The abilities over the four levels, in the order they teach them; a level's tutorial shows the first of its own.
			start.abilityData = Add<AbilityData>("AbilityData");
			// Each pair becomes an Ability with its level and sprite path, e.g. GLIDE at level 4
			// gets "Abilities/GLIDE" from the enum name.
			start.abilityData._abilities = new (Ability.AbilityType type, int level)[]
			{
				(ATTACK_1, 1), (SINGLE_JUMP, 1), (SINGLE_JUMP_HOLD, 1), (NINJA_BONUS, 1), (DOUBLE_JUMP_HOLD, 2), (DOUBLE_JUMP, 2), (ATTACK_2, 2),
				(QUICK_JUMP, 3), (ATTACK_3, 3), (JUMP_ATTACK, 3), (GLIDE, 4),
			}.Select(a => new Ability { type = a.type, atLevel = a.level, spriteName = "Abilities/" + a.type }).ToArray();
			Wire(start);
			// As in the results window, every direct child except the window is moved into the
			// high-score window after Lists and Wire.
			foreach (var t in start.transform.Cast<Transform>().Where(t => t != window.transform)) t.SetParent(scores.transform, false);
			return start;
		}

		/// <summary>
		/// One clickable map level at its position. It has 3D and 2D box colliders, a button with
		/// click sounds, the Level linked to the start window, friend slots, and a path point
		/// toward the previous spot. It also gets its number text, background, particles, state
		/// labels and three star labels.
		/// </summary>
		static Level LevelObject(string name, Transform part, Vector3 at, Vector3 from, LevelStartUI start)
		{
			var go = Obj(name, part);
			go.transform.position = at;
			go.AddComponent<BoxCollider>();
			go.AddComponent<BoxCollider2D>();
			go.AddComponent<UIButton>();
			go.AddComponent<ButtonClickSounds>();
			go.AddComponent<Animation>();
			var level = go.AddComponent<Level>();
			level.levelStartUI = start;
			Leaderboards.FriendSlots(name, go.transform);
			// The Point is placed in world space halfway between the two spots, e.g. (10, 1)
			// between (12, 2) and (8, 0).
			Obj("Point", Obj("Path", go.transform).transform).transform.position = (at + from) / 2;
			level.levelNumberObject = Obj(name + "Number", go.transform);
			level.levelNumberTextMesh = level.levelNumberObject.AddComponent<TextMesh>();
			level.backgroundRenderer = Add<SpriteRenderer>(name + "Background", go.transform);
			level.particleEffect = Obj(name + "Particles", go.transform);
			// The lock label is made plainly; the silver key, gate and flag labels are made with
			// false.
			level.levelLock = Label(name + "Lock", go.transform, "locked").gameObject;
			level.silverKeyGameObject = Label(name + "SilverKey", go.transform, "silver key", false).gameObject;
			level.playableGraphics = Label(name + "Gate", go.transform, "open gate", false).gameObject;
			level.completedSpecialLevelGraphics = Label(name + "Flag", go.transform, "conquered", false).gameObject;
			var stars = Add<StarHolder>(name + "Stars", go.transform);
			stars.stars = Enumerable.Range(1, 3).Select(i => Label(name + "Star" + i, stars.transform, "star").gameObject).ToArray();
			return level;
		}

		/// <summary>The intro: its scripts, a screen-wide button that takes the player's taps, and the skip button it shows.</summary>
		public static void Intro()
		{
			var intro = Obj("Intro");
			var ending = intro.AddComponent<IntroEndingBehaviour>();
			ending.animator = intro.AddComponent<Animator>();
			intro.AddComponent<IntroSoundTriggers>();
			intro.AddComponent<IntroAnimation>();
			// Both buttons are made with a null parent; the screen-wide one calls sceneClicked on
			// the ending script.
			Button("IntroScreen", null, ending, "sceneClicked");
			ending.skipIntroButton = Button("SkipIntroButton", null, ending, "skipIntroButtonClicked", false).gameObject;
		}

		/// <summary>
		/// Stands in for the intro's animation, which the engine stand-in does not play: it sends the animation's events to
		/// the intro's scripts at their times, as the Animator would, and introAnimationEnded at the intro's end.
		/// </summary>
		class IntroAnimation : MonoBehaviour
		{
			/// <summary>
			/// Times are absolute seconds from Start, listed in rising order, with
			/// introAnimationEnded at 15.
			/// </summary>
			static readonly (float at, string message)[] events = { (0f, "startBackgroundMusic"), (5f, "playThunder"), (6f, "playEvilLaugh"), (9f, "playSpraySound"), (15f, "introAnimationEnded") };

			/// <summary>
			/// Unity runs an IEnumerator Start as a coroutine. SendMessage calls the named method
			/// on every script on the Intro object.
			/// </summary>
			IEnumerator Start()
			{
				float now = 0f;
				foreach (var (at, message) in events)
				{
					// Waits only the gap since the last event, e.g. 1 s between thunder at 5 and
					// the laugh at 6, so the waits add up to the listed times.
					yield return new WaitForSeconds(at - now);
					now = at;
					SendMessage(message);
				}
			}
		}




	}
}
