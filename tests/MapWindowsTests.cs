/*
 * Exercises the map's windows and the backyard: saved fluffies and their speech, nick changes and
 * their checks, credits and debug info, game reset, redeem code and the one-time tutorials. xUnit
 * creates a new instance of the class for each test, so each test gets its own folder. OpenMap can
 * start on a named device, which lets two players share one folder. Progress is written into
 * UserData.Instance before Reload. Remote effects are checked by counting Parse rows, and local
 * saves are checked in the ObscuredPrefs string uds.
 */
using System;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

public class MapWindowsTests
{
	readonly string folder = GameRun.NewFolder();

	/// <summary>A player's first start on a device (the intro); then, with the progress his runs would have left, the map.</summary>
	void OpenMap(Action progress = null, string device = "device")
	{
		GameRun.Start(folder, device);
		EngineHost.RunUntil(() => Application.loadedLevelName == "IntroScene", 10f);
		progress?.Invoke();
		Reload();
	}

	/// <summary>Opens the map again and lets its start (and the last run's animation) finish.</summary>
	static void Reload()
	{
		H.loadLevel("MapScene");
		EngineHost.RunUntil(() => Application.loadedLevelName == "MapScene", 5f);
		// Two seconds let the map's start and any gained-progress animation finish before commands
		// run.
		EngineHost.Seconds(2f);
	}

	static string Do(params string[] commands)
	{
		foreach (var command in commands) Example.Commands.Run(command);
		return Example.Commands.Screen();
	}

	static void Won(int level, int fluffies) => UserData.Instance.addOrChangeLevelResult(level, 300, 3, fluffies);

	/// <summary>
	/// Blocks on the count so the assert sees the number of server rows at that moment.
	/// </summary>
	static int Rows(Parse.ParseQuery<Parse.ParseObject> query) => query.CountAsync().Result;

	static int Users(string nick) => Parse.ParseUser.Query.WhereEqualTo("nick", nick).CountAsync().Result;

	[Fact]
	public void TheBackyardShowsTheSavedFluffiesAndTheMapSignGoesBack()
	{
		OpenMap(() => { Won(1, 2); Won(2, 1); });
		// Level 1 saved 2 fluffies and level 2 saved 1. The yard shows Fluffy1 once and Fluffy2
		// twice, Fluffy3 as a shadow, and seven question marks.
		string screen = Do("click BackyardSign", "wait 2");
		Assert.Contains("[MapSign]", screen);
		Assert.Contains("Fluffy1Happy: happy", screen);
		Assert.Contains("FluffyText(Clone): 1x Fluffy1", screen);
		Assert.Contains("FluffyText(Clone): 2x Fluffy2", screen);
		Assert.Contains("Fluffy3Shadow: shadow", screen);
		Assert.Equal(7, screen.Split('\n').Count(l => l.Trim() == "QuestionMark(Clone): ?"));
		Assert.Contains("SpeechText: Many of us are safe now", screen);

		screen = Do("click MapSign", "wait 2");
		Assert.Contains("[BackyardSign]", screen);
		Assert.DoesNotContain("Fluffy1Happy", screen);
	}

	[Fact]
	public void ANickIsRefusedWhenShortRudeOrTakenAndAFreeOneIsSaved()
	{
		// The first start, on another device, makes a second player whose nick the main player
		// then tries to take.
		OpenMap(device: "other");
		string taken = UserData.Instance.nick;
		OpenMap();
		Do("click SettingsButton", "wait 1", "click ChangeNickButton", "wait 1");
		Assert.Contains("NickDialogMessage: Name has to be at least 3 characters long.", Do("type ab", "click NickOkButton"));
		// A refused nick enables the input's TweenPosition.
		Assert.True(GameObject.Find("NickInput").GetComponent<TweenPosition>().enabled);
		Assert.Contains("NickDialogMessage: Please select another nick.", Do("type CrapKing", "click NickOkButton"));
		Assert.Contains("NickDialogMessage: That nick is already taken.", Do("type " + taken, "click NickOkButton", "wait 1"));

		// An entry set to null must be gone after the change, because a new nick clears the
		// top-ten scores.
		UserData.Instance.worldLevelScoresTopTen[1] = null;
		string screen = Do("type Ninja Ann", "click NickOkButton", "wait 2");
		Assert.Contains("DialogMessage: You changed nick to: Ninja Ann", screen);
		Assert.DoesNotContain("NickDialogMessage", screen);
		Assert.Empty(UserData.Instance.worldLevelScoresTopTen);
		Assert.Equal(1, Users("Ninja Ann"));
		Assert.Contains("\"nick\":\"Ninja Ann\"", ObscuredPrefs.GetString("uds"));

		// With no current Parse user, the settings no longer offer ChangeNickButton.
		Parse.ParseUser.LogOut();
		Assert.DoesNotContain("[ChangeNickButton]", Do("click DialogOk", "click SettingsExitButton", "wait 1", "click SettingsButton", "wait 1"));
	}

	[Fact]
	public void ShortPressOnCreditsShowsThemALongOneSendsDebugInfo()
	{
		OpenMap();
		Assert.Contains("CreditsDialogMessage: Created by", Do("click SettingsButton", "wait 1", "click CreditsButton", "wait 0.5"));
		int sent = Rows(Parse.ParseObject.GetQuery("DebugInfo"));
		// Holding CreditsButton for 5 seconds, rather than clicking it, sends one DebugInfo row.
		Assert.Contains("  DialogMessage: Thank you for sending us debug data!", Do("click CreditsDialogOk", "hold CreditsButton 5", "wait 1"));
		Assert.Equal(sent + 1, Rows(Parse.ParseObject.GetQuery("DebugInfo")));
	}

	[Fact]
	public void ResetAsksFirstThenForgetsThePlayerAndQuits()
	{
		OpenMap(() => Won(1, 1));
		Assert.Contains("DialogMessage: Are you sure", Do("click SettingsButton", "wait 1", "click ResetGameButton", "wait 0.5"));
		Do("click DialogNo", "wait 0.5");
		// DialogNo neither quits nor clears progress.
		Assert.Null(EngineHost.stopped);
		Assert.True(UserData.Instance.hasLevelResult(1));

		Do("click ResetGameButton", "wait 0.5", "click DialogOk", "wait 0.5");
		Assert.Equal("Application.Quit", EngineHost.stopped);
		// Starting again on the same folder shows the intro with no level results, so the reset
		// cleared the saved player.
		GameRun.Start(folder);
		Assert.True(EngineHost.RunUntil(() => Application.loadedLevelName == "IntroScene", 10f));
		Assert.Empty(UserData.Instance.levelResults);
	}

	[Fact]
	public void RedeemCodeChangesTheNickAsTestingDoes()
	{
		OpenMap();
		Do("click SettingsButton", "wait 1", "click RedeemCodeButton", "wait 1");
		Assert.Equal("Gandalf", (string)UserData.Instance.nick);
		Assert.Equal(1, Users("Gandalf"));
		Assert.Contains("\"nick\":\"Gandalf\"", ObscuredPrefs.GetString("uds"));
	}

	[Fact]
	public void TheBackyardAndCastleTutorialsShowOnceEach()
	{
		OpenMap(() => Won(1, 1));
		Assert.Contains("[MapSign]", Do("click BackyardTutorialTarget", "wait 2"));
		Reload();
		Assert.DoesNotContain("Tutorial", Do("screen"));

		Won(2, 0);
		Reload();
		Assert.Contains("CastleTutorialText", Do("screen"));
		Assert.Contains("KeysNeeded: 1 Keys", Do("click CastleTutorialClose", "wait 1"));
		Do("click CastleExitButton", "wait 1");
		Reload();
		Assert.DoesNotContain("Tutorial", Do("screen"));
	}

	[Fact]
	public void TheFluffyDictionaryCountsTheFirstSavedFluffiesOfEachLevel()
	{
		GameRun.Start(folder);
		EngineHost.RunUntil(() => Application.loadedLevelName == "IntroScene", 10f);
		Won(1, 2);
		Won(2, 3);
		Won(3, 5);
		UserData.Instance.calculateFluffyDictionary();
		// Worked example: 2, 3 and 5 fluffies saved on levels 1 to 3 give counts 2, 2, 1, 1, 1 and
		// 1 for keys 1 to 6.
		Assert.Equal(new[] { (1, 2), (2, 2), (3, 1), (4, 1), (5, 1), (6, 1) }, UserData.Instance.fluffyDictionary.OrderBy(p => p.Key).Select(p => (p.Key, p.Value)));
	}

	[Fact]
	public void TheSpeechIsTheFirstWhoseThresholdReachesTheSavedCountAndHiddenAtNone()
	{
		OpenMap();
		var speech = GameObject.Find("FluffySpeech").GetComponent<FluffySpeechSystem>();
		// Returns the first word of the bubble text, or null when the standard bubble is hidden.
		string Say(int saved) { speech.setSpeech(saved); return speech.speechBubbleStandard.activeSelf ? speech.textMesh.text.Split(' ')[0] : null; }
		// Thresholds: 0 hides the bubble, 1 and 2 give Thank, 3 gives Many, and 12 and 40 give We.
		Assert.Equal(new[] { null, "Thank", "Thank", "Many", "We", "We" }, new[] { 0, 1, 2, 3, 12, 40 }.Select(Say));
	}
}
