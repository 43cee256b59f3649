/*
 * Keeps the game's levels in two static arrays, ordinary levels and special levels numbered 10000
 * and up, and finds levels by number. loadLevelsFromParseOrCacheRoutine compares the saved level
 * version with the remote ones and picks a source: the bundled resource file, the Parse server, or
 * the JSON cached in obscured prefs, going to the server if the cache fails to parse. A resource
 * load, or a server load that returns rows, is cached with the current remote version. Afterwards
 * the ordinary list is cut to the remotely set count when that count is positive.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Parse;
using System.IO;
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;

public class LevelsManager : MonoBehaviour {
	
	/// <summary>
	/// When set in the editor, cacheLevelsData also writes the JSON into the Resources file that
	/// loadLevelsFromResources reads.
	/// </summary>
	public bool writeNewLevelsJSON = false;

	bool unlockAllLevels = false;

	public static DRANERIXLevel[] levels;
	public static DRANERIXLevel[] specialLevels;
	
	/// <summary>
	/// Unlike getLevelForLevelNumber, this returns null instead of throwing for numbers past the
	/// list and for levels whose distanceGoal is 0; level 0 is treated as level 1.
	/// </summary>
	public static DRANERIXLevel getLevelForArgs(int levelNumber) {
		if (levelNumber == 0) {
			//for testing purposes only
			levelNumber = 1;
		}

		// Example: with 5 levels, levelNumber 5 returns levels[4] and levelNumber 6 returns null.
		if (levels.Length >= levelNumber && levels[levelNumber-1].distanceGoal != 0 && levelNumber < 10000) {
			return levels[levelNumber - 1];
		} else if (levelNumber >= 10000) {
			// Special levels are matched on their own levelNumber, not on their index, and the
			// result is null when none matches.
			return specialLevels.FirstOrDefault(x => x.levelNumber == levelNumber);
		} else {
			return null;
		}
	}

	public static DRANERIXLevel getLevelForLevelNumber(int levelNumber) {
		if (levelNumber < 10000) {
			// Expects a number from 1 to levels.Length; any other number below 10000 throws on the
			// array index.
			return levels[levelNumber - 1];
		} else {
			return specialLevels.FirstOrDefault(x => x.levelNumber == levelNumber);
		}
	}

	public void saveLevelsToParse() {
		StartCoroutine(saveLevelsToParseRoutine());
	}

	public void loadLevelsFromParse() {
		StartCoroutine(loadLevelsFromParseOrCacheRoutine());
	}


	IEnumerator saveLevelsToParseRoutine() {
		yield return null;
		int i = 0;
		while (i < levels.Length) {
			DRANERIXLevel level = levels[i];
			Task inTask = null;
			// Looks up the existing Level row by number so that the save updates it; the lambda
			// keeps the task so its result can be read once the coroutine ends.
			yield return StartCoroutine(H.callParseFunction(tok => inTask = ParseObject.GetQuery("Level").WhereEqualTo("levelNumber", level.levelNumber).FirstOrDefaultAsync(tok)));
			// A failed lookup skips the level, so that no second row is made for its number.
			if (H.isTaskCompleted(inTask)) {
				ParseObject parseLevel = ((Task<ParseObject>) inTask).Result;
				if (parseLevel == null) {
					parseLevel = new ParseObject("Level");
					level.fillNewParseLevel(parseLevel);
				} else {
					level.fillExistingParseLevel(parseLevel);
				}
				// Each save is awaited before the next level starts, so the saves run one at a
				// time.
				yield return StartCoroutine(H.callParseFunction(tok => parseLevel.SaveAsync(tok)));
			}
			i++;
		}
	}

	/// <summary>
	/// Returns false and leaves levels and specialLevels unchanged when parsing fails.
	/// </summary>
	public bool loadFromLevelsData(string levelsDataJson) {
		bool isOK = false;
		try {
			// A null, empty or malformed string ends in an exception that is caught below.
			LevelsData levelsData = JsonConvert.DeserializeObject<LevelsData>(levelsDataJson);
			levelsData.fixAfterLoadedFromCache();
			levels = levelsData.levels;
			specialLevels = levelsData.specialLevels;
			//special (null-able) data
			levelsData.levels = null;
			levelsData.specialLevels = null;
			isOK = true;
		} catch (System.Exception e) {
			Debug.LogWarning(e.Message);
			isOK = false;
		}
		return isOK;
	}

	public void cacheLevelsData() {
		bool setData = false;
		try {
			// Serializes the current arrays through LevelsData; the version is written only when
			// this whole block succeeds, so a failed cache is never marked as current.
			string levelsDataJson = JsonConvert.SerializeObject(new LevelsData(this), Newtonsoft.Json.Formatting.None);
			ObscuredPrefs.SetString("levelsData", levelsDataJson);

			if (Application.isEditor && writeNewLevelsJSON) {
				string fileName = "Assets/Resources/levelsdata.json";
				File.WriteAllText(fileName, levelsDataJson);
			}
			setData = true;
		} catch (System.Exception e) {
			Debug.LogWarning(e.ToString());
			setData = false;
		}
		if (setData) {
			// Records which remote level version the cache matches;
			// loadLevelsFromParseOrCacheRoutine compares against this value.
			ObscuredPrefs.SetInt("levelVersion", (int) RemoteSettings.levelVersion);
			ObscuredPrefs.Save();
		}
	}

	/// <summary>
	/// Loads the bundled levelsdata text asset and re-caches it; any exception, such as one from a
	/// missing asset, is swallowed.
	/// </summary>
	public void loadLevelsFromResources() {
		try {
			string levelsDataJson = Resources.Load<TextAsset>("levelsdata").text;
			loadFromLevelsData(levelsDataJson);
			cacheLevelsData();
		} catch {
		}
	}

	// for loading at game launch
	public IEnumerator loadLevelsFromParseRoutine() {
		// Fetches every row with a positive levelNumber, sorted by number, so levels[i] holds
		// level i+1 when the numbers have no gaps.
		ParseQuery<ParseObject> query = ParseObject.GetQuery("Level")
			.WhereGreaterThan("levelNumber", 0)
			.OrderBy("levelNumber");
		
		Task inTask = null;
		yield return StartCoroutine(H.callParseFunction(delegate(System.Threading.CancellationToken loadCancelTok) {
			var task = query.FindAsync(loadCancelTok);
			inTask = task;
			return task;
		}, 5, 5));
		
		Task<IEnumerable<ParseObject>> loadLevelsTask = (Task<IEnumerable<ParseObject>>) inTask;
		// If the query did not complete, the routine ends and levels and specialLevels keep their
		// previous contents.
		if (!H.isTaskCompleted(loadLevelsTask)) {
			yield break;
		}
		var results = loadLevelsTask.Result;
		
		ParseObject[] parseLevels = new ParseObject[0];
		if (results != null) {
			parseLevels = results.ToArray();
		}
		
		// levels is replaced before the loop, which builds one level per frame, so other code
		// reading levels during the loop sees unfilled entries.
		levels = new DRANERIXLevel[parseLevels.Length];
		int i = 0;
		while (i < parseLevels.Length) {
			levels[i] = DRANERIXLevel.initFromParseLevel(parseLevels[i]);
			yield return null;
			i++;
		}

		//special levels
		if (parseLevels.Length > 0) {
			specialLevels = levels.Where(x=>x.levelNumber >= 10000).ToArray();
			levels = levels.Where(x=>x.levelNumber < 10000).ToArray();
			
			cacheLevelsData();
		}
	}
	
	public IEnumerator loadLevelsFromParseOrCacheRoutine() {
		// A saved version of 0 means no cache has been written yet.
		int lastLevelVersionSaved = ObscuredPrefs.GetInt("levelVersion", 0);
		bool cachedIsUpToDate = ((int) RemoteSettings.levelVersionJson == (int) RemoteSettings.levelVersion);
		// Only on a first run outside the editor: uses the bundled file when offline, or when its
		// JSON version equals the current remote version.
		if (lastLevelVersionSaved == 0 && (!H.hasInternet || cachedIsUpToDate) && !Application.isEditor) {
			loadLevelsFromResources();
		} else if (Application.isEditor || FirstRunningScriptLevelScene.isInSomeTestingMode() || Tools.instance.forceReloadAllFromServer ||	(lastLevelVersionSaved != (int) RemoteSettings.levelVersion && H.hasInternet)) {
			yield return StartCoroutine(loadLevelsFromParseRoutine());
		} else {
			bool loadedFromCache = loadFromLevelsData(ObscuredPrefs.GetString("levelsData"));
			if (!loadedFromCache) {
				Debug.LogWarning("Could not load cached, loading from server...");
				yield return StartCoroutine(loadLevelsFromParseRoutine());
			}
		}
		// Runs after every branch, including one where the server load failed.
		checkForLevelsLimit();
	}

	void checkForLevelsLimit() {
		bool letPlayerPlayAnyLevel = false;
		if (!letPlayerPlayAnyLevel && !unlockAllLevels && (int) RemoteSettings.levelsAvailable > 0 && levels != null) {
			// Keeps the first levelsAvailable entries; with 12 allowed and 30 loaded, levels 1 to
			// 12 remain, and a value above the count keeps all of them.
			DRANERIXLevel[] newLevels = new DRANERIXLevel[System.Math.Min((int) RemoteSettings.levelsAvailable, levels.Length)];
			for (int i = 0; i < newLevels.Length; ++i) {
				newLevels[i] = levels[i];
			}
			levels = newLevels;
		}
	}
}
