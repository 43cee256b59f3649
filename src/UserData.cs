/*
 * Holds one player's progress, currency, keys and level results in a single shared UserData, and
 * moves that state between a Parse backend, a JSON copy in ObscuredPrefs and the running game.
 * Start-up goes through initData or the Facebook entry points, which log in or sign up a Parse
 * user and then call loadAllDataFromPFUser; that fetch feeds loadAllDataFromCachedPFUser, which
 * picks the local cache, the server values or fresh defaults. Saving runs the other way:
 * saveUserDataToServer writes the user fields, then saveLevelResultsToServer writes only dirty
 * level results, records whether either failed and always refreshes the local cache. Score board
 * coroutines fill per-level dictionaries of friend and world scores, throttled by per-level reload
 * timestamps.
 */
using System.Collections; 
using System.Collections.Generic; 
using UnityEngine;
using System.Threading.Tasks; 
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// Class to hold properties for the user. Almost all fields in this class are obscured
/// Use UserData.Instance to access singleton
/// </summary>
public class UserData {

    //Properties must be public for serialization (and simple types)
    public ObscuredString username;
    /// <summary>
    /// Shown on score boards and sent to the server as the "nick" field; set locally for a new
    /// guest before sign-up and replaced by the server value on load.
    /// </summary>
    public ObscuredString nick;
    /// <summary>
    /// Read from the server user on load; isParseAccountConnectedToFacebook treats null,
    /// one-character values and "undefined" as not connected.
    /// </summary>
    public string facebookID;

    //obscured lists gives some trouble at serialization
    public List<LevelResult> levelResults;

    //Levels that you can collect keys at
    public List<ObscuredInt> silverKeysForLevels;
    /// <summary>
    /// Level numbers where the gold key has been taken; saved to the server as plain ints under
    /// "goldKeys" and rebuilt from boxed longs on load.
    /// </summary>
    public List<ObscuredInt> goldKeysForLevels;
    //stores shopIDs that has been visited 
    public List<ObscuredInt> shopsVisited;

    /// <summary>
    /// Minimum gap, in seconds of Time.time, between two unforced score reloads of the same level,
    /// as checked by shouldAbortScoresBecauseTimeout.
    /// </summary>
    public float reloadScoresTimelimit = 120;

	public ObscuredInt 			silverKeysAmount;
	public ObscuredInt 			levelsCompleted;
	/// <summary>
	/// Persistent DNA total, saved as "dnaStash"; kept apart from dnaFromEnemies, which only covers
	/// the current level.
	/// </summary>
	public ObscuredInt 			dnaStash;
    /// <summary>
    /// The dna you have gotten from enemies in the current level.
    /// </summary>
    public ObscuredInt          dnaFromEnemies;
	/// <summary>
	/// Saved as "hideAds"; a user created by createNewUser starts with false on the server.
	/// </summary>
	public ObscuredBool 		hideAds;
    public ObscuredInt          lastCompletedLevel;

    public string firstName;
    public string lastName;

    /// <summary>
    /// Set true at the end of loadAllDataFromCachedPFUser whichever source it used, and false when
    /// a Facebook or saved-id login fails before any data is loaded.
    /// </summary>
    public bool loadDataSuccess;
    /// <summary>
    /// Result of the last link attempt in syncFBAccountToParse; left unchanged when the account was
    /// already linked.
    /// </summary>
    public bool linkFBAccountSuccess;
    private System.Func<bool, bool> initDoneCallback;

    /// <summary>
    /// Backing field for Instance, created on first access.
    /// </summary>
    private static UserData instance = null;

    /// <summary>
    /// Rebuilt from scratch by calculateFluffyDictionary and null until that runs.
    /// </summary>
    public Dictionary<int, int> fluffyDictionary;     //fluffyNumber, amountOfOccurance
    /// <summary>
    /// getParseDataForFacebookFriends fills these entries' Parse data and cleanFacebookFriends
    /// drops those without data or a profile texture; their pUser and parseID values drive the
    /// friend score query.
    /// </summary>
    public List<FacebookFriend> facebookFriendsThatPlayMNR = new List<FacebookFriend>();
    /// <summary>
    /// Friend score board per level number; replaced on every successful reload and removed when a
    /// reload returns nothing.
    /// </summary>
    public Dictionary<int, LevelScores> friendsLevelScores = new Dictionary<int, LevelScores>();
    /// <summary>
    /// Contains best scores and around player for the world. The around player contains doubles compared to the topTen. Used for scoreboard component
    /// </summary>
    public Dictionary<int, LevelScores> worldLevelScoresTopTen = new Dictionary<int, LevelScores>();
    /// <summary>
    /// The entries near the player's own score, per level; only built when the player has a score
    /// and eco mode is off, and removed whenever a reload does not build it.
    /// </summary>
    public Dictionary<int, LevelScores> worldLevelScoresAroundPlayer = new Dictionary<int, LevelScores>();

    /// <summary>
    /// The last time (in seconds) the highscores for facebook has been reloaded. Needed so that we don't spam
    /// the service too much with reloading scores. Conserving bandwidth
    /// </summary>
    private float lastTimeReloadedFacebookScores = 0;
    private float lastTimeReloadedWorldScores = 0;
    private int lastLevelNumberReloadWorld = 0;
    private int lastLevelNumberReloadFacebook = 0;
    /// <summary>
    /// Per-level Time.time of the last allowed world score reload; a missing key or 0 means the
    /// next request goes to the server.
    /// </summary>
    private Dictionary<int, float> lastTimeForWorldLevels = new Dictionary<int, float>();
    /// <summary>
    /// Same throttling record for friend scores, kept separate so the world and friend boards of
    /// one level reload on their own schedules.
    /// </summary>
    private Dictionary<int, float> lastTimeForFacebookLevels = new Dictionary<int, float>();
    //Temp calculated values
    [HideInInspector]
    public int totalFluffies;
    /// <summary>
    /// totalFluffies and totalStars are derived totals refreshed by calculateTotalFluffiesAndStars.
    /// </summary>
    [HideInInspector]
    public int totalStars;

    //Done filling fields-----
    public static UserData Instance {
		get {
			// Created on first access and reused afterwards; nothing in this class sets it back to
			// null.
			if(instance == null){
				instance = new UserData();
			}
			return instance;
		}
	}

    /// <summary>
    /// LevelResult objects from the last server fetch; null means that fetch produced nothing,
    /// which keeps loadAllDataFromCachedPFUser off its server branch.
    /// </summary>
    public Parse.ParseObject[] levelResultsArray;
    /// <summary>
    /// True only if both the user fetch and the level result query completed in the last
    /// loadAllDataFromPFUser; false lets a local cache win on load.
    /// </summary>
    private bool userFetchAsyncSuccess;

    /// <summary>
    /// Written by saveLevelResultsToServer and read by saveUserDataToServer right after awaiting
    /// it, so it is only meaningful once that coroutine has finished.
    /// </summary>
    private bool saveLevelResultsToServerFailed;

    public void resetDNAFromEnemies()
    {
        // Writes through Instance rather than this, so whichever object it is called on, the
        // shared object changes.
        Instance.dnaFromEnemies = 0;
    }

    public void addToDNAFromEnemies(int amount)
    {
        Instance.dnaFromEnemies += amount;

        // A total below zero, whether from a negative amount or from wraparound, is pulled back to
        // 0, so the value never stays negative.
        if (Instance.dnaFromEnemies < 0)
            Instance.dnaFromEnemies = 0; //safe guard against overflow
    }

    public void clearAllHighScores()
    {
        // Clearing the timestamps as well as the boards means the next request for any level skips
        // the throttle and queries the server.
        lastTimeForWorldLevels.Clear();
        lastTimeForFacebookLevels.Clear();
        friendsLevelScores.Clear();
        worldLevelScoresTopTen.Clear();
        worldLevelScoresAroundPlayer.Clear();
    }

    private void sendDebugInfoOnce()
    {
        bool hasSent = ObscuredPrefs.GetBool("hasSentDebugInfo");

        // The upload starts only while this saved flag is not true.
        if (!hasSent)
        {
            Tools.instance.StartCoroutine(Instance.sendDebugInfo());
            // The flag is written right after the coroutine starts, not after it finishes, so
            // later calls skip the upload whatever its outcome.
            ObscuredPrefs.SetBool("hasSentDebugInfo", true);
        }
    }

    private float getLastTimeForLevel(Dictionary<int, float> lastTimeForLevels, int level)
    {


        // A miss stores 0 for the level before returning 0, so the key exists afterwards and 0
        // reads as never loaded.
        if (lastTimeForLevels.ContainsKey(level))
            return lastTimeForLevels[level];
        else
            lastTimeForLevels[level] = 0;

        return 0;
    }
    public void clearLastTimetampForWorldLevel(int level)
    {
        // 0 is what shouldAbortScoresBecauseTimeout treats as never loaded, so the next world
        // score request for this level goes to the server.
        lastTimeForWorldLevels[level] = 0;
    }

    private void setLastTimetampForLevel(Dictionary<int, float> lastTimeForLevels, int level, float timestamp)
    {
        lastTimeForLevels[level] = timestamp;
    }

    /// <summary>
    /// Returns false, and stamps Time.time as the new reload time, when forced, when never loaded,
    /// or when more than reloadScoresTimelimit seconds have passed; otherwise returns true so
    /// callers keep their cached boards. Example with the default 120: last reload at 50 and now
    /// 100 gives a gap of 50, not over 120, so it aborts; at 200 the gap is 150, so it reloads and
    /// stores 200.
    /// </summary>
    private bool shouldAbortScoresBecauseTimeout(int levelNumber, Dictionary<int, float> lastTimeForLevels, bool forceReload = false)
    {
        float lastReloadTime = getLastTimeForLevel(lastTimeForLevels, levelNumber);

        // Forcing still records the time, so a forced reload also restarts the wait for later
        // unforced calls.
        if (forceReload)
        {
            lastReloadTime = Time.time;
            setLastTimetampForLevel(lastTimeForLevels, levelNumber, lastReloadTime);

            return false;
        }


        if (lastReloadTime == 0 || Time.time - lastReloadTime > reloadScoresTimelimit)
        {//reload
            lastReloadTime = Time.time;
            setLastTimetampForLevel(lastTimeForLevels, levelNumber, lastReloadTime);

            return false;
        }

        return true;
    }
    /// <summary>
    /// Gets the facebook scores for level.
    /// </summary>
    /// <returns>The facebook scores for level.</returns>
    /// <param name="levelNumber">The level to retrive scores from.</param>
    public IEnumerator getFacebookScoresForLevel(int levelNumber, Action<bool> callback = null, bool forceReload = false)
    {
        //Parse account is not connected to Facebook
        if (!isParseAccountConnectedToFacebook())
        {
            // Callers get false both here, without a Facebook link, and when cached scores are
            // kept below, so false alone does not tell which case happened.
            if (callback != null)
                callback(false);

            yield break;
        }


        //dont spam the servers
        if (shouldAbortScoresBecauseTimeout(levelNumber, lastTimeForFacebookLevels, forceReload))
        {
            //use cached scores
            if (callback != null)
                callback(false);

            yield break;
        }


        // Stays null unless the friend query completes; null at the end removes any cached friend
        // board for this level and reports false.
        LevelScores facebookScores = null;

        // Friend users become a WhereContainedIn filter, so only LevelResult rows owned by these
        // friends come back, highest non-zero score first, at most 50.
        List<Parse.ParseUser> friendParseObjects = facebookFriendsThatPlayMNR.Select(x => x.pUser).ToList();

        if (isParseAccountConnectedToFacebook())
        {
            var query = Parse.ParseObject.GetQuery("LevelResult")
                                            .WhereEqualTo("levelNumber", levelNumber)
                                            .WhereNotEqualTo("levelScore", 0)
                                            .WhereContainedIn("user", friendParseObjects)
                                            .OrderByDescending("levelScore").Limit(50);

            Task inTask = null;
            // The lambda stores the task in inTask so its typed result can be read after the
            // coroutine ends; the cast below assumes FindAsync's task type.
            yield return Tools.instance.StartCoroutine(H.callParseFunction(tok =>{ var c = query.FindAsync(tok); inTask = c; return c; }));

            Task<IEnumerable<Parse.ParseObject>> t = (Task<IEnumerable<Parse.ParseObject>>)inTask;

            // Only a completed query produces a board; any other outcome leaves facebookScores
            // null.
            if(H.isTaskCompleted(t))
            {
                var fbScores = t.Result.ToArray();

                List<PlayerScore> tmpFBScoreList = new List<PlayerScore>();

                for (int i = 0; i < fbScores.Length; i++)
                {
                    tmpFBScoreList.Add(new PlayerScore(fbScores[i]));
                }

                facebookScores = new LevelScores(levelNumber, tmpFBScoreList, false);
            }
        }
        if (facebookScores != null)
        {
            for (int i = 0; i < facebookScores.scores.Count; i++)
            {
                var ps = facebookScores.scores[i];
                // Matches each row's user pointer ObjectId to a friend's parseID; rows with no
                // matching friend keep whatever the PlayerScore constructor set.
                var facebookFriend = facebookFriendsThatPlayMNR.FirstOrDefault(x => x.parseID == ps.parseObject.Get<Parse.ParseObject>("user").ObjectId);

                if(facebookFriend != null)
                {
                    // Passes the friend's texture and names with the row's score, and flags the
                    // entry whose friend is the current user.
                    ps.setDataForFacebookList(facebookFriend.profileTexture, facebookFriend.firstName, facebookFriend.lastName, ps.parseObject.Get<int>("levelScore"), levelNumber, 0, facebookFriend.parseID == Parse.ParseUser.CurrentUser.ObjectId);
                }
            }

            // Positions are set only after every entry has its data, then the board replaces any
            // earlier one for this level.
            facebookScores.setPositionData();

            friendsLevelScores[levelNumber] = facebookScores;

            if (callback != null)
                callback(true);
        }
        else
        {
            friendsLevelScores.Remove(levelNumber);

            if (callback != null)
                callback(false);
        }
    }

    /// <summary>
    /// Gets the world scores for level.
    /// </summary>
    /// <returns>The top ten highscores around the player.</returns>
    /// <param name="levelNumber">The level to retrive scores from.</param>
    /// <param name="forceReload">If set to <c>true</c>[force reload].</param>
    public IEnumerator getWorldScoresForLevel(int levelNumber, Action<bool> callback = null, bool forceReload = false)
    {
        //dont spam the servers
        if (shouldAbortScoresBecauseTimeout(levelNumber, lastTimeForWorldLevels, forceReload))
        {
            //use cached scores
            if (callback != null)
                callback(false);

            yield break;
        }

        // topTenScores holds the best ten for the level, otherTenScores the entries just above and
        // below the player's own score; each stays null when its data is not loaded.
        LevelScores topTenScores = null;
        LevelScores otherTenScores = null;
        // Taken from the local LevelResult, not the server, so an unsaved better score already
        // places the player; 0 means no score and disables the around-player queries.
        int playerScoreForThisLevel = 0;
        LevelResult lr = getLevelResult(levelNumber);
        if (lr != null && lr.levelScore > 0)
        {
            playerScoreForThisLevel = lr.levelScore;
        }

        bool playerIsInTopTen = false;
        bool playeHasNoScore = false;

        // Best ten non-zero scores for the level, highest first.
        var queryWorld = Parse.ParseObject.GetQuery("LevelResult").WhereEqualTo("levelNumber", levelNumber).WhereNotEqualTo("levelScore", 0).OrderByDescending("levelScore").Limit(10);

        // Counts every non-zero score for the level; used as the total for percentFromTop.
        var queryWorldCountPlayers = Parse.ParseObject.GetQuery("LevelResult").WhereEqualTo("levelNumber", levelNumber).WhereNotEqualTo("levelScore", 0);
        // Counts non-zero scores at or above the player's, which is the player's rank including
        // their own row; e.g. 41 better scores plus their own gives 42.
        var queryCountBeforePlayerTotal = Parse.ParseObject.GetQuery("LevelResult").WhereEqualTo("levelNumber", levelNumber).WhereNotEqualTo("levelScore", 0).WhereGreaterThanOrEqualTo("levelScore", playerScoreForThisLevel);

        // Up to five scores at or above the player's, taken lowest first so they are the ones
        // closest to the player.
        var queryWorldBefore = Parse.ParseObject.GetQuery("LevelResult")
                                                .WhereEqualTo("levelNumber", levelNumber)
                                                .WhereNotEqualTo("levelScore", 0)
                                                .WhereGreaterThanOrEqualTo("levelScore", playerScoreForThisLevel)
                                                .OrderBy("levelScore")
                                                .Limit(5);

        // Up to five scores strictly below the player's, highest first, again the closest ones.
        var queryWorldAfter = Parse.ParseObject.GetQuery("LevelResult")
                                                .WhereEqualTo("levelNumber", levelNumber)
                                                .WhereNotEqualTo("levelScore", 0)
                                                .WhereLessThan("levelScore", playerScoreForThisLevel)
                                                .OrderByDescending("levelScore")
                                                .Limit(5);

        // Include("user") brings the user rows with the results so fillScoresWithNicks can read
        // each nick.
        queryWorld = queryWorld.Include("user");
        queryWorldBefore = queryWorldBefore.Include("user");
        queryWorldAfter = queryWorldAfter.Include("user");        

        // Order matters: the world query is always index 0 and the four extra tasks, when added,
        // are indexes 1 to 4 in this order, which the casts below rely on.
        List<Func<Task>> scoreQueries = new List<Func<Task>>();

        scoreQueries.Add(() => queryWorld.FindAsync());

        // The extra queries run only when the player has a score and eco mode is off; these same
        // conditions decide whether the branch that reads indexes 1 to 4 is reached.
        if(playerScoreForThisLevel > 0 && !RemoteSettings.parseEcoMode)
        {
            scoreQueries.Add(() => queryWorldCountPlayers.CountAsync());
            scoreQueries.Add(() => queryCountBeforePlayerTotal.CountAsync());

            scoreQueries.Add(() => queryWorldBefore.FindAsync());
            scoreQueries.Add(() => queryWorldAfter.FindAsync());
        }

        // All queued queries go through H.callBatchParseFunctions with 10f as the second argument;
        // their tasks are then read from H.handOverBatchTasks in queue order.
        yield return Tools.instance.StartCoroutine(H.callBatchParseFunctions(scoreQueries, 10f));

        var returnedTasks = H.handOverBatchTasks;

        var tWorld = (Task<IEnumerable<Parse.ParseObject>>)returnedTasks[0];

        // If the top ten failed, both boards stay null, the timestamp is cleared below and the
        // callback gets false.
        if (H.isTaskCompleted(tWorld))
        {
            //Process highsore - find players position
            List<Parse.ParseObject> topTen = tWorld.Result.ToList();

            int playerPositionForThisLevel = 0;
            int totalNumberOfPlayerOnThisLevel = 0;

            var tmpPlrScoreList = new List<PlayerScore>();
            for (int i = 0; i < topTen.Count; i++)
            {
                tmpPlrScoreList.Add(new PlayerScore(topTen[i]));
            }

            topTenScores = new LevelScores(levelNumber, tmpPlrScoreList, true);

            //see if user is in topTen
            bool playerInTopTen = false;
            // A row whose user pointer cannot be read throws inside the lookup, and the empty
            // catch leaves playerInTopTen false.
            try
            {
                playerInTopTen = topTen.FirstOrDefault(x => x.Get<Parse.ParseObject>("user").ObjectId == Parse.ParseUser.CurrentUser.ObjectId) != null;
            }
            catch { }

            // Three cases: in the top ten, so no around list is needed; no score or eco mode, so
            // none can be built; or outside the top ten with a score, so the around list is built.
            if (playerInTopTen)
            {
                playerIsInTopTen = true;
                playeHasNoScore = false;
            }
            else if (playerScoreForThisLevel <= 0 || RemoteSettings.parseEcoMode)
            {
                playeHasNoScore = true;
                playerIsInTopTen = false;
            }
            else
            {
                playerIsInTopTen = false;
                playeHasNoScore = false;

                List<Parse.ParseObject> parseScoresBefore = new List<Parse.ParseObject>();
                List<Parse.ParseObject> parseScoresAfter = new List<Parse.ParseObject>();
                List<Parse.ParseObject> parseScoresAroundPlayer = null;

                // Each follow-up task is checked on its own, so a failed count leaves 0 and a
                // failed list leaves an empty list instead of dropping the board.
                var tWorldCountTotal = (Task<int>)returnedTasks[1];

                if (H.isTaskCompleted(tWorldCountTotal))
                {                    
                    totalNumberOfPlayerOnThisLevel = tWorldCountTotal.Result;
                }

                var tWorldCount = (Task<int>)returnedTasks[2];

                if(H.isTaskCompleted(tWorldCount))
                {
                    playerPositionForThisLevel = tWorldCount.Result;
                }

                var tWorldBefore = (Task<IEnumerable<Parse.ParseObject>>)returnedTasks[3];

                if (H.isTaskCompleted(tWorldBefore))
                {
                    parseScoresBefore = tWorldBefore.Result.ToList();
                }

                var tWorldAfter = (Task<IEnumerable<Parse.ParseObject>>)returnedTasks[4];

                if (H.isTaskCompleted(tWorldAfter))
                {                    
                    parseScoresAfter = tWorldAfter.Result.ToList();
                }

                // Joins the rows above (ascending) and below (descending) into one list of up to
                // ten before the player's own row is removed and re-added.
                parseScoresBefore.AddRange(parseScoresAfter);

                parseScoresAroundPlayer = parseScoresBefore;

                List<PlayerScore> tmpList = new List<PlayerScore>();
                for (int i = 0; i < parseScoresAroundPlayer.Count; i++)
                {
                    tmpList.Add(new PlayerScore(parseScoresAroundPlayer[i]));
                }

                otherTenScores = new LevelScores(levelNumber, tmpList, false);
                otherTenScores.mainPlayerPosition = playerPositionForThisLevel;
                // Integer percentage of players at or above the player's score; the clamp keeps
                // the divisor at least 1. Example: position 42 of 200 players gives 4200 / 200 =
                // 21.
                otherTenScores.percentFromTop = playerPositionForThisLevel * 100 / Mathf.Clamp(totalNumberOfPlayerOnThisLevel, 1, 1000000000);
            }
        }

        // Server rows for the current user are removed from both boards here and a local entry is
        // added back after nicks are filled, so the player's row shows the local score.
        if (topTenScores != null)
            removePlayer(topTenScores);

        if (otherTenScores != null)
            removePlayer(otherTenScores);

        // Removes from the around board any row already in the top ten, compared by LevelResult
        // ObjectId.
        if (topTenScores != null && otherTenScores != null)
            removeDoubles(topTenScores, otherTenScores);


        //Fill with data
        if (topTenScores != null && otherTenScores != null && otherTenScores.scores != null)
        {
            // Both boards are filled in one pass over a combined list; it holds the same
            // PlayerScore objects, so the data lands in both boards.
            List<PlayerScore> allScores = new List<PlayerScore>(topTenScores.scores);
            allScores.AddRange(otherTenScores.scores);

            yield return Tools.instance.StartCoroutine(fillScoresWithNicks(allScores, levelNumber));
        }
        else if (topTenScores != null && topTenScores.scores != null)
        {
            yield return Tools.instance.StartCoroutine(fillScoresWithNicks(topTenScores.scores, levelNumber));
        }

        // The player's entry goes into the top ten only when the player's server row was found
        // there; otherwise it is added to the around board below.
        if (topTenScores != null && playerIsInTopTen && !playeHasNoScore)
        {
            //Add player score after data has loaded
            addPlayer(topTenScores, playerScoreForThisLevel, levelNumber);
        }

        if (otherTenScores != null && !playeHasNoScore)
        {
            addPlayer(otherTenScores, playerScoreForThisLevel, levelNumber);
        }

        if (topTenScores != null)
        {
            // setPositionData runs after the player's entry is added, so that entry gets a
            // position too.
            topTenScores.setPositionData();
            worldLevelScoresTopTen[levelNumber] = topTenScores;
        }

        if(otherTenScores != null)
        {        
            otherTenScores.setPositionData();
            worldLevelScoresAroundPlayer[levelNumber] = otherTenScores;
        }
        else if(worldLevelScoresAroundPlayer.ContainsKey(levelNumber))
        {
            worldLevelScoresAroundPlayer.Remove(levelNumber);
        }

        // Clearing the stamp on failure lets the next request retry at once instead of waiting
        // reloadScoresTimelimit seconds.
        if (topTenScores == null)
            clearLastTimetampForWorldLevel(levelNumber);

        // true only means the top ten loaded; the around-player board may still be absent.
        if (callback != null) {
            //Set we are done
            callback(topTenScores != null);
        }
    }    

    private void addPlayer(LevelScores toThis, int score, int levelNumber)
    {
        // Builds the player's row from the current Parse user's nick and the given local score
        // rather than from a server row.
        PlayerScore ps = new PlayerScore(Parse.ParseUser.CurrentUser.Get<string>("nick"), score, levelNumber, 0, true);

        toThis.scores.Add(ps);
    }

    private void removeDoubles(LevelScores topTen, LevelScores tenAroundPlayer)
    {
        for (int i = 0; i < topTen.scores.Count; i++)
        {
            // For each top ten row, at most one matching row is removed from the around board.
            var item = tenAroundPlayer.scores.FirstOrDefault(x => x.parseObject.ObjectId == topTen.scores[i].parseObject.ObjectId);

            if (item != null)
            {
                tenAroundPlayer.scores.Remove(item);
            }
        }
    }

    private void removePlayer(LevelScores levelScores)
    {
        bool userIsPresent = false;
        try
        {
            // An exception while reading user pointers leaves userIsPresent false, so nothing is
            // removed.
            userIsPresent = levelScores.scores.FirstOrDefault(x => x.parseObject.Get<Parse.ParseObject>("user").ObjectId == Parse.ParseUser.CurrentUser.ObjectId) != null;
        }
        catch { }

        if (userIsPresent)
        {
            // Only the first row of the current user is removed.
            levelScores.scores.Remove(levelScores.scores.FirstOrDefault(x => x.parseObject.Get<Parse.ParseObject>("user").ObjectId == Parse.ParseUser.CurrentUser.ObjectId));
        }
    }

    private IEnumerator fillScoresWithNicks(List<PlayerScore> playerScores, int levelNumber)
    {
        for (int i = 0; i < playerScores.Count; i++)
        {
            PlayerScore pScore = playerScores[i];

            // Rows whose user pointer reads as null keep this label.
            string nickForEntry = "No name";
            var pu = H.getParseObjectValue<Parse.ParseUser>(pScore.parseObject, "user");
            if (pu != null)
            {
                nickForEntry = H.getParseValueForUser<string>(pu, "nick");
            }

            // The score is read back from the row itself, so every other player shows the server
            // value.
            int scoreForEntry = H.getParseObjectValue<int>(pScore.parseObject, "levelScore");

            pScore.setDataForWorldList(nickForEntry, scoreForEntry, levelNumber, 0, false);
        }


        // All work is done without waiting; the single yield only makes this a coroutine callers
        // can await.
        yield return null;
    }

    #region Helper methods
    /// <summary>
    /// Determines whether this instance has level result the specified levelNumber.
    /// </summary>
    /// <returns><c>true</c> if this instance has level result the specified levelNumber; otherwise, <c>false</c>.</returns>
    /// <param name="levelNumber">Level number.</param>
    public bool hasLevelResult(int levelNumber)
    {
        // Linear search by levelNumber; levelResults must be set before this is called.
        return levelResults.FirstOrDefault(x => x.levelNumber == levelNumber) != null;
    }

    public LevelResult getLevelResult(int levelNumber)
    {
        // Returns the first match or null; duplicates are removed on load, so normally there is at
        // most one.
        return levelResults.FirstOrDefault(x => x.levelNumber == levelNumber);
    }

    public bool hasTakenSilverKeyForLevel(int levelNumber)
    {
        // A null list counts as no keys taken.
        return silverKeysForLevels != null && silverKeysForLevels.Where(x => (int)x == levelNumber).Count() > 0;
    }
    public bool hasTakenGoldKeyForLevel(int levelNumber)
    {
        return goldKeysForLevels != null && goldKeysForLevels.Where(x => (int)x == levelNumber).Count() > 0;
    }

    public bool hasVisitedShopForID(int id)
    {
        // Any testing mode reported by FirstRunningScriptLevelScene makes every shop count as
        // visited.
        return FirstRunningScriptLevelScene.isInSomeTestingMode() || (shopsVisited != null && shopsVisited.Where(x => (int)x == id).Count() > 0);
    }

    /// <summary>
    /// Inits the fake character.
    /// </summary>
    public void initFakeCharacter()
    {
        firstName = "Kalle";
        lastName = "Boll";
        // Sets fixed name values and a DNA stash of 105; nothing here saves them to the server or
        // the cache.
        dnaStash = 105;
    }

    /// <summary>
    /// Determines if Parse account is synced with facebook .
    /// </summary>
    /// <returns><c>true</c> if this instance has facebook id; otherwise, <c>false</c>.</returns>
    public bool isParseAccountConnectedToFacebook()
    {
        // Needs more than one character and excludes the literal text "undefined", so an empty or
        // placeholder id counts as unlinked.
        return facebookID != null && facebookID.Length > 1 && facebookID != "undefined";
    }

    /// <summary>
    /// Determines whether the user has Facebook friends
    /// </summary>
    /// <returns><c>true</c> if this instance has facebook friends; otherwise, <c>false</c>.</returns>
    public bool hasFacebookFriendsPlaying()
    {
        // Also false when Facebook is not linked, even if the friend list has entries.
        return isParseAccountConnectedToFacebook() && facebookFriendsThatPlayMNR != null && facebookFriendsThatPlayMNR.Count > 0;
    }

    /// <summary>
    /// Gets the parse data for facebook friends.
    /// </summary>
    /// <returns>The parse data for facebook friends.</returns>
    public IEnumerator getParseDataForFacebookFriends()
    {
        // Collects the Facebook ids of every friend except the player, whose entry loads from the
        // local player instead of the server.
        List<string> facebookIDs = new List<string>();

        for (int i = 0; i < facebookFriendsThatPlayMNR.Count; i++)
        {
            FacebookFriend facebookFriend = facebookFriendsThatPlayMNR[i];

            if (facebookFriend.facebookID.Equals(facebookID)) //it's me, all is already fine
            {
                facebookFriend.loadDataFromPlayer();
                continue;
            }

            facebookIDs.Add(facebookFriend.facebookID);
        }

        // With no other friends there is nothing to query.
        if (facebookIDs.Count <= 0)
        {
            yield break;
        }

        // One user query fetches every friend whose "facebookID" is in the list.
        Parse.ParseQuery<Parse.ParseUser> query = Parse.ParseUser.Query.WhereContainedIn("facebookID", facebookIDs);

        Task inTask = null;
        yield return Tools.instance.StartCoroutine(H.callParseFunction(tok =>{ var t = query.FindAsync(tok); inTask = t; return t; }));

        Task <IEnumerable<Parse.ParseUser>> loadFBFriendsTask = (Task<IEnumerable<Parse.ParseUser>>)inTask;


        // On a failed query or a null result, the friends keep their current data.
        if (!H.isTaskCompleted(loadFBFriendsTask) || loadFBFriendsTask.Result == null)
        {
        }
        else
        {
            Parse.ParseUser[] friends = loadFBFriendsTask.Result.ToArray();

            foreach (Parse.ParseUser pUser in friends)
            {
                string sID = pUser.Get<string>("facebookID");

                // Looks up the friend with this id; users with no matching friend are skipped.
                FacebookFriend ff = facebookFriendsThatPlayMNR.Where(fbfriend => fbfriend.facebookID == sID).SingleOrDefault();

                if (ff != null)
                {
                    ff.loadDataFromParseUser(pUser);
                }
            }
        }
    }
    
    public void cleanFacebookFriends()
    {
        H.print("cleanFacebookFriends Before: " + facebookFriendsThatPlayMNR.Count);

        // Keeps only friends with loaded Parse data and a profile texture; the field then points
        // to a new list, so other holders of the old list do not see the change.
        List<FacebookFriend> keptList = new List<FacebookFriend>();

        for (int i = 0; i < facebookFriendsThatPlayMNR.Count; i++)
        {
            FacebookFriend fbf = facebookFriendsThatPlayMNR[i];
            if (fbf.hasLoadedParseData && fbf.profileTexture != null)
            {
                keptList.Add(fbf);
            }
        }

        facebookFriendsThatPlayMNR = keptList;

        H.print("cleanFacebookFriends After: " + facebookFriendsThatPlayMNR.Count);
    }
        #endregion


        #region Parse connectors
        /// <summary>
        /// A new user's password: a random secret, so no one can log in with the username alone.
        /// </summary>
        private static string newRandomPassword() {
            // 24 random bytes from the cryptographic generator, Base64 encoded into a 32-character
            // string.
            return Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(24));
        }

        /// <summary>
        /// Creates the new user and signs it up on the server.
        /// Generates name user automatically 
        /// </summary>
        IEnumerator createNewUser() {
        Parse.ParseUser pu = new Parse.ParseUser();

        //Create username and password fields (required fields in parse backend)
        String generatedUsername = H.GetCurrentMillis().ToString() + UnityEngine.Random.Range(0, 1000);
        // The username is the current millisecond count followed by a number from 0 to 999; e.g.
        // 123456 and 42 give "12345642".
        pu.Username = generatedUsername;
        pu.Password = newRandomPassword();

        //now any custom fields 
        pu["hideAds"] = false;

        // Random.Range with ints excludes the upper bound, so the guest nick always has nine
        // digits after "Guest".
        String guestNick = "Guest" + UnityEngine.Random.Range(100000000,1000000000);
        pu["nick"] = guestNick;
        nick = guestNick;

        // Sign-up and the full data load finish before the one-time debug upload starts.
        yield return Tools.instance.StartCoroutine(saveNewUserOnServer(pu));
        sendDebugInfoOnce();
    }

    public IEnumerator testLoadLevel(string id)
    {
        yield return Tools.instance.StartCoroutine(H.callParseFunction(tok => Parse.ParseObject.GetQuery("Level").GetAsync(id, tok)));
    }

    private IEnumerator saveNewUserOnServer(Parse.ParseUser newParseUserSignup) {
        yield return Tools.instance.StartCoroutine(H.callParseFunction(tok => { return newParseUserSignup.SignUpAsync(tok); }));
        // The data load runs whether or not sign-up succeeded; loadAllDataFromPFUser falls back to
        // cache or defaults when there is no current user.
        yield return Tools.instance.StartCoroutine(loadAllDataFromPFUser());
     }

    /// <summary>
    /// Loginsuser based on properties from Facebook (returns null if user has no linked facebook account)
    /// </summary>
    private IEnumerator loginUserFromFacebook()
    {
        Task inTask = null;
        // Logs in with the values read from FB; the task is captured so its state can be checked
        // afterwards.
        yield return Tools.instance.StartCoroutine(H.callParseFunction(tok =>{ var t = Parse.ParseFacebookUtils.LogInAsync(FB.UserId, FB.AccessToken, FB.AccessTokenExpiresAt, tok); inTask = t; return t; }));

        Task<Parse.ParseUser> logInTask = (Task<Parse.ParseUser>)inTask;

        // A faulted or canceled login marks the load as failed and skips loading.
        if (logInTask.IsFaulted || logInTask.IsCanceled)
        {
            loadDataSuccess = false;
        }
        else
        {
            yield return Tools.instance.StartCoroutine(loadAllDataFromPFUser());
        }
    }

    public IEnumerator loginUserFromArgs(string UID)
    {
        // Logging out first makes the login replace any current session; the id is used as both
        // username and password.
        Parse.ParseUser.LogOut();

        yield return Tools.instance.StartCoroutine(H.callParseFunction(tok => Parse.ParseUser.LogInAsync(UID, UID, tok)));
    }

    private IEnumerator getUserIDFromPrefsAndLoginFromParse()
    {
        string savedPUID = ObscuredPrefs.GetString("parseUserID");

        Task inTask = null;
        // The saved id is used as both username and password.
        yield return Tools.instance.StartCoroutine(H.callParseFunction(tok =>{ var c = Parse.ParseUser.LogInAsync(savedPUID, savedPUID, tok); inTask = c; return c; }));

        
        // Any incomplete login leaves loadDataSuccess false and loads nothing.
        if(!H.isTaskCompleted(inTask))
        {
            loadDataSuccess = false;
        }
        else
        {
            yield return Tools.instance.StartCoroutine(loadAllDataFromPFUser());
        }
    }

    private UserDataSlim getUDSFromCache() {
        // An empty string marks that no cache exists.
        var udsSerialized = ObscuredPrefs.GetString("uds", String.Empty);

        UserDataSlim uds = null;

        if (udsSerialized != null && !udsSerialized.Equals(String.Empty)) {
            // A malformed cache is logged and treated as absent, so loading falls back to server
            // data or defaults.
            try
            {
                uds = JsonConvert.DeserializeObject<UserDataSlim>(udsSerialized);
            }
            catch (Exception e)
            {
                Debug.LogWarning("Could not deserialize udsSerialized: " + e.Message);
                uds = null;
            }
        }

        return uds;
    }

    /// <summary>
    /// Fills in property values from PF User. 
    /// If Parse.User could not be fetched, or the last save to the server failed, it will fill inn properties from cache (local prefs)
    /// If cache is also null it will fill inn some default properties, and create API inn cache file
    /// 
    /// </summary>
    public void loadAllDataFromCachedPFUser()
    {
        UserDataSlim uds = getUDSFromCache();
        // The local cache wins when it exists and either the last server fetch or the last server
        // save failed, so progress not yet on the server is not overwritten by older server data.
        if (uds != null && (!userFetchAsyncSuccess || ObscuredPrefs.GetBool("lastServerSaveFailed"))) {
            uds.insertIntoUserData(this);
        }
        else if (Parse.ParseUser.CurrentUser != null && levelResultsArray != null)
        {
			// Reached only with a current Parse user and a non-null levelResultsArray; every field
			// is replaced with the server value.
			silverKeysAmount		= H.getParseUserValue<	int		>("silverKeysAmount");
			levelsCompleted		    = H.getParseUserValue<	int		>("levelsCompleted");
            lastCompletedLevel      = H.getParseUserValue<	int		>("lastCompletedLevel");
            dnaStash			    = H.getParseUserValue<	int		>("dnaStash");
            hideAds                 = H.getParseUserValue<    bool    >("hideAds");

            firstName               = H.getParseUserValue<string>("firstName");
            lastName                = H.getParseUserValue<string>("lastName");

            nick                    = H.getParseUserValue<string>("nick");

            //Update LevelResults
            loadLevelResultsFromParseObjects(levelResultsArray);

            var silverKeysListAsObject = H.getParseUserValue<List<object>>("silverKeys");

            silverKeysForLevels = new List<ObscuredInt>();

            //this is some crazyness since parse returns Ints as longs sometimes
            if (silverKeysListAsObject != null)
            {
                for (int i = 0; i < silverKeysListAsObject.Count; i++)
                {
                    // Each boxed value is cast to long first and then narrowed to int.
                    silverKeysForLevels.Add(Convert.ToInt32((long)silverKeysListAsObject[i]));
                }
            }
           
            var goldKeysListAsObject = H.getParseUserValue<List<object>>("goldKeys");

            goldKeysForLevels = new List<ObscuredInt>();

            //this is some crazyness since parse returns Ints as longs sometimes
            if (goldKeysListAsObject != null)
            {
                for (int i = 0; i < goldKeysListAsObject.Count; i++)
                {
                    goldKeysForLevels.Add(Convert.ToInt32((long)goldKeysListAsObject[i]));
                }
            }

            var shopsVisitedListAsObject = H.getParseUserValue<List<object>>("shopsVisited");

            shopsVisited = new List<ObscuredInt>();

            //this is some crazyness since parse returns Ints as longs sometimes
            if (shopsVisitedListAsObject != null)
            {
                for (int i = 0; i < shopsVisitedListAsObject.Count; i++)
                {
                    shopsVisited.Add(Convert.ToInt32((long)shopsVisitedListAsObject[i]));
                }
            }


            //load facebook Id
            facebookID = H.getParseUserValue<string>("facebookID");

        } else {
            // With neither cache nor server data, start from empty lists and push these defaults
            // to the server without waiting for the save to end.
            goldKeysForLevels = new List<ObscuredInt>();
            silverKeysForLevels = new List<ObscuredInt>();
            shopsVisited = new List<ObscuredInt>();
            levelResults = new List<LevelResult>();
            Tools.instance.StartCoroutine(saveUserDataToServer());
        }

        // Runs for all three sources, after levelsCompleted has been set.
        checkForCompleteDataSets();

        // Set true even when defaults were used.
        loadDataSuccess = true;
    }

    private void checkForCompleteDataSets() {
        // The bound is read once into completedLevels because addOrChangeLevelResult recomputes
        // levelsCompleted inside the loop.
        for (int completedLevels = levelsCompleted, i = 0; i < completedLevels; i++) {
            if (getLevelResult(i + 1) == null) {
                // Missing results for levels 1 to levelsCompleted get score 0, one star and no
                // fluffies. Example: levelsCompleted 3 with results for levels 1 and 3 adds level
                // 2.
                addOrChangeLevelResult(i + 1, 0, 1, 0);
            }
        }
    }

    /// <summary>
    /// Loads the level results from parse objects.
    /// </summary>
    /// <param name="levelResultsArray">Level results array.</param>
    void loadLevelResultsFromParseObjects(Parse.ParseObject[] levelResultsArray)
    {
        // Replaces the whole list, so local results missing from the array are dropped.
        levelResults = new List<LevelResult>();

        for (int i = 0; i < levelResultsArray.Length; i++)
        {
            levelResults.Add(new LevelResult(H.getParseObjectValue<int>(levelResultsArray[i], "levelNumber"),
                                    H.getParseObjectValue<int>(levelResultsArray[i], "levelScore"),
                                    H.getParseObjectValue<int>(levelResultsArray[i], "levelStars"),
                                    H.getParseObjectValue<int>(levelResultsArray[i], "levelFluffiesSaved"),
                                    H.getParseObjectValue<bool>(levelResultsArray[i], "completed"),
                                    levelResultsArray[i].ObjectId));
        }

        //Removes the later level results of each duplicated level number
        removeLevelResultDuplicates();
    }

    private void removeLevelResultDuplicates()
    {
        // Relies on results being ordered by levelNumber, as the fetch query orders them, since
        // only adjacent duplicates are found. Example: 1, 2, 2, 3 removes the second 2.
        int prevNumber = 0;
        List<LevelResult> removedResults = new List<LevelResult>();
        for (int i = 0; i < levelResults.Count; i++)
        {
            LevelResult lr = levelResults[i];
            if (prevNumber == lr.levelNumber)
            {
                removedResults.Add(lr);
            }
            prevNumber = lr.levelNumber;
        }

        // Removal happens after the scan so the loop indexes stay valid.
        for (int i = 0; i < removedResults.Count; i++)
        {
            LevelResult lr = removedResults[i];
            levelResults.Remove(lr);
        }
    }

    /// <summary>
    /// Fills Parse.User with data from the current PF User session
    /// </summary>
    /// <returns>The all data from PF user.</returns>
    public IEnumerator loadAllDataFromPFUser() {
        // Cleared first so a failed fetch cannot leave results from an earlier session.
        levelResultsArray = null;
        if (Parse.ParseUser.CurrentUser != null) {
            
            Task<Parse.ParseUser> fetchAsyncTask = null;
            // The fetch task is captured to set userFetchAsyncSuccess; 5 and 5 are passed on to
            // H.callParseFunction.
            yield return Tools.instance.StartCoroutine(H.callParseFunction(tok =>{ var t = Parse.ParseExtensions.FetchAsync(Parse.ParseUser.CurrentUser, tok); fetchAsyncTask = t; return t; }, 5, 5));
            userFetchAsyncSuccess = H.isTaskCompleted(fetchAsyncTask);

            // All of the current user's LevelResult rows, ordered by level number so
            // removeLevelResultDuplicates finds duplicates next to each other.
            var query = Parse.ParseObject.GetQuery("LevelResult").WhereEqualTo("user", Parse.ParseUser.CurrentUser).OrderBy("levelNumber");

            Task inTask = null;
            yield return Tools.instance.StartCoroutine(H.callParseFunction(tok =>{ var t = query.FindAsync(tok); inTask = t; return t; }, 5, 10));
            // Success needs both the user fetch and this query.
            userFetchAsyncSuccess = userFetchAsyncSuccess && H.isTaskCompleted(inTask);

            Task<IEnumerable<Parse.ParseObject>> loadLevelsTask = (Task<IEnumerable<Parse.ParseObject>>)inTask;
            if (!loadLevelsTask.IsCanceled && !loadLevelsTask.IsFaulted && loadLevelsTask.IsCompleted)
            {
                levelResultsArray = loadLevelsTask.Result.ToArray();
            }
            else
            {
                levelResultsArray = null;
            }

            if (levelResultsArray != null)
            {
                //method ended with success
            }
            else
            {
                Debug.LogWarning("Assuming this is the first time playing. If it's not, then this is a problem.");
                // An empty array keeps loadAllDataFromCachedPFUser on its server branch when no
                // cache exists, while the false flag lets any cache win.
                levelResultsArray = new Parse.ParseObject[0];
                userFetchAsyncSuccess = false;
            }
        } else {
            // With no current user the fetch counts as failed and levelResultsArray stays null, so
            // only cache or defaults can be used.
            userFetchAsyncSuccess = false;
        }

        // Runs in every case, so loadDataSuccess is true once this coroutine returns.
        loadAllDataFromCachedPFUser();
        yield return null;
    }

    /// <summary>
    /// Initiates the data on the ParseUser.
    /// </summary>
    /// <returns>The data.</returns>
    public IEnumerator initDataWithFacebook()
    {
        yield return Tools.instance.StartCoroutine(loginUserFromFacebook());
    }
    
    /// <summary>
    /// Initiates new data new ParseUser and sync with facebook
    /// </summary>
    /// <returns>The data.</returns>
    public IEnumerator initNewDataWithFacebookLink()
    {
        // Creates and loads a new user first, because the Facebook link is made on that current
        // user.
        yield return Tools.instance.StartCoroutine(createNewUser());
        yield return Tools.instance.StartCoroutine(syncFBAccountToParse());
    }
    /// <summary>
    /// Makes current machine Parseuser initiate with the connected Parse account
    /// Prioritizes in this order: ParseUsers cached data -> cached userID -> New username
    /// </summary>
    public IEnumerator initData() {        
        // Order: an existing session, then a fresh sign-up when no user id is saved, then a login
        // with the saved id.
        if (Parse.ParseUser.CurrentUser != null) { //Previously saved as Parse device
            yield return Tools.instance.StartCoroutine(loadAllDataFromPFUser());
        } else if (Parse.ParseUser.CurrentUser == null && ObscuredPrefs.GetString("parseUserID").Length == 0) { //new user
            yield return Tools.instance.StartCoroutine(createNewUser());
        } else if (Parse.ParseUser.CurrentUser == null && ObscuredPrefs.GetString("parseUserID").Length > 0) { //saved user id
            yield return Tools.instance.StartCoroutine(getUserIDFromPrefsAndLoginFromParse());
        }
    }

    /// <summary>
    /// Syncs the Facebook account to Parse.
    /// </summary>
    /// <returns>The Facebook account to Parse.</returns>
	public IEnumerator syncFBAccountToParse() {
		//If not signed in from before
		if(!Parse.ParseFacebookUtils.IsLinked(Parse.ParseUser.CurrentUser)) { //sign in as user from facebook


            // Only runs for an unlinked current user; a linked one is left untouched.
            Task inTask = null;
            yield return Tools.instance.StartCoroutine(H.callParseFunction(token => { var c = Parse.ParseFacebookUtils.LinkAsync(Parse.ParseUser.CurrentUser, FB.UserId, FB.AccessToken, FB.AccessTokenExpiresAt, token); inTask = c; return c; }));

            Task linkTask = inTask;

			if(!H.isTaskCompleted(linkTask)) {
				linkFBAccountSuccess = false;
			} else {
				linkFBAccountSuccess = true;

                // The Facebook id is stored both on the server user and locally before the name
                // lookup and the save.
                Parse.ParseUser.CurrentUser["facebookID"] = FB.UserId;
                facebookID = FB.UserId;

                yield return Tools.instance.StartCoroutine(Tools.instance.getAndSaveNameOfFBUser());
				yield return Tools.instance.StartCoroutine(H.callParseFunction(tok => Parse.ParseUser.CurrentUser.SaveAsync(tok)));

                // The save result is not checked; the local cache is written either way.
                cacheSaveDataLocally();
            }
        }
        
	}

    private IEnumerator saveLevelResultsToServer(float timeout = 5, float maxTimeout = 20) {
        // Reset first, so a run with no results or nothing dirty counts as success.
        saveLevelResultsToServerFailed = false;

        if (levelResults == null)
            yield break;

        // Extract LevelResults (in a pretty LINQ statement :) marked dirty to list
        List<LevelResult> dirtyResults = levelResults.Where(x => x.isDirty).ToList();

        // Save each result as new LevelResult ParseObject. Store them all in dirtyLevelResultObjects
        List<Parse.ParseObject> dirtyLevelResultObjects = new List<Parse.ParseObject>();

        for (int i = 0; i < dirtyResults.Count; i++)
        {
            LevelResult dirtyLevelResult = dirtyResults[i];

            Parse.ParseObject levelResultParseObject = null;

            // A result with no objectID is new and gets a user pointer; otherwise an empty object
            // with that id is updated with only the fields set below.
            if (dirtyLevelResult.objectID == null)
            {
                levelResultParseObject = new Parse.ParseObject("LevelResult");
                levelResultParseObject["user"] = Parse.ParseUser.CurrentUser;
            }
            else
            {
                levelResultParseObject = Parse.ParseObject.CreateWithoutData("LevelResult", dirtyLevelResult.objectID);
            }

            levelResultParseObject["levelNumber"] = dirtyLevelResult.levelNumber;
            levelResultParseObject["levelScore"] = dirtyLevelResult.levelScore;
            levelResultParseObject["completed"] = dirtyLevelResult.completed;
            levelResultParseObject["levelStars"] = dirtyLevelResult.levelStars;
            levelResultParseObject["levelFluffiesSaved"] = dirtyLevelResult.levelFluffiesSaved;

            dirtyLevelResultObjects.Add(levelResultParseObject);
        }

        if (dirtyLevelResultObjects.Count > 0)
        {
            Task inTask = null;
            // All dirty results go in one SaveAllAsync call with the caller's timeout values.
            yield return Tools.instance.StartCoroutine(H.callParseFunction(tok => { var c = Parse.ParseObject.SaveAllAsync(dirtyLevelResultObjects, tok); inTask = c; return c; }, timeout, maxTimeout));

            saveLevelResultsToServerFailed = !H.isTaskCompleted(inTask);

            // On success each saved object's ObjectId is copied back to the local result with the
            // same level number and that result is marked clean; on failure results stay dirty for
            // the next save.
            if (!saveLevelResultsToServerFailed)
            {
                for (int i = 0; i < dirtyLevelResultObjects.Count; i++)
                {
                    var lr = dirtyResults.FirstOrDefault(x => x.levelNumber == dirtyLevelResultObjects[i].Get<int>("levelNumber"));

                    lr.objectID = dirtyLevelResultObjects[i].ObjectId;
                    lr.isDirty = false;
                }
            }
        }
        else
        {
            saveLevelResultsToServerFailed = false;
        }
    }

    public IEnumerator saveUserDataToServer(float timeout = 5, float maxTimeout = 20)
    {
        // Stays true when there is no current user and no internet, so that case is recorded as a
        // failed save.
        bool saveFailed = true;

        if (Parse.ParseUser.CurrentUser != null)
        {
            //Put variable values into the user
            Parse.ParseUser.CurrentUser["silverKeysAmount"] = (int)silverKeysAmount;
            Parse.ParseUser.CurrentUser["levelsCompleted"] = (int)levelsCompleted;
            Parse.ParseUser.CurrentUser["lastCompletedLevel"] = (int)lastCompletedLevel;
            Parse.ParseUser.CurrentUser["dnaStash"] = (int)dnaStash;
            Parse.ParseUser.CurrentUser["hideAds"] = (bool)hideAds;

            // Obscured values are copied into plain int lists before they are set on the user.
            List<int> silverKeysFresh = new List<int>();
            if (silverKeysForLevels != null)
            {
                for (int i = 0; i < silverKeysForLevels.Count; i++)
                {
                    silverKeysFresh.Add(silverKeysForLevels[i]);
                }
            }

            List<int> goldKeysFresh = new List<int>();
            if (goldKeysForLevels != null)
            {
                for (int i = 0; i < goldKeysForLevels.Count; i++)
                {
                    goldKeysFresh.Add(goldKeysForLevels[i]);
                }
            }

            List<int> shopsVisitedFresh = new List<int>();
            if (shopsVisited != null)
            {
                for (int i = 0; i < shopsVisited.Count; i++)
                {
                    shopsVisitedFresh.Add(shopsVisited[i]);
                }
            }

            Parse.ParseUser.CurrentUser["silverKeys"] = silverKeysFresh;
            Parse.ParseUser.CurrentUser["goldKeys"] = goldKeysFresh;
            Parse.ParseUser.CurrentUser["shopsVisited"] = shopsVisitedFresh;

            Task inTask = null;
            // The user save and the level result save use the same timeout and maxTimeout.
            yield return Tools.instance.StartCoroutine(H.callParseFunction(tok => { var c = Parse.ParseUser.CurrentUser.SaveAsync(tok); inTask = c; return c; }, timeout, maxTimeout));

            saveFailed = !H.isTaskCompleted(inTask);

            yield return Tools.instance.StartCoroutine(saveLevelResultsToServer(timeout, maxTimeout));
            // A failure in either save marks the whole save failed.
            saveFailed = saveFailed || saveLevelResultsToServerFailed;
        }
        else
        {
            // Without a current user but with internet, a new user is signed up carrying all local
            // values and the nick.
            yield return Tools.instance.StartCoroutine(H.hasInternetConnection());
            if (H.hasInternet)
            {
                //Problem - user does not exist on Parse; create new user
                Parse.ParseUser pu = new Parse.ParseUser();

                //Create username and password fields (required fields in parse backend)
                String generatedUsername = H.GetCurrentMillis().ToString() + UnityEngine.Random.Range(0, 1000);
                pu.Username = generatedUsername;
                // Same random password scheme as createNewUser.
                pu.Password = newRandomPassword();

                //now any custom fields 
                pu["silverKeysAmount"] = (int)silverKeysAmount;
                pu["levelsCompleted"] = (int)levelsCompleted;
                pu["lastCompletedLevel"] = (int)lastCompletedLevel;
                pu["dnaStash"] = (int)dnaStash;
                pu["hideAds"] = (bool)hideAds;
                //Build lists that are no longer Obscured
                List<int> silverKeysFresh = new List<int>();
                for (int i = 0; i < silverKeysForLevels.Count; i++)
                {
                    silverKeysFresh.Add(silverKeysForLevels[i]);
                }
                List<int> goldKeysFresh = new List<int>();
                for (int i = 0; i < goldKeysForLevels.Count; i++)
                {
                    goldKeysFresh.Add(goldKeysForLevels[i]);
                }
                List<int> shopsVisitedFresh = new List<int>();
                for (int i = 0; i < shopsVisited.Count; i++)
                {
                    shopsVisitedFresh.Add(shopsVisited[i]);
                }

                pu["silverKeys"] = silverKeysFresh;
                pu["goldKeys"] = goldKeysFresh;
                pu["shopsVisited"] = shopsVisitedFresh;

                // The local nick is sent, not a new guest nick.
                pu["nick"] = (string)nick;

                Task inTask = null;
                yield return Tools.instance.StartCoroutine(H.callParseFunction(tok => { var c = pu.SignUpAsync(tok); inTask = c; return c; }));

                saveFailed = !H.isTaskCompleted(inTask);

                // Uses the default timeouts, not the caller's.
                yield return Tools.instance.StartCoroutine(saveLevelResultsToServer());
                saveFailed = saveFailed || saveLevelResultsToServerFailed;
            }
        }

        // This flag makes the next load prefer the local cache over server data.
        ObscuredPrefs.SetBool("lastServerSaveFailed", saveFailed);

        ObscuredPrefs.Save();
        // The local cache is written in every case, including a failed save.
        cacheSaveDataLocally();
    }

    public void cacheSaveDataLocally()
    {
        // Snapshot via UserDataSlim, stored as JSON under "uds" and read back by getUDSFromCache.
        var data = new UserDataSlim(this);
        var dataJson = Newtonsoft.Json.JsonConvert.SerializeObject(data);

        ObscuredPrefs.SetString("uds", dataJson);
        ObscuredPrefs.Save();
    }

    /// <summary>
    /// Calculates the total fluffies and stats.
    /// from the level results
    /// </summary>
    public void calculateTotalFluffiesAndStars() {
        totalFluffies = 0;
        totalStars = 0;
        // Sums fluffies saved and stars over all results, including levels numbered 10000 and
        // above.
        for (int i = 0; i < levelResults.Count; i++) {
            totalFluffies += levelResults[i].levelFluffiesSaved;
            totalStars += levelResults[i].levelStars;
        }
    }

    //fluffyNumber, occurance
    /// <summary>
    /// Calculates how many fluffies of each number you have saved
    /// The number is an id set in the fluffy prefabs in the scenes
    /// </summary>
    public void calculateFluffyDictionary() {
        // Rebuilt from an empty dictionary each time, so counts never pile up across calls.
        fluffyDictionary = new Dictionary<int, int>();
        for (int i = 0; i < levelResults.Count; i++)
        {
            addFluffiesToDictionaryForLevel(LevelsManager.getLevelForLevelNumber(levelResults[i].levelNumber), levelResults[i].levelFluffiesSaved);
        }
    }

    private void addFluffiesToDictionaryForLevel(DRANERIXLevel level, int fluffyAmount)
    {
        // Levels that cannot be found or have no fluffy ids add nothing.
        if (level == null || level.fluffiesToSave == null || level.fluffiesToSave.Length == 0)
        {
            return;
        }

        // The first fluffyAmount ids of the level are counted and saves beyond the id array are
        // ignored. Example: ids [7, 3, 9] with 2 saved adds one to keys 7 and 3.
        for (int i = 0; i < fluffyAmount; i++)
        {
            if (i < level.fluffiesToSave.Length)
            {
                int fluffyKey = level.fluffiesToSave[i];
                incrementValueAtKey(fluffyKey);
            }
        }
    }

    private void incrementValueAtKey(int key)
    {
        int value = 0;
        // A missing key leaves value at 0, so a first increment stores 1.
        fluffyDictionary.TryGetValue(key, out value);
        value++;
        fluffyDictionary[key] = value;
    }

    public bool hasCompletedSpecialLevel(int specialLevelNum)
    {
        // Numbers below 10000 never count as special levels.
        if (specialLevelNum < 10000)
            return false;

        var lr = getLevelResult(specialLevelNum);

        return lr != null && lr.completed == true;
    }

    public bool hasUnlockedSpecialLevel(int specialLevelNum)
    {
        if (specialLevelNum < 10000)
            return false;

        var lr = getLevelResult(specialLevelNum);

        // Any stored result counts as unlocked, whether or not it is completed.
        return lr != null;
    }

    public IEnumerator sendDebugInfo() {
        // Records device model, OS, game version and graphics memory for the current user in a
        // DebugInfo row.
        Parse.ParseObject debugInfoData = new Parse.ParseObject("DebugInfo");
        debugInfoData["user"] = Parse.ParseUser.CurrentUser;
        debugInfoData["phoneModel"] = SystemInfo.deviceModel;
        debugInfoData["os"] = SystemInfo.operatingSystem;
        debugInfoData["gameVersion"] = CurrentBundleVersion.version;
        debugInfoData["gfxMemory"] = SystemInfo.graphicsMemorySize;

        // The save result is not checked.
        yield return Tools.instance.StartCoroutine(H.callParseFunction(tok => debugInfoData.SaveAsync(tok)));
    }

    /// <summary>
    /// Returns how many fluffies the player has saved previously for current level
    /// </summary>
    public ObscuredInt getSavesFluffiesForLevel(int level) {
        // Returns 0 when the level has no result.
        LevelResult res = getLevelResult(level);
        if (res != null) {
            return res.levelFluffiesSaved;
        }
        return 0;
    }

    /// <summary>
    /// adds new LevelResult if no results are present for level that is given
    /// </summary>
    /// <param name="number">Number.</param>
    /// <param name="score">Score.</param>
    /// <param name="stars">Stars.</param>
    /// <param name="fluffiesSaved">Fluffies saved.</param>
    public void addOrChangeLevelResult(int number, int score, int stars, int fluffiesSaved) {
        // Each field only moves up, so a worse run never lowers a record. Example: stored score
        // 500 with 2 stars and a run of 400 with 3 stars keeps 500 and sets 3 stars.
        if (hasLevelResult(number)) { // change only if better
            LevelResult lr = getLevelResult(number);
            if (lr.levelScore < score)
            {
                lr.levelScore = score;
            }
            if (lr.levelStars < stars)
            {
                lr.levelStars = stars;
            }
            if (lr.levelFluffiesSaved < fluffiesSaved)
            {
                lr.levelFluffiesSaved = fluffiesSaved;
            }
            if (!lr.completed)
            {
                lr.completed = true;
            }
        } else {
            // New results come from LevelResult.createNew with true as the last argument.
            levelResults.Add(LevelResult.createNew(number, score, stars, fluffiesSaved, true));
        }

        // Recounted from results with level numbers below 10000, so special levels never count
        // towards levelsCompleted.
        levelsCompleted = levelResults.Where(x => x.levelNumber < 10000).Count();
    }

    /// <summary>
    /// adds new result. If there already is a result for the level then throw exception
    /// </summary>
    /// <param name="number">Number.</param>
    /// <param name="score">Score.</param>
    /// <param name="stars">Stars.</param>
    /// <param name="fluffiesSaved">Fluffies saved.</param>
    void addNewLevelResult(int number, int score, int stars, int fluffiesSaved) {
        // Unlike addOrChangeLevelResult, an existing result here is an error.
        if (hasLevelResult(number)) {
            throw new System.Exception("Don't add new level to levelResults if there already is one.");
        } else {
            levelResults.Add(LevelResult.createNew(number, score, stars, fluffiesSaved, true));
        }
    }
    #endregion
}
