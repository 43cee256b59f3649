using System;
using System.Linq;
using UnityEngine;
using Xunit;
using State = CharacterBehaviour.PlayerState;

public class PowerupsAndPartsTests
{
	static LevelController controller => GameObject.Find("Controller")?.GetComponent<LevelController>();
	static CharacterBehaviour ninja => CharacterBehaviour.instance;
	static float X => ninja.transform.position.x;
	static bool Until(Func<bool> condition, float seconds = 30f) => EngineHost.RunUntil(condition, seconds);
	static string Do(params string[] commands) { foreach (var c in commands) Example.Commands.Run(c); return Example.Commands.Screen(); }
	/// <summary>The active component (on the object of that name), once the level has shown it.</summary>
	static T Find<T>(string name = null) where T : Component
	{
		T found = null;
		Until(() => (found = UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => name == null || c.name == name)) != null);
		return found;
	}

	/// <summary>A new player with this much DNA opens the level as the map's start button does (with the abilities, one taught here); the power-ups panel or a tutorial is up or the run has begun.</summary>
	static void StartLevel(int level, int dna = 0, Ability.AbilityType? taught = null)
	{
		GameRun.Start(GameRun.NewFolder());
		Until(() => Application.loadedLevelName == "IntroScene", 10f);
		UserData.Instance.dnaStash = dna;
		if (taught != null) AbilityData.abilities = Enum.GetValues<Ability.AbilityType>().Select(t => new Ability { type = t, atLevel = t == taught ? level : 99 }).ToArray();
		MapBridge.get().currentLevelNumber = level;
		H.loadLevel("LevelScene");
		Assert.True(Until(() => controller != null && (controller.hasStartedGameSequence || controller.gui.skipPowerupsButton.activeInHierarchy || controller.gui.tutorialPanel.activeSelf), 10f));
	}

	/// <summary>Runs on, tapping to jump each enemy and hole ahead, until the condition holds.</summary>
	static bool RunJumping(Func<bool> until, float seconds = 30f) => Until(() =>
	{
		if (ninja.grounded && (UnityEngine.Object.FindObjectsOfType<EnemyBehaviour>().Any(e => !e.isDead && e.transform.position.x - X is > 4.5f and < 7f) || UnityEngine.Object.FindObjectsOfType<HoleBehaviour>().Any(h => h.transform.position.x - X is > 4f and < 6f)))
			Example.Commands.Run("tap 1000 400");
		return until();
	}, seconds);

	[Fact]
	public void StartPowerupsAreBoughtForDNAOrOpenTheShopAndAreOfferedAgainAfterALostLife()
	{
		StartLevel(2, dna: 7);
		string screen = Example.Commands.Screen();
		Assert.Contains("PowerupSlot1Price: 5 DNA", screen);
		Assert.Contains("PowerupSlot2Price: SHOP", screen);
		Assert.Contains("PowerupSlot1Icon: (PowerupFastRun)", screen);

		Assert.Contains("DNAShopStash: 7", Do("click PowerupSlot2Buy"));
		Assert.Contains("[PowerupSlot1Buy]", Do("click DNAShopExitButton"));
		Assert.Contains("PowerupsDNATank: 2", Do("click PowerupSlot1Buy"));
		Assert.True(Until(() => ninja.activePowerup != null, 5f));
		var bought = ninja.activePowerup;
		Assert.True(bought.isPurchased && ninja.fastRunOn && !controller.gui.powerupsPanel.activeSelf);

		Assert.True(Until(() => controller.lifeManager.getLifesLeft() == 2));
		Assert.True(Until(() => controller.gui.showPowerupsButton.activeSelf, 10f));
		EngineHost.Seconds(3.1f);
		Assert.DoesNotContain("ShowPowerupsButton", Example.Commands.Screen());
		Assert.Equal(State.Running, ninja.currentState);
		Assert.True(ninja.activePowerup == bought && ninja.fastRunOn && bought.timePassed < 1f);
	}

	[Fact]
	public void APowerUpPickedUpWorksOnTheNinjaForItsTimeAndGivesWayToTheNextOne()
	{
		StartLevel(4, dna: 15);
		Do("click PowerupSlot2Buy");
		Assert.True(Until(() => ninja.infJumpsOn && !controller.noInput, 5f));
		Assert.Contains("ActivePowerup: (PowerupInfJumps)", Do("tap 1000 400", "frames 10", "tap 1000 400", "frames 10", "tap 1000 400"));
		Assert.Equal(3, ninja.jumpCount);

		// High up, he jumps over the acid shield; the next shield takes the jumps' place.
		Assert.True(Until(() => ninja.lightningShieldOn));
		Assert.True(!ninja.infJumpsOn && ninja.maxJumps == 2);
		Assert.True(Until(() => ninja.fireShieldOn));
		Assert.Contains("ActivePowerup: (PowerupFireShield)", Example.Commands.Screen());
		Assert.False(ninja.lightningShieldOn);
		Assert.True(Until(() => ninja.activePowerup == null, 11f));
		Assert.False(ninja.fireShieldOn);
		Assert.DoesNotContain("ActivePowerup", Example.Commands.Screen());
	}

	[Fact]
	public void TheShopInTheLevelStopsTheRunSellsAPowerUpAndLetsTheRunGoOnOrIsSkipped()
	{
		StartLevel(4, dna: 6);
		Do("click SkipPowerupsButton");
		Assert.True(Until(() => ninja.currentState.Equals(State.Idle) && X > 200f));
		string screen = Example.Commands.Screen();
		Assert.Contains("ShopKeeperSays: Power-ups for DNA!", screen);
		Assert.Contains("ShopPowerup1Price: 5", screen);
		Assert.Contains("ShopPowerup2Ribbon: SHOP", screen);
		Assert.Contains("StoreSkipLabel: Exit", screen);

		screen = Do("click ShopPowerup1", "frames 5");
		Assert.Contains("ShopKeeperSays: Thanks for shopping!", screen);
		Assert.Contains("dnaLabel: 1", screen);
		Assert.DoesNotContain("StoreSkipButton", screen);
		Assert.True(ninja.infJumpsOn && ninja.currentState.Equals(State.Running) && !controller.noInput);

		Do("click PauseButton", "click PauseRestartButton");
		Assert.True(Until(() => X < 5f) && Until(() => X > 230f && controller.gui.storeSkipButton.activeSelf));
		Assert.Contains("StoreSkipLabel: Skip", Example.Commands.Screen());
		Do("click StoreSkipButton");
		Assert.True(Until(() => X > 275f, 5f));
		Assert.Equal(State.Running, ninja.currentState);
	}

	[Fact]
	public void TheLevelsMovingPartsCarryTeleportMoveSlowAndBlockTheNinjaAndReactToHim()
	{
		StartLevel(4);
		Do("click SkipPowerupsButton");
		Assert.True(Until(() => ninja.isInCart));
		var cart = Find<CartBehaviour>();
		Assert.True(Until(() => cart.rigidbody2D.velocity.x > 9f, 2f));
		EngineHost.Seconds(1.2f);
		float x = X, cartX = cart.transform.position.x;
		EngineHost.Seconds(0.5f);
		Assert.True(ninja.isInCart && X - x is > 4f and < 6f);
		Assert.Equal(X - x, cart.transform.position.x - cartX, 0.3f);
		Assert.True(Until(() => !ninja.isInCart));
		Assert.True(X > 105f && cart.rigidbody2D.velocity.x == 0f);
		Assert.True(Until(() => controller.potions > 0, 2f));

		var area = Find<SpeedArea>().collider2D.bounds;
		Assert.True(Until(() => X > area.min.x + 1f));
		Assert.Equal(8f, ninja.rigidbody2D.velocity.x);
		Assert.True(Until(() => controller.noInputButStillShowControls));
		Assert.Contains("[jumpButton]", Do("tap 1000 400"));
		Assert.Equal(0, ninja.jumpCount);

		var bridge = GameObject.Find("BridgeSwitch").GetComponent<ActivateGameObject>().target;
		Assert.True(Until(() => bridge.activeSelf));
		EngineHost.Seconds(0.5f);
		Assert.True(Find<Animator>("Windmill").enabled && Find<HingeJoint2D>("Swing").enabled);
		var rock = Find<Rigidbody2D>("Rock");
		Assert.True(rock.velocity.x < 0f && Find<Transform>("RockDust").position == rock.transform.position);
	}

	[Fact]
	public void TutorialsShowWhereTaughtAndForTheFirstKeyAndOkClosesThem()
	{
		StartLevel(1, taught: Ability.AbilityType.ATTACK_1);
		var tutorial = controller.gui.tutorialPanel;
		Assert.True(Until(() => tutorial.activeSelf, 10f));
		Assert.Equal(0f, Time.timeScale);
		Do("click TutorialOk", "frames 20");
		Assert.True(!tutorial.activeSelf && Time.timeScale == 1f);

		Assert.True(RunJumping(() => tutorial.activeSelf));
		Assert.Contains("TutorialSprite: (Tutorials/FirstGoldKey)", Example.Commands.Screen());
		Do("click TutorialOk", "frames 20");
		Assert.True(!tutorial.activeSelf && controller.hasChestKey);
	}

	[Fact]
	public void PauseAndDevToolsDoWhatTheirButtonsSayAndTheMapOpensTheDNAShop()
	{
		StartLevel(1, dna: 9);
		Assert.Contains("[ResumeButton]", Do("click PauseButton"));
		Assert.Equal(0f, Time.timeScale);
		Assert.Contains("[SoundOffButton]", Do("click SoundOnButton"));
		Assert.False(Settings.get().SETTING_MUSIC);
		Assert.DoesNotContain("ResumeButton", Do("click ResumeButton", "frames 20"));
		Assert.Equal(1f, Time.timeScale);

		Do("click PauseButton", "click DevToolsButton", "click InfLivesClicked", "click DevToolsButton", "click setDNAStashZeroClicked");
		Assert.True(ninja.infiniteLives && UserData.Instance.dnaStash == 0);
		Assert.Contains("potionsLabel: 5", Do("click DevToolsButton", "click maxPotionsEnemiesClicked"));
		Assert.Contains("[hitButton]", Do("click DevToolsButton", "click unlockAbilitiesClicked"));
		Do("click DevToolsButton", "click completeLevelClicked");
		Assert.Equal(controller.obstacleSpawner.goalInstance.transform.position.x - 15f, X, 0.5f);
		Do("click PauseRestartButton");
		Assert.True(Until(() => X < 5f && controller.potions == 0, 10f));

		Do("click PauseButton", "click BackToMapButton");
		Assert.True(Until(() => Application.loadedLevelName == "MapScene", 10f));
		EngineHost.Seconds(3f);
		Assert.Contains("DNAShopStash: 0", Do("click DNAShopButton"));
		Assert.True(MapController.inputDisabled);
		Assert.DoesNotContain("DNAShopStash", Do("click DNAShopExitButton", "frames 2"));
		Assert.False(MapController.inputDisabled);
	}
}
