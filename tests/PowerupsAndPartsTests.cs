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

		for (int i = 0; i < 20; i++) { EngineHost.Seconds(0.25f); System.IO.File.AppendAllText("/tmp/i6run/dbg.log", $"x={X:F1} y={ninja.transform.position.y:F1} vx={ninja.rigidbody2D.velocity.x:F1} st={ninja.currentState} lives={controller.lifeManager.getLifesLeft()} holes={string.Join(",", UnityEngine.Object.FindObjectsOfType<HoleBehaviour>().Select(h => h.transform.position.x))}\n"); }
		Assert.True(Until(() => controller.lifeManager.getLifesLeft() == 2));
		Assert.True(Until(() => controller.gui.showPowerupsButton.activeSelf, 10f));
		EngineHost.Seconds(3.1f);
		Assert.DoesNotContain("ShowPowerupsButton", Example.Commands.Screen());
		Assert.Equal(State.Running, ninja.currentState);
		Assert.True(ninja.activePowerup == bought && ninja.fastRunOn && bought.timePassed < 1f);
	}
}
