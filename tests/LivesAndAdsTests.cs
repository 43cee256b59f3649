/*
 * Plays levels to check what losing a life costs, the game-over dialog's free revive, DNA purchase
 * and rewarded video, and when full-screen ads are shown. StartLevel runs an optional setup and
 * marks abilities as learnt before the level starts. Play wraps every wait and closes the
 * power-ups panel and tutorials along the way. GameOverAfterTheCheckpoint and RunsAgain bring the
 * game to the continue dialog and back to running. The ad counters are read before and after an
 * action, so only the change is checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

public class LivesAndAdsTests
{
	static LevelController controller => GameObject.Find("Controller")?.GetComponent<LevelController>();
	static CharacterBehaviour ninja => CharacterBehaviour.instance;
	/// <summary>
	/// Returns the screen after the last command. With no commands it just reads the screen.
	/// </summary>
	static string Do(params string[] commands) { foreach (var c in commands) Example.Commands.Run(c); return Example.Commands.Screen(); }
	/// <summary>
	/// Adds both networks' counters, so a video from either network counts.
	/// </summary>
	static int Videos => Advertisement.adsShown + AdColony.videosShown;
	static bool WindowOpen => GameObject.Find("ContinueDialog") != null;

	/// <summary>A new player's game, with what earlier play left, opens a level as the map does.</summary>
	static void StartLevel(int level, Action before = null, params Ability.AbilityType[] abilities)
	{
		// The setup runs first, so prefs or user data it sets are in place when the level starts.
		GameRun.OpenLevel(level, () => { before?.Invoke(); GameRun.Learnt(abilities); });
		Assert.True(Play(() => controller.hasStartedGameSequence));
	}

	/// <summary>Runs on until the condition holds, closing the power-ups panel and tutorials as a player would.</summary>
	static bool Play(Func<bool> until, float seconds = 30f) => EngineHost.RunUntil(() =>
	{
		foreach (var button in new[] { "SkipPowerupsButton", "TutorialOk" })
			if (GameObject.Find(button) != null) Example.Commands.Run("click " + button);
		// The null check covers frames before the level scene's controller exists.
		return controller != null && until();
	}, seconds);

	/// <summary>Jumps the enemies up to the checkpoint, then runs into the next enemy until the game is over.</summary>
	static void GameOverAfterTheCheckpoint()
	{
		Assert.True(Play(() =>
		{
			// Jumps enemies 4.5 to 7 units ahead only until a checkpoint is recorded. After that
			// the ninja runs into enemies until the continue dialog opens, and the extra second
			// lets the dialog settle.
			if (controller.obstacleSpawner.lastCheckpoint == null && GameRun.EnemyAhead(4.5f, 7f)) Example.Commands.Run("tap 1000 400");
			return WindowOpen;
		}, 60f));
		EngineHost.Seconds(1f);
	}

	/// <summary>
	/// Holds once the lives equal the given count, the ninja is running and the dialog is closed.
	/// </summary>
	static bool RunsAgain(int lives) => Play(() => lives == controller.lifeManager.getLifesLeft() && ninja.currentState.Equals(CharacterBehaviour.PlayerState.Running) && !WindowOpen, 15f);

	[Fact]
	public void RunningIntoAnEnemyCostsALifeResetsEnemiesAndGoesOnFromBeforeTheKillersParts()
	{
		StartLevel(1, null, Ability.AbilityType.ATTACK_1);
		// Takes the nearest enemy by x, inactive ones included. After being killed and a life
		// being lost, it must come back alive.
		var first = controller.spawnedObjects.GetComponentsInChildren<EnemyBehaviour>(true).OrderBy(e => e.transform.position.x).First();
		Assert.True(Play(() => { if (GameRun.EnemyAhead(1.5f, 3.5f)) Example.Commands.Run("click hitButton"); return first.isDead; }, 10f));
		// Plays on without attacking until a life is lost.
		Play(() => controller.lifeManager.getLifesLeft() < 3);

		// The third heart empties first while the second stays full. Carriage returns are removed
		// so the match works on any line ending.
		Assert.Contains("Life2: (heart)\n  Life3: (heart_empty)", Do().Replace("\r", ""));
		Assert.True(RunsAgain(2));
		Assert.False(first.isDead);
		Assert.InRange(ninja.transform.position.x, -50f, controller.obstacleSpawner.lastCheckpoint.transform.position.x);

		// Leaving without completing takes the enemies' DNA back out of the stash.
		int fromEnemies = UserData.Instance.dnaFromEnemies, stash = UserData.Instance.dnaStash;
		controller.exitToMapWithoutCompleting();
		Assert.True(fromEnemies > 0 && stash - fromEnemies == UserData.Instance.dnaStash);
	}

	[Fact]
	public void FallingIntoAHoleCostsALifeAndLeavesTheGroundPartOn()
	{
		StartLevel(2);
		// Nothing is pressed, so on level 2 the ninja falls into a hole.
		Assert.True(Play(() => controller.lifeManager.getLifesLeft() < 3, 20f));
		// The part is two levels above the HoleBehaviour object.
		var hole = UnityEngine.Object.FindObjectsOfType<HoleBehaviour>().First().transform.parent.parent;

		Assert.Contains("Life3: (heart_empty)", Do());
		Assert.True(RunsAgain(2));
		Assert.True(ninja.transform.position.x < hole.position.x);
		// Input blocked and given back within the controls' fade leaves the controls shown.
		EngineHost.Seconds(0.5f);
		// Blocking input and giving it back within five frames falls inside the controls' fade.
		// The panel must still end up enabled and fully opaque.
		controller.setNoInput(true);
		EngineHost.Frames(5);
		controller.setNoInput(false);
		EngineHost.Seconds(3f);
		Assert.True(hole.gameObject.activeSelf);
		Assert.True(controller.inputControls.panel.enabled && controller.inputControls.panel.alpha == 1f);
	}

	[Fact]
	public void ASecondExtraHeartKeepsFourLives()
	{
		StartLevel(1);
		var lives = controller.lifeManager;
		lives.addExtraLife();
		// The second extra heart adds nothing, so the count stays at four lives and the fourth
		// loss still returns false.
		lives.addExtraLife();
		Assert.Equal(4, lives.getLifesLeft());
		Assert.Equal(new[] { true, true, true, false }, Enumerable.Range(0, 4).Select(_ => lives.playerLostALife()));
	}

	[Fact]
	public void GameOverBeforeACheckpointTossesTheItemsAndRestartsWithoutTheEnemiesDNA()
	{
		StartLevel(1);
		// Adds 5 DNA counted as enemy DNA, so the restart's deduction of it can be seen.
		UserData.Instance.dnaStash += 5;
		UserData.Instance.addToDNAFromEnemies(5);
		// Children under lostItems show that the game over has tossed the items.
		Assert.True(Play(() => controller.lostItems.transform.childCount > 0, 30f));
		int stash = UserData.Instance.dnaStash;

		Assert.Equal("0", GameObject.Find("potionsLabel").GetComponent<UILabel>().text);
		Assert.All(controller.lostItems.GetComponentsInChildren<CollectableBehaviour>(), c => Assert.StartsWith("PotionSolid", c.name));
		Assert.True(RunsAgain(3));
		// The restart takes back the 5 enemy DNA and puts the ninja near the start, between x 0
		// and 10.
		Assert.Equal(stash - 5, (int)UserData.Instance.dnaStash);
		Assert.InRange(ninja.transform.position.x, 0f, 10f);
	}

	[Fact]
	public void AfterACheckpointTheDevicesFirstThreeGameOversOfferAFreeRevive()
	{
		// The counter starts at 2, so one free revive is left. It must reach 3, after which the
		// dialog offers only the DNA purchase.
		StartLevel(1, () => ObscuredPrefs.SetInt("giveFreeRevive", 2));
		GameOverAfterTheCheckpoint();
		// Counts both the potions held and the potions tossed. The revive must give back all of
		// them.
		int potions = controller.potions + controller.lostItems.GetComponentsInChildren<PotionBehaviour>().Length;

		// The knocked-back ninja comes to rest while the window waits, and runs on from there.
		Assert.DoesNotContain("BuyLifeWithDNA", Do("wait 20", "click ContinueYes"));
		Assert.True(RunsAgain(1));
		Assert.Equal(potions, (int)controller.potions);
		Assert.True(controller.hasChestKey);
		Assert.True(ninja.transform.position.x < controller.obstacleSpawner.lastCheckpoint.transform.position.x);

		GameOverAfterTheCheckpoint();
		string screen = Do();
		Assert.True(screen.Contains("[BuyLifeWithDNA]") && !screen.Contains("[ContinueYes]"));
		Assert.Equal(3, ObscuredPrefs.GetInt("giveFreeRevive", 0));
	}

	[Fact]
	public void ALifeCostsTheExtraLifeDNAAndIsRefusedWhenTheStashIsShort()
	{
		// A counter of 3 means no free revive is left.
		StartLevel(1, () => ObscuredPrefs.SetInt("giveFreeRevive", 3));
		GameOverAfterTheCheckpoint();
		int stash = UserData.Instance.dnaStash;
		Assert.Contains("ContinueCost: 50", Do());

		// With too little DNA, the buy button leads to the DNA shop. Leaving the shop keeps the
		// stash unchanged and the dialog open.
		Do("click BuyLifeWithDNA", "click DNAShopExitButton", "wait 1");
		Assert.Equal(stash, (int)UserData.Instance.dnaStash);
		Assert.True(WindowOpen);

		UserData.Instance.dnaStash = 60;
		// 60 minus the cost of 50 leaves 10.
		Assert.Contains("dnaLabel: 10", Do("click BuyLifeWithDNA"));
		Assert.True(RunsAgain(1));
		Assert.Equal(10, (int)UserData.Instance.dnaStash);
	}

	[Fact]
	public void ARewardedVideoFromTheNetworksBuiltAtTheStartBuysALife()
	{
		StartLevel(1, () => ObscuredPrefs.SetInt("giveFreeRevive", 3));
		// At level start both networks are present, in this order.
		Assert.Equal(new[] { "UnityAds", "AdColony" }, AdSystem.instance.videoNetworks.Select(n => n.networkName));
		GameOverAfterTheCheckpoint();
		int videos = Videos;
		Assert.Contains("AdsLeft: 1 LEFT THIS RUN", Do());

		Do("click WatchAdForLife");
		Assert.Equal(videos + 1, Videos);
		Assert.True(RunsAgain(1));
	}

	[Fact]
	public void VideoNetworksComeFirstAsOftenAsTheirWeightsSayAndAZeroWeightIsLeftOut()
	{
		StartLevel(1);
		(RemoteSettings.AdProbUnityAds, RemoteSettings.AdProbAdColony) = (3f, 1f);
		AdSystem.instance.initNetworks();
		int unity = Advertisement.adsShown;
		for (int i = 0; i < 400; i++) AdSystem.instance.showVideoAd();
		Assert.InRange(Advertisement.adsShown - unity, 250, 350);

		// A weight of zero drops the network from the list entirely.
		RemoteSettings.AdProbUnityAds = 0f;
		AdSystem.instance.initNetworks();
		Assert.Equal("AdColony", AdSystem.instance.videoNetworks.Single().networkName);
	}

	[Fact]
	public void AGameOverRestartShowsAFullScreenAdOncePastTheFirstLevels()
	{
		// Four completed levels is enough for the ad, so the game-over restart shows exactly one
		// interstitial.
		StartLevel(1, () => UserData.Instance.levelsCompleted = 4);
		int shown = Prime31.AdMob.interstitialsShown;
		Assert.True(Play(() => controller.lostItems.transform.childCount > 0, 30f));
		Assert.True(RunsAgain(3));
		Assert.Equal(shown + 1, Prime31.AdMob.interstitialsShown);
	}

	[Fact]
	public void TheFullScreenAdWaitsForTheLevelsAndTheIntervalAndNeverShowsWithHiddenAds()
	{
		StartLevel(1, () => UserData.Instance.levelsCompleted = 3);
		var ads = controller.adManager;
		// Three levels is too few. At four the ad shows, but a second ask straight after is
		// refused by the interval.
		Assert.False(ads.maybeShowAnAdHere());
		UserData.Instance.levelsCompleted = 4;
		Assert.True(ads.maybeShowAnAdHere());
		Assert.False(ads.maybeShowAnAdHere());
		// 0.0001 minutes is 6 milliseconds, so sleeping for 20 milliseconds lets the interval
		// pass. Only hideAds then stands in the way.
		RemoteSettings.fullScreenAdIntervalMinutes = 0.0001f;
		System.Threading.Thread.Sleep(20);
		UserData.Instance.hideAds = true;
		Assert.False(ads.maybeShowAnAdHere());
		UserData.Instance.hideAds = false;
		Assert.True(ads.maybeShowAnAdHere());
	}

	[Fact]
	public void TheAdOrderingCheckPlacedInASceneLogsNoFaultyDraw()
	{
		GameRun.Start(GameRun.NewFolder());
		var (log, output) = (new StringWriter(), Debug.output);
		// Captures log output while the scene opens. The finally block puts the old writer back
		// even if the assert fails.
		Debug.output = log;
		try { Assert.Contains("== AdAlgorithmTest", Do("open AdAlgorithmTest", "frames 3")); }
		finally { Debug.output = output; }
		Assert.DoesNotContain("[error]", log.ToString());
		// The check's draw: every ordering holds the four networks, and the heaviest comes first nearly always.
		var check = UnityEngine.Object.FindObjectOfType<TestingAdAlgoritm>();
		// getVideoQueue is private, so it is called through reflection 1000 times to sample the
		// draw.
		var draw = typeof(TestingAdAlgoritm).GetMethod("getVideoQueue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		var orders = Enumerable.Range(0, 1000).Select(_ => ((Queue<AdNetwork>)draw.Invoke(check, null)).Select(n => n.networkName).ToList()).ToList();
		// Each queue holds the four names once each, checked by sorting them ordinally.
		Assert.All(orders, o => Assert.Equal(new[] { "ADS1", "ADS2", "AdColony", "UnityAds" }, o.OrderBy(n => n, StringComparer.Ordinal)));
		// Unity Ads must come first in at least 970 of the 1000 draws.
		Assert.InRange(orders.Count(o => o[0] == "UnityAds"), 970, 1000);
	}
}
