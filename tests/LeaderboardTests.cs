/*
 * Drives the game headlessly through leaderboard and Facebook scenarios and checks the text it
 * shows. Each test makes a fresh folder of devices and starts the game on one device with GameRun.
 * It advances engine time with EngineHost and sends click and wait commands through
 * Example.Commands, whose Screen text the asserts search. Other players are created straight on
 * the Parse backend from a separate "others" run. Facebook accounts come from a facebook.json file
 * written into a device's folder. The static folder field ties the helpers together, so Connected,
 * Others or GameRun.NewFolder must run before Player or Facebook.
 */
using System;
using System.IO;
using System.Linq;
using Parse;
using UnityEngine;
using Xunit;

public class LeaderboardTests
{
	/// <summary>
	/// The accounts use single quotes so they fit in C# string literals, and Facebook turns them
	/// into double quotes before writing. Ann and Bo list each other as friends, by ids 10 and 11.
	/// </summary>
	const string Ann = "{'id':'10','first_name':'Ann','last_name':'Lee','friends':[{'id':'11','name':'Bo Berg'}]}";
	const string Bo = "{'id':'11','first_name':'Bo','last_name':'Berg','friends':[{'id':'10','name':'Ann Lee'}]}";
	static string folder;

	static string Do(params string[] commands)
	{
		// The commands run in order. The returned screen has carriage returns removed, so the
		// asserts' "\n" line endings match on every platform. Do() with no command only reads the
		// screen.
		foreach (var command in commands) Example.Commands.Run(command);
		return Example.Commands.Screen().Replace("\r", "");
	}

	static void Facebook(string device, string account)
	{
		Directory.CreateDirectory(Path.Combine(folder, device));
		File.WriteAllText(Path.Combine(folder, device, "facebook.json"), account.Replace('\'', '"'));
	}

	/// <summary>A new player on the device, with his level 1 score saved unless 0, opens the map.</summary>
	static void Player(string device, int score, string account = null)
	{
		if (account != null) Facebook(device, account);
		GameRun.Start(folder, device);
		// Waits up to 10 seconds of engine time for the intro scene to load, and fails to get
		// there otherwise.
		EngineHost.RunUntil(() => Application.loadedLevelName == "IntroScene", 10f);
		if (score > 0) Save(score);
		H.loadLevel("MapScene");
		EngineHost.Seconds(3f);
	}

	static void Save(int score)
	{
		UserData.Instance.addOrChangeLevelResult(1, score, 2, 0);
		Tools.instance.StartCoroutine(UserData.Instance.saveUserDataToServer());
		EngineHost.Frames(5);
	}

	/// <summary>Bo (or Ann), a new player on his device, has connected from the level start window.</summary>
	static void Connected(int score = 400, string account = Bo)
	{
		// A new folder each time, so devices and accounts made earlier in the same test are no
		// longer used.
		folder = GameRun.NewFolder();
		Player("device", score, account);
		Do("click Level1", "wait 1", "click ConnectFacebook", "wait 2");
	}

	/// <summary>Players on other devices, P0, P1, ..., with their level 1 scores.</summary>
	static void Others(params int[] scores)
	{
		// The others run gets a fresh folder that becomes the test's folder, so the devices set up
		// after it are placed in that same folder.
		GameRun.Restart(folder = GameRun.NewFolder(), "others");
		for (int i = 0; i < scores.Length; i++)
		{
			var user = new ParseUser { Username = "p" + i, Password = "p" };
			user["nick"] = "P" + i;
			user.SignUpAsync(default).Wait();
			var result = new ParseObject("LevelResult") { ["user"] = user, ["levelNumber"] = 1, ["levelScore"] = scores[i] };
			result.SaveAsync(System.Threading.CancellationToken.None).Wait();
		}
	}

	/// <summary>
	/// Reproduces the lines one leaderboard row prints. The "&lt;- you" line appears only on the
	/// player's own row. Friend rows add a picture line first.
	/// </summary>
	static string Row(int rank, string name, int score, bool you = false) => $"  RowRank: {rank}.\n  RowName: {name}\n  RowScore: {score}\n" + (you ? "  RowYou: <- you\n" : "");
	static string Friend(int rank, string name, int score, bool you = false) => "  RowPicture: (picture)\n" + Row(rank, name, score, you);

	/// <summary>Plays level 1 to its results as a player would: closes tutorials, jumps the enemies ahead.</summary>
	static void PlayToResults()
	{
		GameRun.RunJumpingEnemies(() => GameObject.Find("ContinueButton") != null, 60f);
		Do("wait 20");
	}

	[Fact]
	public void WorldListsShowTheTopTenThenADividerAndTheRowsAroundThePlayer()
	{
		// Twelve scores fall by 10 from 1000, so P0 has 1000 and P11 has 890, and then P12 to P14
		// hold 300, 200 and 100. The player's 500 falls between P11 and P12, which gives rank 13.
		Others(Enumerable.Range(0, 12).Select(i => 1000 - 10 * i).Concat(new[] { 300, 200, 100 }).ToArray());
		Player("device", 500);
		string screen = Do("click Level1", "wait 1", "click WorldToggle", "wait 1");

		Assert.Contains(Row(1, "P0", 1000) + Row(2, "P1", 990), screen);
		// After rank 10 a divider comes, and then the rows around the player, from P10 at rank 11
		// to P12 at rank 14.
		Assert.Contains(Row(10, "P9", 910) + "  DividerText: --- 81% FROM TOP ---\n" + Row(11, "P10", 900) + Row(12, "P11", 890) + Row(13, UserData.Instance.nick, 500, true) + Row(14, "P12", 300), screen);
		screen = Do("click FriendsToggle", "wait 1");
		Assert.Contains("[ConnectFacebook]", screen);
		Assert.DoesNotContain("RowRank", screen);
	}

	[Fact]
	public void ConnectingShowsTheFriendsAndPutsThemOnTheMapOrSwitchesToTheUserWhoHoldsTheAccount()
	{
		Connected();
		Player("ann", 315);
		// Ann's device has no facebook.json yet, so the connect fails. Three seconds later the
		// connect button is back.
		Assert.Contains("SmallLoadingLabel: Could not connect to Facebook.", Do("click Level1", "wait 1", "click ConnectFacebook", "frames 5"));
		Assert.Contains("[ConnectFacebook]", Do("wait 3"));

		Facebook("ann", Ann);
		string screen = Do("click ConnectFacebook", "wait 2");
		Assert.Contains(Friend(1, "Bo", 400) + Friend(2, "Ann", 315, true) + "  [InviteFriends]", screen);
		Assert.Contains("Level1Friend1Picture: friend's picture", screen);
		Assert.Equal("Ann", ParseUser.CurrentUser["firstName"]);
		string ann = ParseUser.CurrentUser.ObjectId;

		// A second device uses Ann's account with no score of its own. Connecting must switch it
		// to the user who already holds that account, so the ObjectId matches and level 1 shows a
		// second star.
		Player("ann2", 0, Ann);
		Do("click Level1", "wait 1", "click ConnectFacebook", "wait 6");
		Assert.Equal(ann, ParseUser.CurrentUser.ObjectId);
		Assert.Contains("Level1Star2: star", Do("wait 1"));

		// Ann's better run here is what her first device loads on its next start, not its older cache.
		Save(600);
		GameRun.Start(folder, "ann");
		EngineHost.RunUntil(() => Tools.hasLoadedDataFromParseFirstTime, 10f);
		Assert.Equal(600, UserData.Instance.getLevelResult(1).levelScore);
	}

	[Fact]
	public void ALinkOrAFriendsQueryThatTimesOutIsTakenAsFailed()
	{
		folder = GameRun.NewFolder();
		Player("ann", 315, Ann);
		// With the backend unreachable, 25 seconds must be enough for the link and the friends
		// query to give up. The link must then count as not connected, and no exception may reach
		// EngineHost.exceptions.
		Tools.instance.StartCoroutine(Tools.instance.loginWithFacebook());
		ParseServer.unreachable = true;
		try
		{
			Tools.instance.StartCoroutine(UserData.Instance.syncFBAccountToParse());
			EngineHost.Seconds(25f);
			Assert.False(UserData.Instance.isParseAccountConnectedToFacebook());

			ParseServer.unreachable = false;
			Tools.instance.StartCoroutine(UserData.Instance.syncFBAccountToParse());
			EngineHost.Frames(5);
			Assert.True(UserData.Instance.isParseAccountConnectedToFacebook());
			ParseServer.unreachable = true;
			Tools.instance.StartCoroutine(Tools.instance.loadFacebookFriends());
			EngineHost.Seconds(25f);
		}
		finally { ParseServer.unreachable = false; }
		Assert.Empty(EngineHost.exceptions);
	}

	[Fact]
	public void FriendsScoresAreRankedAndTheirProgressIsBroughtUpToDateAfterARun()
	{
		Connected(900);
		Facebook("ann", Ann);
		GameRun.Start(folder, "ann");
		EngineHost.RunUntil(() => Application.loadedLevelName == "IntroScene", 10f);
		Do("wait 2", "click IntroScreen", "click SkipIntroButton", "wait 5");
		PlayToResults();
		int score = UserData.Instance.getLevelResult(1).levelScore;
		Assert.Contains(Friend(1, "Bo", 900) + Friend(2, "Ann", score, true), Do("click ResultsConnectFacebook", "wait 3"));
		Assert.Contains("RowScore: 900\n" + Row(2, UserData.Instance.nick, score, true), Do("click ResultsWorldToggle", "wait 1"));

		// Raises Bo's levelsCompleted directly on the backend. After another run and Continue, his
		// picture must show at level 2 on the map.
		var bo = ParseUser.Query.WhereEqualTo("facebookID", "11").FindAsync().Result.First();
		bo["levelsCompleted"] = 2;
		bo.SaveAsync(System.Threading.CancellationToken.None).Wait();
		Do("click RestartButton", "wait 2");
		PlayToResults();
		Assert.Contains("Level2Friend1Picture: friend's picture", Do("click ContinueButton", "wait 6"));
	}

	[Fact]
	public void InvitingOpensTheDialogAndReturnsToTheWindow()
	{
		Connected(0, Ann);
		// The invite dialog line is written to Console.Out. Console.Out is captured for the
		// command and restored even if a command throws. The line ends with "-> 11", Bo's id.
		TextWriter printed = new StringWriter(), console = Console.Out;
		Console.SetOut(printed);
		try { Do("click InviteFriends", "wait 1"); }
		finally { Console.SetOut(console); }
		Assert.EndsWith("invite dialog: Invite friends: Come and run with me! -> 11", printed.ToString().Trim());
		string screen = Do();
		Assert.Contains("[InviteFriends]", screen);
		Assert.DoesNotContain("SmallLoadingLabel", screen);
	}

	[Fact]
	public void TheMapsFacebookTestButtonsPrintWhatFacebookAnswers()
	{
		Connected(0, Ann);
		var printed = new StringWriter();
		// The test buttons log through Debug.output, so it is redirected for the clicks and set
		// back to Console.Error afterwards.
		Debug.output = printed;
		try { Do("click ExitButton", "wait 1", "click SettingsButton", "wait 1", "click FbMeAndFriendsButton", "click FbFriendsButton", "click FbIdAndNameButton", "click FbPermissionsButton"); }
		finally { Debug.output = Console.Error; }
		string log = printed.ToString().Replace('"', '\'');
		Assert.Contains("/me?fields=id,name,friends: {'id':'10','name':'Ann Lee','friends':{'data':[{'id':'11','name':'Bo Berg'}]}}", log);
		Assert.Contains("/me/friends: {'data':[{'id':'11'", log);
		Assert.Contains("/me?fields=id,name: {'id':'10','name':'Ann Lee'}", log);
		Assert.Contains("/me/permissions: {'data':[{'permission':'public_profile'", log);
	}

	[Fact]
	public void PositionsCountFromTheTopOrFromTheFirstRowAfterTheTopTen()
	{
		// Builds a list in the given order and checks that setPositionData sorts it from high to
		// low. It returns each row's position. With the player at 20, six rows take 16 to 21. With
		// the player at 12, three rows take 11 to 13. With the player at 0, the rows count 1 to 3
		// from the top.
		int[] Ranks(int playerPosition, params int[] scores)
		{
			var list = new LevelScores(1, scores.Select(s => new PlayerScore("n", s, 1, 0, false)).ToList()) { mainPlayerPosition = playerPosition };
			list.setPositionData();
			Assert.Equal(scores.OrderByDescending(s => s), list.scores.Select(p => p.score));
			return list.scores.Select(p => p.playerPosition).ToArray();
		}
		Assert.Equal(new[] { 1, 2, 3 }, Ranks(0, 200, 300, 100));
		Assert.Equal(new[] { 16, 17, 18, 19, 20, 21 }, Ranks(20, 60, 50, 40, 30, 20, 10));
		Assert.Equal(new[] { 11, 12, 13 }, Ranks(12, 30, 20, 10));
	}

	[Fact]
	public void TheWorldListPutsThePlayerInOnceAndReloadsOnlyWhenForcedOrAfterTheTimeLimit()
	{
		Others(900, 100);
		Player("device", 0);
		// A 10-second limit, so waiting 11 seconds later lets an unforced call reload.
		UserData.Instance.reloadScoresTimelimit = 10;
		bool World(bool force = false)
		{
			bool? reloaded = null;
			Tools.instance.StartCoroutine(UserData.Instance.getWorldScoresForLevel(1, r => reloaded = r, force));
			EngineHost.RunUntil(() => reloaded != null, 5f);
			return reloaded.Value;
		}
		// The player's own row is negated so that its place in the order shows in one array.
		int[] Scores() => UserData.Instance.worldLevelScoresTopTen[1].scores.Select(s => s.isPlayer ? -s.score : s.score).ToArray();

		Assert.True(World());
		Assert.Equal(new[] { 900, 100 }, Scores());
		Save(500);
		Assert.True(World(true));
		// A forced reload after Save(500) puts the player once, between 900 and 100.
		Assert.Equal(new[] { 900, -500, 100 }, Scores());

		var improved = ParseObject.GetQuery("LevelResult").WhereEqualTo("levelScore", 100).FindAsync().Result.First();
		improved["levelScore"] = 700;
		improved.SaveAsync(System.Threading.CancellationToken.None).Wait();
		// The backend change from 100 to 700 is not seen by an unforced call within the limit.
		// After 11 seconds the list reloads, and 700 ranks above the player's 500.
		Assert.False(World());
		Assert.Equal(new[] { 900, -500, 100 }, Scores());
		EngineHost.Seconds(UserData.Instance.reloadScoresTimelimit + 1);
		Assert.True(World());
		Assert.Equal(new[] { 900, 700, -500 }, Scores());
	}
}
