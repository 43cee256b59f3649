using System;
using System.IO;
using System.Linq;
using Parse;
using UnityEngine;
using Xunit;

public class LeaderboardTests
{
	const string Ann = "{\"id\":\"10\",\"first_name\":\"Ann\",\"last_name\":\"Lee\",\"friends\":[{\"id\":\"11\",\"name\":\"Bo Berg\"}]}";
	const string Bo = "{\"id\":\"11\",\"first_name\":\"Bo\",\"last_name\":\"Berg\",\"friends\":[{\"id\":\"10\",\"name\":\"Ann Lee\"}]}";
	static string folder;

	static string Do(params string[] commands)
	{
		foreach (var command in commands) Example.Commands.Run(command);
		return Example.Commands.Screen().Replace("\r", "");
	}

	static void Facebook(string device, string account)
	{
		Directory.CreateDirectory(Path.Combine(folder, device));
		File.WriteAllText(Path.Combine(folder, device, "facebook.json"), account);
	}

	/// <summary>A player on the device, with his level 1 score on the server (none if 0), opens the map.</summary>
	static void Player(string device, int score, string account = null)
	{
		if (account != null) Facebook(device, account);
		GameRun.Start(folder, device);
		EngineHost.RunUntil(() => Application.loadedLevelName == "IntroScene", 10f);
		if (score > 0)
		{
			UserData.Instance.addOrChangeLevelResult(1, score, 2, 0);
			Tools.instance.StartCoroutine(UserData.Instance.saveUserDataToServer());
		}
		H.loadLevel("MapScene");
		EngineHost.Seconds(3f);
	}

	/// <summary>Players on other devices, P0, P1, ..., with their level 1 scores.</summary>
	static void Others(params int[] scores)
	{
		GameRun.Restart(folder, "others");
		for (int i = 0; i < scores.Length; i++)
		{
			var user = new ParseUser { Username = "p" + i, Password = "p" };
			user["nick"] = "P" + i;
			user.SignUpAsync(default).Wait();
			var result = new ParseObject("LevelResult");
			result["user"] = user;
			result["levelNumber"] = 1;
			result["levelScore"] = scores[i];
			result.SaveAsync().Wait();
		}
	}

	/// <summary>Bo plays and has connected; Ann, who plays too, opens the level start window and connects.</summary>
	static string AnnConnects()
	{
		folder = GameRun.NewFolder();
		Player("bo", 400, Bo);
		Do("click Level1", "wait 1", "click ConnectFacebook", "wait 2");
		Player("ann", 315, Ann);
		return Do("click Level1", "wait 1", "click ConnectFacebook", "wait 2");
	}

	static string Row(int rank, string name, int score, bool you = false) => $"RowRank: {rank}.\n  RowName: {name}\n  RowScore: {score}\n" + (you ? "  RowYou: <- you\n" : "");

	[Fact]
	public void WorldListsShowTheTopTenThenADividerAndTheRowsAroundThePlayer()
	{
		folder = GameRun.NewFolder();
		Others(Enumerable.Range(0, 12).Select(i => 1000 - 10 * i).Concat(new[] { 300, 200, 100 }).ToArray());
		Player("device", 500);
		string screen = Do("click Level1", "wait 1", "click WorldToggle", "wait 1");

		string you = Row(13, UserData.Instance.nick, 500, true);
		Assert.Contains(Row(1, "P0", 1000) + "  " + Row(2, "P1", 990), screen);
		Assert.Contains(Row(10, "P9", 910) + "  DividerText: --- 81% FROM TOP ---\n  " + Row(11, "P10", 900) + "  " + Row(12, "P11", 890) + "  " + you + "  " + Row(14, "P12", 300), screen);
		Assert.Single(screen.Split("RowName: P9\n").Skip(1));
		Assert.Contains(Row(16, "P14", 100), screen);
		screen = Do("click FriendsToggle", "wait 1");
		Assert.Contains("[ConnectFacebook]", screen);
		Assert.DoesNotContain("RowRank", screen);
	}

	[Fact]
	public void ConnectingShowsTheFriendsAndPutsThemOnTheMapOrSwitchesToTheUserWhoHoldsTheAccount()
	{
		folder = GameRun.NewFolder();
		Player("bo", 400, Bo);
		Do("click Level1", "wait 1", "click ConnectFacebook", "wait 2");
		Player("ann", 315);
		Assert.Contains("SmallLoadingLabel: Could not connect to Facebook.", Do("click Level1", "wait 1", "click ConnectFacebook", "frames 5"));
		Assert.Contains("[ConnectFacebook]", Do("wait 3"));
		Assert.Null(UserData.Instance.facebookID);

		Facebook("ann", Ann);
		string screen = Do("click ConnectFacebook", "wait 2");
		Assert.Contains("RowPicture: (picture)\n  " + Row(1, "Bo", 400) + "  RowPicture: (picture)\n  " + Row(2, "Ann", 315, true) + "  [InviteFriends]", screen);
		Assert.Contains("Level1Friend1Picture: friend's picture", screen);
		Assert.Equal("Ann", ParseUser.CurrentUser["firstName"]);
		string ann = ParseUser.CurrentUser.ObjectId;

		Player("ann2", 0, Ann);
		Do("click Level1", "wait 1", "click ConnectFacebook", "wait 6");
		Assert.Equal(ann, ParseUser.CurrentUser.ObjectId);
		Assert.Equal(315, (int)UserData.Instance.getLevelResult(1).levelScore);
		Assert.Contains("Level1Star2: star", Do("wait 1"));
	}

	[Fact]
	public void FriendsScoresAreRankedAndTheirProgressIsBroughtUpToDateAfterARun()
	{
		AnnConnects();
		var bo = ParseUser.Query.WhereEqualTo("facebookID", "11").FindAsync().Result.First();
		bo["levelsCompleted"] = 2;
		bo.SaveAsync().Wait();
		string screen = Do("click StartButton", "wait 6", "tap 1000 400", "wait 5", "tap 1000 400", "wait 25");
		Assert.Contains(Row(1, "Bo", 400) + "  RowPicture: (picture)\n  " + Row(2, "Ann", 365, true), screen);
		Assert.Contains("RowScore: 400\n  " + Row(2, UserData.Instance.nick, 365, true), Do("click ResultsWorldToggle", "wait 1"));
		Assert.Contains("Level2Friend1Picture: friend's picture", Do("click ResultsFriendsToggle", "click ContinueButton", "wait 6"));
	}

	[Fact]
	public void InvitingOpensTheDialogAndReturnsToTheWindow()
	{
		AnnConnects();
		var printed = new StringWriter();
		var console = Console.Out;
		Console.SetOut(printed);
		try { Do("click InviteFriends", "wait 1"); }
		finally { Console.SetOut(console); }
		Assert.Contains("invite dialog: ", printed.ToString());
		Assert.EndsWith("-> 11", printed.ToString().Trim());
		string screen = Do();
		Assert.Contains("[InviteFriends]", screen);
		Assert.DoesNotContain("SmallLoadingLabel", screen);
	}

	[Fact]
	public void TheMapsFacebookTestButtonsPrintWhatFacebookAnswers()
	{
		AnnConnects();
		var printed = new StringWriter();
		Debug.output = printed;
		try { Do("click ExitButton", "wait 1", "click SettingsButton", "wait 1", "click FbMeAndFriendsButton", "click FbFriendsButton", "click FbIdAndNameButton", "click FbPermissionsButton"); }
		finally { Debug.output = Console.Error; }
		Assert.Contains("/me?fields=id,name,friends: {\"id\":\"10\",\"name\":\"Ann Lee\",\"friends\":{\"data\":[{\"id\":\"11\",\"name\":\"Bo Berg\"}]}}", printed.ToString());
		Assert.Contains("/me/friends: {\"data\":[{\"id\":\"11\",\"name\":\"Bo Berg\"}]}", printed.ToString());
		Assert.Contains("/me?fields=id,name: {\"id\":\"10\",\"name\":\"Ann Lee\"}", printed.ToString());
		Assert.Contains("/me/permissions: {\"data\":[{\"permission\":\"public_profile\",\"status\":\"granted\"},{\"permission\":\"user_friends\",\"status\":\"granted\"}]}", printed.ToString());
	}

	[Fact]
	public void PositionsCountFromTheTopOrFromTheFirstRowAfterTheTopTen()
	{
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
		folder = GameRun.NewFolder();
		Others(900, 100);
		Player("device", 0);
		UserData.Instance.reloadScoresTimelimit = 10;
		bool World(bool force = false)
		{
			bool? reloaded = null;
			Tools.instance.StartCoroutine(UserData.Instance.getWorldScoresForLevel(1, r => reloaded = r, force));
			EngineHost.RunUntil(() => reloaded != null, 5f);
			return reloaded.Value;
		}
		int[] Scores() => UserData.Instance.worldLevelScoresTopTen[1].scores.Select(s => s.isPlayer ? -s.score : s.score).ToArray();

		Assert.True(World());
		Assert.Equal(new[] { 900, 100 }, Scores());
		UserData.Instance.addOrChangeLevelResult(1, 500, 2, 0);
		Tools.instance.StartCoroutine(UserData.Instance.saveUserDataToServer());
		EngineHost.Frames(5);
		Assert.True(World(true));
		Assert.Equal(new[] { 900, -500, 100 }, Scores());
		Assert.False(UserData.Instance.worldLevelScoresAroundPlayer.ContainsKey(1));

		var improved = ParseObject.GetQuery("LevelResult").WhereEqualTo("levelScore", 100).FindAsync().Result.First();
		improved["levelScore"] = 700;
		improved.SaveAsync().Wait();
		Assert.False(World());
		Assert.Equal(new[] { 900, -500, 100 }, Scores());
		EngineHost.Seconds(UserData.Instance.reloadScoresTimelimit + 1);
		Assert.True(World());
		Assert.Equal(new[] { 900, 700, -500 }, Scores());
	}
}
