/*
 * Plays level 1 in the running game through tap, hold and click commands to check running,
 * jumping, attacks, glides, pickups, checkpoints, the goal's results and lives. StartLevel opens a
 * level as a new player would and marks the given abilities as learnt in a callback that runs
 * before the level starts. It then waits until the level's start sequence has begun. The
 * controller and the ninja are looked up again on each use, so a second StartLevel inside a test
 * reaches the new level's objects.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class LevelSceneTests
{
	/// <summary>
	/// Finds the new Controller object after each level load, and yields null while no level scene
	/// is loaded.
	/// </summary>
	static LevelController controller => GameObject.Find("Controller")?.GetComponent<LevelController>();
	static CharacterBehaviour ninja => CharacterBehaviour.instance;

	/// <summary>A new player's game opens a level as the map's start button does, with abilities the map hands on (learnt earlier).</summary>
	static void StartLevel(int level, params Ability.AbilityType[] abilities)
	{
		// Granting the abilities in the callback makes them present before the level starts.
		GameRun.OpenLevel(level, () => GameRun.Learnt(abilities));
		Assert.True(EngineHost.RunUntil(() => controller != null && controller.hasStartedGameSequence, 10f));
	}

	[Fact]
	public void TheNinjaRunsAlongTheLevelAndTheDistanceLeftCountsDown()
	{
		StartLevel(1);
		// Level 1 starts with 30 meters left.
		Assert.Contains("DISTANCE LEFT: 30", Example.Commands.Screen());
		EngineHost.Seconds(2f);

		Assert.Equal(CharacterBehaviour.PlayerState.Running, ninja.currentState);
		// After two seconds of running, the ninja's x must lie between 20 and 40, and the meters
		// left must have dropped from 30 to between 20 and 29.
		Assert.InRange(ninja.transform.position.x, 20f, 40f);
		Assert.InRange(controller.metersLeft, 20, 29);
		// The spawner holds six jumpBlocks parts at this point.
		Assert.Equal(6, controller.spawnedObjects.transform.Cast<Transform>().Count(t => t.name.StartsWith("jumpBlocks")));
	}

	[Fact]
	public void TapsJumpHoldingJumpsHigherADoubleJumpNeedsItsAbilityAndTheButtonsAttackAndGlide()
	{
		StartLevel(1);
		// Records the highest y seen in each frame for 1.2 seconds after the command. The hook
		// stays set until the next call replaces it.
		float Peak(string command)
		{
			float peak = 0f;
			EngineHost.beforeUpdate = () => peak = Math.Max(peak, ninja.transform.position.y);
			Example.Commands.Run(command);
			EngineHost.Seconds(1.2f);
			return peak;
		}
		// Holding for half a second must reach more than 2 units higher than a single tap.
		Assert.True(Peak("hold 1000 400 0.5") > Peak("tap 1000 400") + 2f);
		// Without DOUBLE_JUMP, the second tap in the air does nothing, so the jump count stays at
		// 1.
		Example.Commands.Run("tap 1000 400");
		Example.Commands.Run("tap 1000 400");
		Assert.Equal((CharacterBehaviour.PlayerState.Jumping, 1), (ninja.currentState, ninja.jumpCount));

		// A second start, this time with the abilities, replaces the first level.
		StartLevel(1, Ability.AbilityType.DOUBLE_JUMP, Ability.AbilityType.ATTACK_1, Ability.AbilityType.GLIDE);
		Assert.Contains("[hitButton]", Example.Commands.Screen());
		Example.Commands.Run("tap 1000 400");
		// Five frames between the taps put the second tap in the air, which makes it the double
		// jump.
		Example.Commands.Run("frames 5");
		Example.Commands.Run("tap 1000 400");
		Assert.Equal(2, ninja.jumpCount);
		// Waits for the landing so that the attack starts from running.
		EngineHost.RunUntil(() => ninja.grounded && ninja.currentState.Equals(CharacterBehaviour.PlayerState.Running), 3f);

		Example.Commands.Run("click hitButton");
		Assert.Equal(CharacterBehaviour.PlayerState.Attacking, ninja.currentState);
		// The attack must be over within 0.6 seconds.
		EngineHost.Seconds(0.6f);
		Assert.Equal(CharacterBehaviour.PlayerState.Running, ninja.currentState);

		Example.Commands.Run("click glideButton");
		Assert.Equal(CharacterBehaviour.PlayerState.Gliding, ninja.currentState);
	}

	[Fact]
	public void AQuickDoubleJumpShowsItsEffectFor065Seconds()
	{
		StartLevel(1, Ability.AbilityType.DOUBLE_JUMP, Ability.AbilityType.QUICK_JUMP);
		var emission = ninja.fastJumpEffectGameObject.GetComponent<ParticleSystem>();
		// Emission is switched off first, so it being on afterwards shows that the quick double
		// jump switched it on.
		emission.enableEmission = false;
		foreach (var command in new[] { "tap 1000 400", "frames 3", "tap 1000 400", "frames 1" }) Example.Commands.Run(command);
		Assert.True(ninja.jumpCount == 2 && emission.enableEmission);
		Assert.Empty(EngineHost.exceptions);
		// The effect is still on at 0.55 seconds and off by 0.65 seconds.
		EngineHost.Seconds(0.55f);
		Assert.True(emission.enableEmission);
		EngineHost.Seconds(0.1f);
		Assert.False(emission.enableEmission);
	}

	[Fact]
	public void PickupsCountAndAnAttackKillsAnEnemyThatDropsItsDNA()
	{
		StartLevel(1, Ability.AbilityType.ATTACK_1);
		Assert.True(EngineHost.RunUntil(() =>
		{
			// Each frame, this closes any tutorial and attacks when an enemy is 1.5 to 3.5 units
			// ahead, until one enemy is killed.
			if (GameObject.Find("TutorialOk") != null) Example.Commands.Run("click TutorialOk");
			if (GameRun.EnemyAhead(1.5f, 3.5f)) Example.Commands.Run("click hitButton");
			return controller.killedEnemies > 0;
		}, 10f));
		EngineHost.Seconds(3f);

		// Potions 3, coins 3 (10 each), the killed enemy's 3 DNA and one more found on the way.
		Assert.Equal((3, 30, 3, 4), ((int)controller.potions, (int)ninja.ninjaBonusTotal, (int)UserData.Instance.dnaFromEnemies, (int)UserData.Instance.dnaStash));
		// The DNA label shows the stash amount.
		Assert.Equal(UserData.Instance.dnaStash.ToString(), GameObject.Find("dnaLabel").GetComponent<UILabel>().text);
	}

	[Fact]
	public void ADropKickFromTheGlideButtonThatKillsAnEnemyGivesTheJumpsBackAndACombo()
	{
		StartLevel(1, Ability.AbilityType.GLIDE, Ability.AbilityType.JUMP_ATTACK);
		Assert.True(EngineHost.RunUntil(() =>
		{
			if (GameObject.Find("TutorialOk") != null) Example.Commands.Run("click TutorialOk");
			return GameRun.EnemyAhead(1.5f, 3.5f);
		}, 10f));
		// A tap, then four frames in the air, then the glide button performs the drop kick.
		foreach (var command in new[] { "tap 1000 400", "frames 4", "click glideButton" }) Example.Commands.Run(command);
		Assert.True(EngineHost.RunUntil(() => controller.killedEnemies > 0, 1f));
		// After the kill the ninja is still in the air, its jump count is back to 0, and its combo
		// is 1.
		Assert.Equal((false, 0, 1), (ninja.grounded, ninja.jumpCount, (int)ninja.combo));
	}

	[Fact]
	public void PassingACheckpointShowsItAndTheSpawnerRemembersIt()
	{
		StartLevel(1);
		// Jumps enemies until the spawner records a checkpoint. The half second lets the banner
		// appear.
		Assert.True(GameRun.RunJumpingEnemies(() => controller.obstacleSpawner.lastCheckpoint != null));
		EngineHost.Seconds(0.5f);

		Assert.Contains("CHECKPOINT!", Example.Commands.Screen());
		// The recorded checkpoint has a CheckpointBehaviour child, counting inactive children too.
		Assert.NotNull(controller.obstacleSpawner.lastCheckpoint.GetComponentInChildren<CheckpointBehaviour>(true));
	}

	[Fact]
	public void AtTheGoalTheFluffiesGetThePotionsAndTheResultIsSavedAndShown()
	{
		StartLevel(1);
		Assert.True(GameRun.RunJumpingEnemies(() => controller.hasChestKey));
		Assert.Contains("GoldenKeyIcon: (gold key)", Example.Commands.Screen());
		Assert.Contains(": " + GlobalStates.ChestKeyFoundString, Example.Commands.Screen());
		// The stash is read once the ninja can collect while idle at the goal, so the chest's DNA
		// is measured from that point.
		Assert.True(GameRun.RunJumpingEnemies(() => ninja.isAbleToTakeCollectablesEvenIfIdle, 60f));
		int stash = UserData.Instance.dnaStash;
		Assert.True(GameRun.RunJumpingEnemies(() => GameObject.Find("ResultsWindow") != null, 60f));
		EngineHost.Seconds(12f);
		string screen = Example.Commands.Screen();

		// Each pickup counts once: four of the level's five potions and four coins; every DNA of the chest reaches the ninja.
		Assert.Contains("PotionsCollected: 4 x 50", screen);
		Assert.Contains("NinjaBonus: +40", screen);
		Assert.Equal(stash + MapBridge.get().getCurrentLevel().dnaInChest, (int)UserData.Instance.dnaStash);
		// Four potions save the fluffies needing 1 and 3 potions but not the one needing 5: two stars.
		Assert.Equal(2, (int)controller.starsEarnedThisLevel);
		Assert.Contains("FluffiesNotSaved: 1", screen);
		Assert.Contains("ResultsScore: " + (int)controller.calculatedScore, screen);
		// The score is potions times 50, plus the ninja bonus, plus the time bonus. For example, 4
		// potions and a bonus of 40 give 240 before the time bonus.
		Assert.Equal(controller.potions * 50 + (int)ninja.ninjaBonusTotal + (int)ninja.timeBonusTotal, (int)controller.calculatedScore);
		var saved = UserData.Instance.getLevelResult(1);
		Assert.Equal((2, 2, (int)controller.calculatedScore), (saved.levelStars, saved.levelFluffiesSaved, saved.levelScore));
		// The result is also written to a backend "LevelResult" row, with the same score.
		var row = Parse.ParseObject.GetQuery("LevelResult").WhereEqualTo("levelNumber", 1).FindAsync().Result.Single();
		Assert.Equal(saved.levelScore, row.Get<int>("levelScore"));

		Example.Commands.Run("click ContinueButton");
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "MapScene", 5f));
		// Continuing returns to the map with level 1 marked as completed and as the last level
		// attempted.
		Assert.Equal((true, 1, 1), (MapController.completedLastLevel, MapController.lastLevelAttempted, (int)UserData.Instance.lastCompletedLevel));
	}

	[Fact]
	public void LivesAreLostFromTheFrontAndAnExtraHeartIsAFourthLife()
	{
		StartLevel(1);
		var lives = controller.lifeManager;
		// Includes inactive lives. Each active life shows its sprite name and each inactive one
		// shows "-".
		string Hearts() => string.Join(",", lives.GetComponentsInChildren<Life>(true).Select(l => l.gameObject.activeSelf ? l.GetComponent<UISprite>().spriteName : "-"));

		Assert.Equal("heart,heart,heart,-", Hearts());
		lives.addExtraLife();
		Assert.Equal(4, lives.getLifesLeft());
		// playerLostALife returns false on the loss that uses up the last life. After the refill
		// brings back four lives, four losses give true, true, true, false.
		Assert.True(lives.playerLostALife());
		lives.refillALife();
		Assert.Equal(new[] { true, true, true, false }, Enumerable.Range(0, 4).Select(_ => lives.playerLostALife()));
		Assert.Equal(0, lives.getLifesLeft());
		// Resetting returns to three hearts and hides the extra slot again.
		lives.resetAllLives();
		Assert.Equal("heart,heart,heart,-", Hearts());
	}
}
