/*
 * Plays whole runs of a level to check start power-ups, the DNA shop and the in-level shop, each
 * power-up's effect and hand-over, and the level's moving parts, pause menu and dev tools.
 * StartLevel opens a level for a new player with a given DNA stash. It can also replace
 * AbilityData.abilities so that one ability is taught there. Tests then act through on-screen
 * commands and poll the ninja, LevelController and LevelSceneGUI with Wait until a condition
 * holds. Positions are read as the ninja's x (X), so many checks are distances along the level.
 */
using System;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;
using State = CharacterBehaviour.PlayerState;
using Obj = UnityEngine.Object;

public class PowerupsAndPartsTests
{
	/// <summary>
	/// Null until the level scene's Controller object exists, which StartLevel's wait relies on.
	/// </summary>
	static LevelController controller => GameObject.Find("Controller")?.GetComponent<LevelController>();
	static LevelSceneGUI gui => controller.gui;
	static CharacterBehaviour ninja => CharacterBehaviour.instance;
	static float X => ninja.transform.position.x;
	/// <summary>
	/// Runs the engine until the condition holds or the seconds run out (30 by default) and reports
	/// which happened.
	/// </summary>
	static bool Until(Func<bool> condition, float seconds = 30f) => EngineHost.RunUntil(condition, seconds);
	/// <summary>
	/// Fails the test if the condition never holds in time.
	/// </summary>
	static void Wait(Func<bool> condition, float seconds = 30f) => Assert.True(Until(condition, seconds));
	static string Do(params string[] commands) { foreach (var c in commands) Example.Commands.Run(c); return Example.Commands.Screen(); }
	static void Shows(string screen, params string[] seen) { foreach (var s in seen) Assert.Contains(s, screen); }

	/// <summary>
	/// Polls for an active component of type T, with the given name if one is given; if none
	/// appears within 30 seconds it returns null.
	/// </summary>
	static T Find<T>(string name = null) where T : Component
	{
		T found = null;
		Until(() => (found = Obj.FindObjectsOfType<T>().FirstOrDefault(c => name == null || c.name == name)) != null);
		return found;
	}

	/// <summary>A new player with this DNA opens the level as the map does; the power-ups panel or a tutorial is up, or the run has begun.</summary>
	static void StartLevel(int level, int dna = 0, Ability.AbilityType? taught = null)
	{
		GameRun.OpenLevel(level, () =>
		{
			UserData.Instance.dnaStash = dna;
			// Every ability type gets an entry: the chosen type is taught at this level and the
			// rest at 99.
			if (taught != null) AbilityData.abilities = Enum.GetValues<Ability.AbilityType>().Select(t => new Ability { type = t, atLevel = t == taught ? level : 99, spriteName = "Abilities/" + t }).ToArray();
		});
		// Returns once the run has begun or once the power-ups panel or a tutorial is up,
		// whichever comes first.
		Wait(() => controller != null && (controller.hasStartedGameSequence || gui.skipPowerupsButton.activeInHierarchy || gui.tutorialPanel.activeSelf), 10f);
	}

	[Fact]
	public void StartPowerupsAreBoughtForDNAOrOpenTheShopAndAreOfferedAgainAfterALostLife()
	{
		StartLevel(2, dna: 7);
		// With a stash of 7 and 3 DNA from enemies, slot 1 costs 5 and can be bought, slot 2 shows
		// SHOP, and the shop shows the stash of 7.
		UserData.Instance.addToDNAFromEnemies(3);
		Shows(Do(), "PowerupSlot1Price: 5 DNA", "PowerupSlot1Icon: (PowerupFastRun)", "PowerupSlot2Price: SHOP");
		Shows(Do("click PowerupSlot2Buy"), "DNAShopStash: 7");
		Shows(Do("click DNAShopExitButton"), "[PowerupSlot1Buy]");

		// Buying at 5 leaves 7 - 5 = 2 in the tank.
		Shows(Do("click PowerupSlot1Buy"), "PowerupsDNATank: 2");
		Wait(() => ninja.activePowerup != null, 5f);
		var bought = ninja.activePowerup;
		Assert.True(bought.isPurchased && ninja.fastRunOn);
		// Charged once, at the click; the DNA from enemies is no longer taken back.
		Assert.Equal((2, 0), ((int)UserData.Instance.dnaStash, (int)UserData.Instance.dnaFromEnemies));

		// After a lost life the power-ups button shows and is gone again within 3.1 seconds. The
		// same bought power-up is then on again with its timer near the start.
		Wait(() => controller.lifeManager.getLifesLeft() == 2);
		Wait(() => gui.showPowerupsButton.activeSelf, 10f);
		EngineHost.Seconds(3.1f);
		Assert.DoesNotContain("ShowPowerupsButton", Do());
		Assert.True(ninja.currentState.Equals(State.Running) && ninja.activePowerup == bought && ninja.fastRunOn && bought.timePassed < 1f);
	}

	[Fact]
	public void TheShopAddsADNAPackAndSavesTheStashOnlyWhenTheStoreAnswersPaid()
	{
		StartLevel(2);
		Shows(Do("click PowerupSlot2Buy", "click DNAPack1BuyButton"), "DialogMessage: The purchase was not completed. No DNA was added.", "DNAShopStash: 0", "[DNAPack1BuyButton]");
		Assert.Equal(0, (int)UserData.Instance.dnaStash);

		// Reset right after the purchase so later tests get the unpaid answer again.
		StoreBilling.answersPaid = true;
		string screen = Do("click DialogOk", "click DNAPack1BuyButton");
		StoreBilling.answersPaid = false;
		Shows(screen, "DNAShopStash: 100");
		Assert.DoesNotContain("DialogMessage", screen);
		// The stash of 100 reaches the saved uds string within 10 seconds.
		Wait(() => ObscuredPrefs.GetString("uds").Contains("\"dnaStash\":100"), 10f);
	}

	[Fact]
	public void APowerUpWorksOnTheNinjaForItsTimeAndGivesWayToTheNextOne()
	{
		StartLevel(4, dna: 15);
		Do("click PowerupSlot2Buy");
		Wait(() => ninja.infJumpsOn && !controller.noInput, 5f);
		// Three taps give three jumps, more than the normal maximum of 2 that is restored later.
		Shows(Do("tap 1000 400", "frames 10", "tap 1000 400", "frames 10", "tap 1000 400"), "ActivePowerup: (PowerupInfJumps)");
		Assert.Equal(3, ninja.jumpCount);

		// High up, he jumps over the acid shield; the next shield takes the jumps' place.
		Wait(() => ninja.lightningShieldOn);
		Assert.True(!ninja.infJumpsOn && ninja.maxJumps == 2);
		// Each shield replaces the power-up before it, and the fire shield ends within 11 seconds.
		Assert.True(Until(() => ninja.fireShieldOn) && !ninja.lightningShieldOn);
		Shows(Do(), "ActivePowerup: (PowerupFireShield)");
		Assert.True(Until(() => ninja.activePowerup == null, 11f) && !ninja.fireShieldOn);
		Assert.DoesNotContain("ActivePowerup", Do());

		// The other kinds, dropped at the ninja as the shop does.
		foreach (var (kind, on) in new (string, Func<bool>)[] { ("ExtraHeart", () => Do().Contains("Life4: (heart)")), ("SlowTime", () => Time.timeScale == 0.7f),
			("ThrowingStars", () => ninja.throwingStarsOn), ("ItemMagnet", () => ninja.itemMagnetOn), ("DamageShield", () => ninja.damageShieldOn) })
		{
			// Placed at the ninja's centre so he picks it up; each effect must show within a
			// second, with slow time showing as a time scale of 0.7.
			Obj.Instantiate(Resources.Load<GameObject>("Powerups/" + kind), ninja.playerCenterTransform.position, Quaternion.identity);
			Wait(on, 1f);
		}
	}

	[Fact]
	public void APowerUpBoughtAtTheRestartsPanelComesDownAtTheStartAndIsOnFromTheStart()
	{
		StartLevel(2, dna: 5);
		Do("click SkipPowerupsButton");
		// Restarting after x 30 returns the ninja to the start with the power-ups panel up, and a
		// power-up bought there is on before x 8.
		Wait(() => X > 30f);
		Do("click PauseButton", "click PauseRestartButton");
		Wait(() => gui.skipPowerupsButton.activeSelf);
		Assert.True(X < 1f);
		Do("click PowerupSlot1Buy");
		Wait(() => ninja.activePowerup != null, 5f);
		Assert.True(X < 8f && ninja.fastRunOn);
	}

	[Fact]
	public void TheItemMagnetPullsFloatingPickupsToTheNinja()
	{
		StartLevel(2, dna: 10);
		Do("click PowerupSlot2Buy");
		PotionBehaviour pulled = null;
		// Waits for a potion in the floating layer to be pulled, then for the pull to end with the
		// potion counted.
		Wait(() => (pulled = Obj.FindObjectsOfType<PotionBehaviour>().FirstOrDefault(p => p.isGettingSuckedByPlayer && p.gameObject.layer == LayerMask.NameToLayer("CollectableFloating"))) != null);
		Wait(() => !pulled.isGettingSuckedByPlayer && controller.potions > 0, 2f);
		Assert.True(ninja.itemMagnetOn);
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void SlowTimeStaysSlowAfterAPauseAndEndsWithTheLevel()
	{
		StartLevel(4, dna: 15);
		Do("click PowerupSlot1Buy");
		Wait(() => Time.timeScale == 0.7f, 5f);
		// Resuming must restore the time scale of 0.7, not the normal 1.
		Do("click PauseButton", "click ResumeButton", "frames 20");
		Assert.True(ninja.activePowerup.type == Powerup.PowerupType.SlowTime && Time.timeScale == 0.7f);
		// Left with the level, it leaves the map at normal speed.
		Do("click PauseButton", "click BackToMapButton");
		Wait(() => Application.loadedLevelName == "MapScene" && Time.timeScale == 1f, 10f);
	}

	[Fact]
	public void TheShopInTheLevelStopsTheRunSellsAPowerUpAndLetsTheRunGoOnOrIsSkipped()
	{
		StartLevel(4, dna: 1);
		Do("click SkipPowerupsButton");
		// With 1 DNA the run goes on until the ninja stands idle at the shop past x 200.
		Wait(() => ninja.currentState.Equals(State.Idle) && X > 200f);
		Wait(() => gui.storeSkipButton.activeSelf, 5f);
		// The first visit's gift of 5 DNA pays for one of them.
		Shows(Do(), "ShopKeeperSays: Power-ups for DNA!", "ShopPowerup1Price: 5", "ShopPowerup2Ribbon: SHOP", "StoreSkipLabel: Exit", "dnaLabel: " + (int)UserData.Instance.dnaStash);
		Assert.True(UserData.Instance.dnaStash > 1);
		string screen = Do("click ShopPowerup1", "frames 5");
		// 1 DNA plus the gift of 5 makes 6, and buying at 5 leaves 1.
		Shows(screen, "ShopKeeperSays: Thanks for shopping!", "dnaLabel: 1");
		Assert.DoesNotContain("StoreSkipButton", screen);
		Assert.True(ninja.infJumpsOn && ninja.currentState.Equals(State.Running) && !controller.noInput);

		Do("click PauseButton", "click PauseRestartButton");
		Wait(() => X < 5f && gui.skipPowerupsButton.activeSelf);
		Do("click SkipPowerupsButton");
		Wait(() => X > 230f && gui.storeSkipButton.activeSelf);
		// On this visit the exit button reads Skip, and skipping lets the run go on past x 275.
		Shows(Do(), "StoreSkipLabel: Skip");
		Do("click StoreSkipButton");
		Wait(() => X > 275f && ninja.currentState.Equals(State.Running), 5f);
	}

	[Fact]
	public void TheLevelsPartsCarryTeleportSlowAndBlockTheNinjaAndReactToHim()
	{
		StartLevel(4);
		Do("click SkipPowerupsButton");
		Wait(() => ninja.isInCart);
		var cart = Find<CartBehaviour>();
		// After 1.5 seconds in the cart, the ninja and the cart move the same distance, within
		// 0.3, over the next half second, and the cart runs near maxSpeed.
		EngineHost.Seconds(1.5f);
		float x = X, cartX = cart.transform.position.x;
		EngineHost.Seconds(0.5f);
		Assert.True(ninja.isInCart);
		Assert.Equal(X - x, cart.transform.position.x - cartX, 0.3f);
		Assert.InRange(cart.rigidbody2D.velocity.x, cart.maxSpeed - 0.5f, cart.maxSpeed + 0.5f);
		Wait(() => !ninja.isInCart);
		Assert.True(X > 105f && cart.rigidbody2D.velocity.x == 0f);
		// A velocity of 30 is cut to maxSpeedStrict within one frame.
		cart.rigidbody2D.velocity = new Vector2(30f, 0f);
		Do("frames 1");
		Assert.True(cart.rigidbody2D.velocity.x <= cart.maxSpeedStrict);

		var speed = Find<SpeedArea>().collider2D.bounds;
		Assert.True(Until(() => X > speed.min.x + 1f));
		float before = X;
		Do("frames 1");
		// In the speed area one frame moves the ninja 8 × 0.02 = 0.16, checked to three decimals.
		Assert.Equal(8f * 0.02f, X - before, 3);
		Wait(() => controller.noInputButStillShowControls);
		// Taps are ignored here: the jump button stays on screen but jumpCount stays 0.
		Shows(Do("tap 1000 400"), "[jumpButton]");
		Assert.Equal(0, ninja.jumpCount);
		// Left when the last of the ninja's colliders (the body, behind the detector) leaves.
		var area = Find<NoInputArea>().collider2D.bounds;
		// The distance by which a named collider's left edge has passed the area's right edge; it
		// is positive once the collider is out.
		float Left(string collider) => GameObject.Find(collider).collider2D.bounds.min.x - area.max.x;
		Assert.True(Until(() => Left("EnemyDetector") > 0f) && controller.noInputButStillShowControls);
		Assert.True(Until(() => !controller.noInputButStillShowControls, 1f) && Left("Body") > 0f);

		// Waits until the bridge switch has activated its target; then the windmill, the swing and
		// the rolling rock must be running, with the dust within 0.5 of the rock.
		Wait(() => GameObject.Find("BridgeSwitch").GetComponent<ActivateGameObject>().target.activeSelf);
		var rock = Find<Rigidbody2D>("Rock");
		EngineHost.Seconds(0.1f);
		Assert.True(Find<Animator>("Windmill").enabled && Find<HingeJoint2D>("Swing").enabled && rock.velocity.x < 0f);
		Assert.Equal(rock.transform.position.x, Find<Transform>("RockDust").position.x, 0.5f);
		// The potion that fell into the portal came out at its exit, ahead of the entry, and the ninja took it.
		Shows(Do(), "potionsLabel: 1");
	}

	[Fact]
	public void AMovingPlatformTurnsBackWhenItHasMovedItsDistance()
	{
		StartLevel(4);
		Do("click SkipPowerupsButton");
		var platform = Find<MovingPlatform>();
		// Steps the engine 200 times and records x. Any change of sign between steps counts as a
		// turn, including a change to or from 0 when the platform stands still.
		var xs = Enumerable.Range(0, 200).Select(_ => { EngineHost.Step(); return platform.transform.position.x; }).ToList();
		var directions = xs.Zip(xs.Skip(1), (a, b) => Math.Sign(b - a)).ToList();
		Assert.True(directions.Zip(directions.Skip(1), (a, b) => a != b).Count(turned => turned) >= 2);
		// The x range covered matches distanceX within 0.3.
		Assert.Equal(platform.distanceX, xs.Max() - xs.Min(), 0.3f);
	}

	[Fact]
	public void TutorialsShowWhereTaughtAndForTheFirstKeyAndOkClosesThem()
	{
		StartLevel(1, taught: Ability.AbilityType.ATTACK_1);
		var tutorial = gui.tutorialPanel;
		// The tutorial stops the game with a time scale of 0, and Ok restores it to 1.
		Assert.True(Until(() => tutorial.activeSelf, 10f) && Time.timeScale == 0f);
		Shows(Do(), "TutorialSprite: (Abilities/ATTACK_1)");
		Do("click TutorialOk", "frames 20");
		Assert.True(!tutorial.activeSelf && Time.timeScale == 1f);

		// Runs on, jumping the enemy, to the gold key.
		Assert.True(GameRun.RunJumpingEnemies(() => tutorial.activeSelf, 30f));
		Shows(Do(), "TutorialSprite: (Tutorials/FirstGoldKey)");
		Do("click TutorialOk", "frames 20");
		// Closing the gold-key tutorial leaves hasChestKey set.
		Assert.True(!tutorial.activeSelf && controller.hasChestKey);
	}

	[Fact]
	public void PauseAndDevToolsDoWhatTheirButtonsSayAndTheMapOpensTheDNAShop()
	{
		StartLevel(1, dna: 9);
		Shows(Do("click PauseButton", "click SoundOnButton"), "[ResumeButton]", "[SoundOffButton]");
		// Pausing stops time, and the sound button turns the music off.
		Assert.True(Time.timeScale == 0f && !Settings.get().SETTING_MUSIC);
		Assert.DoesNotContain("ResumeButton", Do("click ResumeButton", "frames 20"));
		Assert.Equal(1f, Time.timeScale);

		Do("click PauseButton", "click DevToolsButton", "click InfLivesClicked", "click DevToolsButton", "click setDNAStashZeroClicked");
		Assert.True(ninja.infiniteLives && UserData.Instance.dnaStash == 0);
		// Max potions shows 5, and unlocking abilities brings up hitButton.
		Shows(Do("click DevToolsButton", "click maxPotionsEnemiesClicked", "click DevToolsButton", "click unlockAbilitiesClicked"), "potionsLabel: 5", "[hitButton]");
		Do("click DevToolsButton", "click completeLevelClicked");
		// Completing the level puts the ninja 15 units before the goal, within 0.5.
		Assert.Equal(controller.obstacleSpawner.goalInstance.transform.position.x - 15f, X, 0.5f);
		Do("click PauseRestartButton");
		// Restarting takes the ninja back to the start and clears the potions.
		Wait(() => X < 5f && controller.potions == 0, 10f);

		Do("click PauseButton", "click BackToMapButton");
		Wait(() => Application.loadedLevelName == "MapScene", 10f);
		EngineHost.Seconds(3f);
		Shows(Do("click DNAShopButton"), "DNAShopTitle: DNA POWER SHOP", "DNAShopStash: 0");
		// The map disables its input while the shop is open and enables it again on exit.
		Assert.True(MapController.inputDisabled);
		// The map's own DNAShopButton is removed from the screen text so only the shop window's
		// entries count.
		Assert.DoesNotContain("DNAShop", Do("click DNAShopExitButton", "frames 2").Replace("[DNAShopButton]", ""));
		Assert.False(MapController.inputDisabled);
	}
}
