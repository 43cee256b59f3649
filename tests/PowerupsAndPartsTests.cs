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
	static T Find<T>(string name = null) where T : Component => UnityEngine.Object.FindObjectsOfType<T>().First(c => name == null || c.name == name);

	/// <summary>A new player with this much DNA opens the level as the map's start button does; the power-ups panel is up or the run has begun.</summary>
	static void StartLevel(int level, int dna = 0, params Ability.AbilityType[] abilities)
	{
		GameRun.Start(GameRun.NewFolder());
		Until(() => Application.loadedLevelName == "IntroScene", 10f);
		UserData.Instance.dnaStash = dna;
		AbilityData.abilities = abilities.Length > 0 ? abilities.Select(t => new Ability { type = t, atLevel = level }).ToArray() : null;
		MapBridge.get().currentLevelNumber = level;
		H.loadLevel("LevelScene");
		Assert.True(Until(() => controller != null && (controller.hasStartedGameSequence || controller.gui.skipPowerupsButton.activeInHierarchy), 10f));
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

		Assert.True(Until(() => ninja.acidShieldOn));
		Assert.True(!ninja.infJumpsOn && ninja.maxJumps == 2);
		Assert.True(Until(() => ninja.fireShieldOn));
		Assert.Contains("ActivePowerup: (PowerupFireShield)", Example.Commands.Screen());
		Assert.False(ninja.acidShieldOn || ninja.lightningShieldOn);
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
}
