/*
 * Plays the map scene through its on-screen commands. It checks level states, star and fluffy
 * totals, the key count, camera drag and pinch, and the animation of what the last run gained. It
 * also covers castle unlocking with silver keys, the level window, skipping and replaying the
 * intro, and saved settings. Each test makes a new player with FirstStart, then writes progress
 * straight into UserData.Instance and the static flags on MapController before Reload opens the
 * map. The map reads that state as if a run had left it, and the static folder lets Restart start
 * the game again on the same saved data.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static Level.LevelState;

public class MapSceneTests
{
	/// <summary>
	/// Set by FirstStart and read by Restart, so Restart must follow a FirstStart in the same test.
	/// </summary>
	static string folder;

	/// <summary>A new player, with the progress that his runs would have left, opens the map.</summary>
	static void OpenMap(Action progress = null)
	{
		FirstStart();
		progress?.Invoke();
		Reload();
	}

	/// <summary>A new player's first start: the intro.</summary>
	static void FirstStart()
	{
		Gesture.HostReset();
		GameRun.Start(folder = GameRun.NewFolder());
		EngineHost.RunUntil(() => Application.loadedLevelName == "IntroScene", 10f);
	}

	/// <summary>Opens the map again; the last run's animation has not begun yet.</summary>
	static void Reload()
	{
		H.loadLevel("MapScene");
		// Only 0.4 seconds pass, so tests see the map before the gained-progress animation starts;
		// TheMapAnimatesWhatTheLastRunGained relies on this to read the old totals.
		EngineHost.Seconds(0.4f);
	}

	/// <summary>Starts the game again with the same folders: the map.</summary>
	static void Restart()
	{
		Gesture.HostReset();
		GameRun.Start(folder);
		EngineHost.RunUntil(() => Application.loadedLevelName == "MapScene", 10f);
		// Gives the map one more second after it has loaded before any command runs.
		EngineHost.Seconds(1f);
	}

	/// <summary>
	/// Runs each command in order through Example.Commands and returns the screen text afterwards,
	/// which the asserts search for "Name: value" lines and "[Button]" entries.
	/// </summary>
	static string Do(params string[] commands)
	{
		foreach (var command in commands) Example.Commands.Run(command);
		return Example.Commands.Screen();
	}

	static Level.LevelState State(string level) => GameObject.Find(level).GetComponent<Level>().levelState;

	/// <summary>
	/// Records a completed result with score 300; in these tests level 10001 is the castle.
	/// </summary>
	static void Won(int level, int stars = 3, int fluffies = 3) => UserData.Instance.addOrChangeLevelResult(level, 300, stars, fluffies);

	[Fact]
	public void TheMapShowsLevelsTotalsAndKeysAndPansAndZooms()
	{
		OpenMap(() => { Won(1, 2, 1); UserData.Instance.silverKeysAmount = 1; UserData.Instance.lastCompletedLevel = 1; });
		string screen = Do("wait 1");

		// With only level 1 won, level 2 is open while the castle 10001 and level 3 stay locked.
		Assert.Equal(new[] { Completed, Unlocked, Locked, Locked }, new[] { "Level1", "Level2", "Level10001", "Level3" }.Select(State));
		Assert.Contains("Level1Star2: star", screen);
		Assert.DoesNotContain("Level1Star3", screen);
		// Totals are padded to three digits, so two stars show as 002.
		Assert.Contains("TotalStars: 002/", screen); Assert.Contains("TotalFluffies: 001/", screen); Assert.Contains("SilverKeysCount: x1", screen);
		// The character stands at an offset of (1, -1, 0) from the last completed level.
		Assert.Equal(GameObject.Find("Level1").transform.position + new Vector3(1, -1, 0), GameObject.Find("MapCharacter").transform.position);

		var camera = Camera.main;
		float x = camera.transform.position.x;
		// Dragging left by 100 pixels moves the camera right, and pinching zooms in below an
		// orthographic size of 5; clicking a locked level then opens no window.
		Do("drag 640 360 -100 0", "pinch 30");
		Assert.True(camera.transform.position.x > x);
		Assert.True(camera.orthographicSize < 5f);
		Assert.DoesNotContain("LevelNumber", Do("click Level3", "wait 1"));
	}

	[Fact]
	public void TheMapAnimatesWhatTheLastRunGained()
	{
		// As the level scene leaves things when level 1 was completed first time, with 3 stars, 2 fluffies and its key.
		OpenMap(() =>
		{
			Won(1, 3, 2);
			UserData.Instance.lastCompletedLevel = MapController.lastLevelAttempted = 1;
			UserData.Instance.silverKeysAmount = 1;
			MapController.hasJustUnlockedNewLevel = MapController.justGainedSilverKey = MapController.completedLastLevel = true;
			MapController.justGainedNumberOfStars = 3;
			MapController.justGainedNumberOfFluffies = 2;
		});
		// Read before any wait, so the totals, the key count and level 2 still show the state from
		// before the run.
		string screen = Do("screen");
		Assert.Contains("TotalStars: 000/", screen);
		Assert.Contains("SilverKeysCount: x0", screen);
		Assert.DoesNotContain("Level1Star1", screen);
		Assert.Equal(Locked, State("Level2"));

		// Twelve seconds cover the whole animation. Afterwards the character stands at level 2 and
		// the flags are cleared so the animation does not replay.
		screen = Do("wait 12");
		Assert.Contains("Level1Star3: star", screen);
		Assert.Contains("TotalStars: 003/", screen); Assert.Contains("TotalFluffies: 002/", screen); Assert.Contains("SilverKeysCount: x1", screen);
		Assert.Equal(Unlocked, State("Level2"));
		Assert.Equal(GameObject.Find("Level2").transform.position + new Vector3(1, -1, 0), GameObject.Find("MapCharacter").transform.position);
		Assert.False(MapController.hasJustUnlockedNewLevel || MapController.inputDisabled);
	}

	[Fact]
	public void ACastleOpensForItsKeysOnly()
	{
		OpenMap(() => { Won(1); Won(2); });
		// Without keys the castle asks for one key, and pressing UnlockButton leaves it Unlocked
		// with the button still shown.
		Assert.Contains("KeysNeeded: 1 Keys", Do("wait 1", "click Level10001", "wait 1"));
		Assert.Contains("[UnlockButton]", Do("click UnlockButton", "wait 1"));
		Assert.Equal(Unlocked, State("Level10001"));

		UserData.Instance.silverKeysAmount = 1;
		// With one silver key the same steps spend the key and make the castle Playable; Restart
		// then shows that this was saved.
		string screen = Do("click CastleExitButton", "wait 1", "click Level10001", "wait 1", "click UnlockButton", "wait 5");
		Assert.Equal(Playable, State("Level10001"));
		Assert.Contains("SilverKeysCount: x0", screen);
		Assert.Contains("CastleLevelName: CASTLE", screen);

		Restart();
		Assert.Equal(Playable, State("Level10001"));
		Assert.Equal(0, (int)UserData.Instance.silverKeysAmount);
	}

	[Fact]
	public void ALevelStartsFromItsWindow()
	{
		OpenMap(() => Won(1, 2, 1));
		string screen = Do("wait 1", "click Level1", "wait 1");
		Assert.Contains("LevelNumber: 001", screen);
		Assert.Contains("Distance: 30", screen);
		Assert.Contains("HighScore: 300", screen);
		Assert.Contains("FluffiesSaved: 1/3", screen);
		// Two stars light LevelStar1 and LevelStar2 only.
		Assert.Equal(new[] { true, true, false }, new[] { 1, 2, 3 }.Select(i => GameObject.Find("LevelStar" + i).GetComponent<UISprite>().enabled));

		Assert.DoesNotContain("LevelNumber", Do("click ExitButton", "wait 1"));
		Assert.DoesNotContain("LevelNumber", Do("click Level1", "wait 1", "click BackButton", "wait 1"));
		// Starting level 2 sets the bridge's level number and asks BetweenLevels to load
		// LevelScene.
		Do("click Level2", "wait 1", "click StartButton", "wait 2");
		Assert.Equal(2, (int)MapBridge.get().currentLevelNumber);
		Assert.Equal("LevelScene", BetweenLevels.loadThisLevel);
	}

	[Fact]
	public void TheIntroIsSkippedToLevelOneOrWatchedAgainFromTheMap()
	{
		FirstStart();
		// The skip button appears only after the intro screen is clicked.
		Assert.DoesNotContain("[SkipIntroButton]", Do("screen"));
		Assert.Contains("[SkipIntroButton]", Do("click IntroScreen"));
		Do("click SkipIntroButton", "wait 3");
		Assert.Equal(1, (int)MapBridge.get().currentLevelNumber);
		Assert.Equal("LevelScene", BetweenLevels.loadThisLevel);
		// Skipping is reported to GA_Queue with an event ending in "Intro:Watched:No 0".
		Assert.EndsWith("Intro:Watched:No 0", GA_Queue.Events.Last(e => e.Contains("Intro:Watched")));

		Restart();
		Do("click SettingsButton", "wait 1", "click WatchIntroButton", "wait 3");
		Assert.Equal("IntroScene", Application.loadedLevelName);
		// Seventeen seconds let the replayed intro run to its end and return to the map.
		Do("wait 17");
		Assert.Equal("MapScene", Application.loadedLevelName);

		// Skipped just before the intro's end: the end sequence runs once.
		FirstStart();
		int events = GA_Queue.Events.Count;
		// Skipping at 14.5 seconds, near the end, must still send the Startup:006 event only once.
		Do("click IntroScreen", "wait 14.5", "click SkipIntroButton", "wait 3");
		Assert.Single(GA_Queue.Events.Skip(events), e => e.Contains("Startup:006"));
	}

	[Fact]
	public void SettingsAreSavedAndReadBack()
	{
		OpenMap();
		Assert.Contains("[SoundToggle]", Do("wait 1", "click SettingsButton", "wait 1"));
		Assert.DoesNotContain("[SoundToggle]", Do("click SoundToggle", "click VibrationToggle", "click SettingsExitButton", "wait 1"));

		Restart();
		Do("click SettingsButton", "wait 1");
		// Both toggles were switched off, and after Restart the settings and the toggles agree.
		Assert.False(Settings.get().SETTING_MUSIC || Settings.get().SETTING_VIBRATION);
		Assert.False(GameObject.Find("SoundToggle").GetComponent<UIToggle>().value || GameObject.Find("VibrationToggle").GetComponent<UIToggle>().value);
	}

	[Fact]
	public void ACastleIsReachedAfterTheLevelBeforeItThenPaidForThenWon()
	{
		OpenMap(() => Won(1));
		Assert.Equal(Locked, State("Level10001"));
		Won(2);
		Reload();
		Assert.Equal(Unlocked, State("Level10001"));
		// A result that is not completed makes the castle Playable, while a completed one (Won)
		// marks it Completed with a conquered flag.
		UserData.Instance.levelResults.Add(LevelResult.createNew(10001, 0, 0, 0, false));
		Reload();
		Assert.Equal(Playable, State("Level10001"));
		Won(10001, 2);
		Reload();
		Assert.Equal(Completed, State("Level10001"));
		Assert.Contains("Level10001Flag: conquered", Do("screen"));
	}
}
