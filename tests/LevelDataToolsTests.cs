/*
 * Drives the running game through text commands and direct calls to check the level designer
 * tools, the backend level rows, forced reloads, the FPS and memory overlays, and which source the
 * levels load from. Each test starts in a fresh game folder through StartWith, which sets the
 * GAME_DEBUG switches before the game starts. Dispose clears the variable so switches from one
 * test never reach the next start. Rows reads back every "Level" row from the backend. The
 * controller property finds the level scene's controller again on every use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;
using Parse;
using UnityEngine;
using Xunit;
using static Example.Commands;
using Object = UnityEngine.Object;

public class LevelDataToolsTests : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance for each test and disposes it afterwards, so this clearing runs
	/// after every test.
	/// </summary>
	public void Dispose() => Environment.SetEnvironmentVariable("GAME_DEBUG", null);

	/// <summary>
	/// Blocks on the query's task. No order is requested, so callers sort or pick the rows they
	/// need.
	/// </summary>
	static IEnumerable<ParseObject> Rows() => ParseObject.GetQuery("Level").FindAsync().Result;
	/// <summary>
	/// Looked up on each use because each scene load makes a new Controller object. The
	/// null-conditional yields null before the level scene exists.
	/// </summary>
	static LevelController controller => GameObject.Find("Controller")?.GetComponent<LevelController>();

	/// <summary>Starts the game with the debugging switches named, and waits for its first scene after loading.</summary>
	static void StartWith(string folder, string debug = null)
	{
		// Set before GameRun.Start so the switches are in place when the game starts. Passing null
		// clears any earlier switches.
		Environment.SetEnvironmentVariable("GAME_DEBUG", debug);
		GameRun.Start(folder);
		// Either first scene counts as started. The wait gives up after 10 seconds without failing
		// the test.
		EngineHost.RunUntil(() => Application.loadedLevelName is "IntroScene" or "MapScene", 10f);
	}

	static void PlayLevel1()
	{
		// Set before the scene loads, so the level scene opens level 1 as the map would.
		MapBridge.get().currentLevelNumber = 1;
		H.loadLevel("LevelScene");
		// Fails the test unless the level's start sequence begins within 10 seconds.
		Assert.True(EngineHost.RunUntil(() => controller != null && controller.hasStartedGameSequence, 10f));
	}

	[Fact]
	public void TheDesignersButtonsWriteTheLoadedAndTheGeneratedLevelsToTheBackend()
	{
		StartWith(GameRun.NewFolder());
		Run("open LevelPartTools");
		// Runs before any row exists, so the failed write is reported as a new level.
		Assert.Contains("SaveStatus: Saved new level. Success: False", SaveWhileServerBusy());
		Run("click SaveLevelsToParse");
		Run("click SaveGeneratedLevelToParse");
		Run("wait 1");

		Assert.Contains("SaveStatus: Saved new level. Success: True", Screen());
		// The generated level is expected to be saved as level 5, after the loaded levels. The
		// rows are sorted because Rows keeps no order, while the loaded numbers are compared in
		// their own order.
		var numbers = LevelsManager.levels.Select(l => l.levelNumber).Append(5);
		Assert.Equal(numbers, Rows().Select(r => r.Get<int>("levelNumber")).OrderBy(n => n));

		// Saving the same levels a second time must update the existing rows, so the row count
		// stays the same instead of doubling.
		Run("click SaveLevelsToParse");
		Run("click SaveGeneratedLevelToParse");
		Run("wait 1");
		Assert.Contains("SaveStatus: Updated level. Success: True", Screen());
		Assert.Equal(numbers.Count(), Rows().Count());
		// Checked last, once the rows exist, so the blocked write shows up as a failed update.
		Assert.Contains("SaveStatus: Updated level. Success: False", SaveWhileServerBusy());
	}

	/// <summary>The generated level's save while another process holds the server's file, so the write fails.</summary>
	static string SaveWhileServerBusy()
	{
		// FileShare.Read lets others read the file but not write to it, so the server cannot write
		// while the stream is open. The using block closes the stream after the status has been
		// read.
		using (new System.IO.FileStream(System.IO.Path.Combine(Environment.GetEnvironmentVariable("GAME_SERVER_DIR"), "parse_server.json"), System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
		{
			Run("click SaveGeneratedLevelToParse");
			// The one-second wait lets the save attempt finish while the file is still held.
			return Run2("wait 1");
		}
	}

	[Fact]
	public void TheLevelPartToolsFindChildrenReplaceThemWithThePrefabAndShowEveryPrefabPart()
	{
		StartWith(GameRun.NewFolder());
		// Hides one child of the prefab so that SetAllPrefabsToActive has something to show again.
		// The last assert expects no prefab to stay hidden.
		Resources.Load<GameObject>("LevelParts/jumpBlocks_L1_2").transform.GetChild(0).gameObject.SetActive(false);
		Run("open LevelPartTools");

		// Before replacement, the three coin spots are plain children with their placeholder
		// names.
		Assert.Contains("Children: LevelPartTools, DraftPart, Ground, CoinSpot1, CoinSpot2, CoinSpot3", Run2("click FindChildren"));
		Run("click ReplaceGameobjectsWithPrefab");
		// Each coin spot becomes a NinjaCoin and a Coin, so three spots give six children.
		Assert.Contains("Children: LevelPartTools, DraftPart, Ground, NinjaCoin, Coin, NinjaCoin, Coin, NinjaCoin, Coin", Run2("click FindChildren"));
		// The new coins keep the spots' x positions of 5, 10 and 15.
		Assert.Equal(new[] { 5f, 10f, 15f }, Object.FindObjectsOfType<NinjaCoinBehaviour>().Select(c => c.transform.position.x).OrderBy(x => x));
		Assert.Contains("LevelPartPrefabs: hidden in LevelParts: none", Run2("click SetAllPrefabsToActive"));
	}

	/// <summary>
	/// Runs one command and returns the screen text shown after it.
	/// </summary>
	static string Run2(string command) { Run(command); return Screen(); }

	/// <summary>A player's second start, after the levels were saved, plays level 1: what its results show.</summary>
	static string PlayedAfterSave(string debug)
	{
		// Both starts use the same folder, so the second start finds what the first one saved.
		string folder = GameRun.NewFolder();
		StartWith(folder);
		// The one-second wait afterwards lets the backend writes finish before the restart.
		Tools.instance.levelsManager.saveLevelsToParse();
		EngineHost.Seconds(1f);
		StartWith(folder, debug);
		PlayLevel1();
		// Plays through the level, jumping enemies, until the results window opens. The 12 extra
		// seconds let the results finish showing.
		Assert.True(GameRun.RunJumpingEnemies(() => GameObject.Find("ResultsWindow") != null, 60f));
		EngineHost.Seconds(12f);
		// Keeps only the star, collected and not-saved lines, so the two runs are compared by what
		// was earned.
		return string.Join("\n", Screen().Split('\n').Where(l => l.Contains("Star") || l.Contains("Collected") || l.Contains("NotSaved")));
	}

	[Fact]
	public void ForcedReloadsLoadTheSavedLevelsFromTheBackendAndTheLevelPlaysTheSame()
	{
		// The first run plays without switches. The second run forces both the all-level reload
		// and the single-level reload from the backend.
		string bundled = PlayedAfterSave(null);
		string reloaded = PlayedAfterSave("forceReloadAllFromServer forceSpecificLevelReloadFromServer");
		// Levels built from backend rows carry no name, so a null name shows that level 0 came
		// from a row and not from the bundle.
		Assert.Null(LevelsManager.levels[0].levelName);
		Assert.Empty(LevelsManager.specialLevels);
		Assert.Contains("PotionsCollected", reloaded);
		Assert.Equal(bundled, reloaded);

		// The level reloads its row on restart: the fluffies ask what the row now says.
		var row = Rows().Single(r => r.Get<int>("levelNumber") == 1);
		// Raising the last requirement to 7 and seeing "x 7" after the restart shows that the
		// restart read the row again.
		row["fluffiesToSavePotionsReq"] = new[] { 2, 4, 7 };
		row.SaveAsync(System.Threading.CancellationToken.None).Wait();
		controller.restartLevel();
		EngineHost.Seconds(5f);
		Assert.Contains("Label: x 7", Screen());

		// A reload that times out keeps the level, and the restart goes on.
		ParseServer.unreachable = true;
		controller.restartLevel();
		EngineHost.Seconds(25f);
		ParseServer.unreachable = false;
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void TheFpsCounterMeasuresTheLevelAndItsWindowOpensFromThePauseMenu()
	{
		// The "fps" switch turns on the FPS counter.
		StartWith(GameRun.NewFolder(), "fps");
		PlayLevel1();
		EngineHost.Seconds(2f);
		// The counter reads 50 frames a second in this host.
		Assert.Contains("CurrentFPS: 50", Screen());

		// As at the goal: 50 frames a second falls short, so the target drops to 30.
		controller.fpsCounter.checkForFPSBenchMark();
		Assert.Equal(30, Application.targetFrameRate);

		Run("click PauseButton");
		// The window offers a target of 60 even though the target had dropped to 30.
		Assert.Contains("TargetFPS: 60", Run2("click FPSButton"));
		Assert.DoesNotContain("TargetFPS", Run2("click FPSWindowOk"));
		// Confirming applies a target of 60 and sets the time scale back to 1 after the pause.
		Assert.Equal((60, 1f), (Application.targetFrameRate, Time.timeScale));
	}

	[Fact]
	public void TheMemoryOverlayUpdatesItsLabelsEachInterval()
	{
		StartWith(GameRun.NewFolder(), "memory");
		var label = Object.FindObjectOfType<DebugMemoryOnGUI>().graphicsLabel;
		// Emptying the label and waiting for it to refill lines the test up with an update. It is
		// then empty at 0.9 seconds and refilled by 1.1 seconds, so the interval falls between the
		// two.
		label.text = "";
		EngineHost.RunUntil(() => label.text != "", 2f);
		label.text = "";
		Run("wait 0.9");
		Assert.DoesNotContain("GraphicsMemory", Screen());
		Run("wait 0.2");
		Assert.Matches(@"GraphicsMemory: \d+ MB", Screen());
		Assert.Matches(@"SystemMemory: \d+/\d+ MB", Screen());
	}

	[Fact]
	public void TheLevelsComeFromTheBundleTheCacheOrTheServerAsTheVersionsSay()
	{
		StartWith(GameRun.NewFolder());
		var row = new ParseObject("Level");
		LevelsManager.levels[0].fillNewParseLevel(row);
		row.SaveAsync(System.Threading.CancellationToken.None).Wait();
		// Renaming "First Steps" in the cached copy tells a cache load apart from the bundled
		// levels.
		string cache = ObscuredPrefs.GetString("levelsData").Replace("First Steps", "From Cache");

		// Sets the saved and remote versions, the cache, the internet flag and the force flag,
		// then loads. It returns level 0's name, or "server" when the name is null, as it is for
		// levels built from rows.
		string Source(int saved, int remote, bool internet, string cached = null, bool force = false)
		{
			ObscuredPrefs.SetInt("levelVersion", saved);
			ObscuredPrefs.SetString("levelsData", cached ?? cache);
			RemoteSettings.levelVersion = remote;
			H.hasInternet = internet;
			Tools.instance.forceReloadAllFromServer = force;
			Tools.instance.levelsManager.loadLevelsFromParse();
			EngineHost.Frames(10);
			return LevelsManager.levels[0].levelName ?? "server";
		}

		// With saved version 0 and remote version 1, the bundled levels are kept whether online or
		// not. Only remote version 2 online brings the server's levels.
		Assert.Equal("First Steps", Source(0, 1, false));
		Assert.Equal("First Steps", Source(0, 1, true));
		Assert.Equal("server", Source(0, 2, true));
		// With a saved version of 1, the cache is used when it matches the remote version, or when
		// the game is offline.
		Assert.Equal("From Cache", Source(1, 1, true));
		Assert.Equal("From Cache", Source(1, 2, false));
		Assert.Equal("server", Source(1, 2, true));
		// After a load from the server, the saved version becomes the remote version, 2.
		Assert.Equal(2, ObscuredPrefs.GetInt("levelVersion", 0));
		// Forcing a reload, or a cache that is not JSON, sends the load to the server even when
		// the versions match.
		Assert.Equal("server", Source(1, 1, true, force: true));
		Assert.Equal("server", Source(1, 1, true, "not json"));

		// The backend may allow more levels than are loaded: all of them stay.
		RemoteSettings.levelsAvailable = 99;
		Assert.Equal("From Cache", Source(1, 1, true));
		Assert.Equal(JsonConvert.DeserializeObject<LevelsData>(cache).levels.Length, LevelsManager.levels.Length);
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void ALevelGoesThroughABackendRowAndComesBackTheSame()
	{
		GameRun.Restart(GameRun.NewFolder());
		var data = JsonConvert.DeserializeObject<LevelsData>(Resources.Load<TextAsset>("levelsdata").text);
		data.fixAfterLoadedFromCache();
		var level = data.levels[1];
		// A non-zero offset on the first part checks that offsets survive the round trip through
		// the row.
		level.levelParts[0].yOffset = -2;
		var row = new ParseObject("Level");
		level.fillNewParseLevel(row);
		row.SaveAsync(System.Threading.CancellationToken.None).Wait();

		var back = DRANERIXLevel.initFromParseLevel(Rows().Single());
		// The parts come back with their offsets and checkpoints.
		Assert.Equal(level.levelPartsRaw.Skip(1), back.levelPartsRaw.Skip(1));
		// The fourth part is expected to come back marked as a checkpoint.
		Assert.Equal((-2, true), (back.levelParts[0].yOffset, back.levelParts[3].isCheckpoint));
		Func<DRANERIXLevel, object> values = l => (l.levelNumber, l.distanceGoal, l.minDistanceBetweenObstacles, l.lightColor, l.dnaMinimum, l.dnaMaximum, l.dnaInChest, l.numberOfPotions, l.hasSilverKey);
		Assert.Equal(values(level), values(back));
		Assert.Equal(level.powerUpsStart, back.powerUpsStart);
		Assert.Equal(level.fluffiesToSave, back.fluffiesToSave);
		Assert.Equal(level.fluffiesToSavePotionsReq, back.fluffiesToSavePotionsReq);

		// Updating a row leaves what the level has no value for.
		level.dnaInChest = 0;
		level.fluffiesToSave = new int[0];
		level.fillExistingParseLevel(row);
		Assert.Equal(10, row.Get<int>("dnaInChest"));
		Assert.Equal(new[] { 2, 4, 5 }, row.Get<IList<int>>("fluffiesToSave"));
	}
}
