/*
 * Drives the game's loading path from end to end and checks the pieces it relies on. It runs a
 * first start on a fresh folder and then a second start on the same folder. It also covers looking
 * up normal and special levels, parsing level-part strings into parts and collectables, the round
 * trip of user data through the local cache, and the merging of level results. The first test
 * depends on order: the second start reads the level cache and the Parse user that the first start
 * left in the folder.
 */
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

public class LoadingSceneTests
{
	[Fact]
	public void FirstStartCreatesAGuestAndLaterStartsLogHimBackInWithCachedLevels()
	{
		string folder = GameRun.NewFolder();
		GameRun.Start(folder);
		// Waits at most 10 seconds for the loading scene to choose a next scene; the asserts below
		// fail if none was chosen.
		EngineHost.RunUntil(() => BetweenLevels.loadThisLevel != null, 10f);

		Assert.Equal("IntroScene", BetweenLevels.loadThisLevel);
		Assert.True(Tools.hasLoadedDataFromParseFirstTime);
		Assert.StartsWith("Guest", (string)UserData.Instance.nick);
		var bundled = Newtonsoft.Json.JsonConvert.DeserializeObject<LevelsData>(Resources.Load<TextAsset>("levelsdata").text);
		Assert.Equal(bundled.levels.Length, LevelsManager.levels.Length);
		Assert.Equal(bundled.specialLevels.Length, LevelsManager.specialLevels.Length);
		// Kept so the second start can be checked to log the same Parse user back in, not to
		// create a new one.
		string userId = Parse.ParseUser.CurrentUser.ObjectId;
		string username = Parse.ParseUser.CurrentUser.Username;
		// A login for the new guest that uses the username as the password is faulted.
		Assert.True(Parse.ParseUser.LogInAsync(username, username, default).IsFaulted);

		// The cached levels, not the bundled ones, are read on the next start.
		string cached = ObscuredPrefs.GetString("levelsData").Replace("First Steps", "From Cache");
		ObscuredPrefs.SetString("levelsData", cached);

		GameRun.Start(folder);
		EngineHost.RunUntil(() => BetweenLevels.loadThisLevel != null, 10f);

		Assert.Equal("MapScene", BetweenLevels.loadThisLevel);
		Assert.Equal(userId, Parse.ParseUser.CurrentUser.ObjectId);
		Assert.StartsWith("Guest", (string)UserData.Instance.nick);
		Assert.Equal("From Cache", LevelsManager.levels[0].levelName);
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void LevelNumbersMapToNormalAndSpecialLevels()
	{
		LevelsManager.levels = new[] { new DRANERIXLevel { levelNumber = 1, distanceGoal = 10 }, new DRANERIXLevel { levelNumber = 2 } };
		LevelsManager.specialLevels = new[] { new DRANERIXLevel { levelNumber = 10001, distanceGoal = 10 } };

		// Argument 0 yields the first entry and 10001 yields the special level. Arguments 2 and 3
		// yield null even though a level numbered 2 exists, so the argument is not matched against
		// levelNumber alone.
		Assert.Equal(1, LevelsManager.getLevelForArgs(0).levelNumber);
		Assert.Null(LevelsManager.getLevelForArgs(2));
		Assert.Null(LevelsManager.getLevelForArgs(3));
		Assert.Equal(10001, LevelsManager.getLevelForArgs(10001).levelNumber);
	}

	[Fact]
	public void LevelPartStringsGiveTheirPartsAndCollectables()
	{
		var level = new DRANERIXLevel();
		level.setLevelpartsFromParse(new[] { "L1_3-10*2c1xNC_GK", "L2_1xPTF_PU6_ZZ", "L1_4--3" });
		level.calculateNumberOfPotions();

		var first = level.levelParts[0];
		// For the first string the asserted fields are prefab ending L1_3, tier 1, part 3,
		// distance 10 after it, y offset 2 and a checkpoint; the third string shows that a
		// distance can be negative (-3).
		Assert.Equal(("L1_3", 1, 3, 10, 2, true), (first.prefabEnding, first.tier, first.part, first.distanceAfter, first.yOffset, first.isCheckpoint));
		Assert.Equal(new[] { LevelPart.CollectableType.NinjaCoin, LevelPart.CollectableType.GoldKey }, first.collectables);
		Assert.Equal(new[] { LevelPart.CollectableType.PotionFloating, LevelPart.CollectableType.FastRun, LevelPart.CollectableType.Empty }, level.levelParts[1].collectables);
		Assert.Equal(-3, level.levelParts[2].distanceAfter);
		// The gold key in the first part sets hasGoldKey, and calculateNumberOfPotions counts the
		// one floating potion in the second part.
		Assert.True(level.hasGoldKey);
		Assert.Equal(1, level.numberOfPotions);
	}

	[Fact]
	public void CachedUserDataComesBackAndFillsMissingCompletedLevels()
	{
		GameRun.Restart(GameRun.NewFolder());
		var data = new UserData { nick = "Ninja", dnaStash = 42, levelsCompleted = 2, silverKeysForLevels = new List<ObscuredInt> { 2 },
			goldKeysForLevels = new List<ObscuredInt>(), shopsVisited = new List<ObscuredInt>(), levelResults = new List<LevelResult> { LevelResult.createNew(2, 300, 3, 2, true) } };
		data.cacheSaveDataLocally();

		var loaded = new UserData();
		loaded.loadAllDataFromCachedPFUser();

		Assert.Equal("Ninja", (string)loaded.nick);
		Assert.Equal(42, (int)loaded.dnaStash);
		Assert.Equal(new[] { 2 }, loaded.silverKeysForLevels.Select(x => (int)x));
		Assert.Equal(300, loaded.getLevelResult(2).levelScore);
		// Only level 2 has a cached result, yet levelsCompleted is 2, so loading fills in level 1
		// as completed.
		Assert.True(loaded.getLevelResult(1).completed);
		Assert.True(loaded.loadDataSuccess);
	}

	[Fact]
	public void ALevelResultKeepsTheBestOfEachValue()
	{
		var data = new UserData { levelResults = new List<LevelResult>() };
		data.addOrChangeLevelResult(1, 100, 2, 1);
		data.addOrChangeLevelResult(1, 50, 3, 0);
		data.addOrChangeLevelResult(10001, 10, 1, 0);

		var result = data.getLevelResult(1);
		// Trace: (100, 2 stars, 1 fluffy) followed by (50, 3, 0) keeps score 100, stars 3 and
		// fluffies 1, and the special level 10001 does not raise levelsCompleted past 1.
		Assert.Equal((100, 3, 1, true), (result.levelScore, result.levelStars, result.levelFluffiesSaved, result.completed));
		Assert.Equal(1, (int)data.levelsCompleted);
	}
}
