using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Static helpers shared by the scenes: backend calls with time-outs, scene loading, lists and small
/// conversions.
/// </summary>
public static class H {

	public static bool hasInternet = true;
	public static bool isWatchingIntroFromMap = false;

	/// <summary>
	/// The tasks of the last callBatchParseFunctions, in the order the functions were given.
	/// </summary>
	public static List<Task> handOverBatchTasks = new List<Task>();

	/// <summary>
	/// Runs a backend call and waits for it over frames. A call that has not answered after
	/// timeout seconds is cancelled and made again, until maxTimeout seconds have passed in all; a
	/// call that answers with a failure is not repeated.
	/// </summary>
	public static IEnumerator callParseFunction(Func<CancellationToken, Task> parseFunction, float timeout = 5f, float maxTimeout = 20f) {
		float started = Time.realtimeSinceStartup;
		while (true) {
			CancellationTokenSource tokenSource = new CancellationTokenSource();
			Task task = parseFunction(tokenSource.Token);
			float attemptStarted = Time.realtimeSinceStartup;
			while (task != null && !task.IsCompleted && Time.realtimeSinceStartup - attemptStarted < timeout) {
				yield return null;
			}
			if (task == null || task.IsCompleted) {
				yield break;
			}
			tokenSource.Cancel();
			if (Time.realtimeSinceStartup - started >= maxTimeout) {
				yield break;
			}
		}
	}

	/// <summary>
	/// Starts all the calls at once and waits until all have answered or timeout seconds have
	/// passed; the tasks are then in handOverBatchTasks.
	/// </summary>
	public static IEnumerator callBatchParseFunctions(List<Func<Task>> parseFunctions, float timeout = 10f) {
		List<Task> tasks = parseFunctions.Select(f => f()).ToList();
		handOverBatchTasks = tasks;
		float started = Time.realtimeSinceStartup;
		while (tasks.Any(t => !t.IsCompleted) && Time.realtimeSinceStartup - started < timeout) {
			yield return null;
		}
	}

	public static bool isTaskCompleted(Task t) {
		return t != null && t.IsCompleted && !t.IsFaulted && !t.IsCanceled;
	}

	/// <summary>
	/// The value under key, or the type's default when the object or the key is missing.
	/// </summary>
	public static T getParseObjectValue<T>(Parse.ParseObject parseObject, string key) {
		if (parseObject == null || !parseObject.ContainsKey(key)) {
			return default(T);
		}
		try {
			return parseObject.Get<T>(key);
		} catch (Exception e) {
			Debug.LogWarning("Could not read " + key + ": " + e.Message);
			return default(T);
		}
	}

	public static T getParseUserValue<T>(string key) {
		return getParseObjectValue<T>(Parse.ParseUser.CurrentUser, key);
	}

	public static T getParseValueForUser<T>(Parse.ParseUser user, string key) {
		return getParseObjectValue<T>(user, key);
	}

	/// <summary>
	/// Sets hasInternet by whether the backend answers a small query in time.
	/// </summary>
	public static IEnumerator hasInternetConnection() {
		Task inTask = null;
		yield return Tools.instance.StartCoroutine(callParseFunction(tok => { var t = Parse.ParseObject.GetQuery("Level").Limit(1).CountAsync(); inTask = t; return t; }, 5f, 5f));
		hasInternet = isTaskCompleted(inTask);
	}

	/// <summary>
	/// Goes through the BetweenLevels scene, which shows the loading window and then loads the
	/// named scene.
	/// </summary>
	public static void loadLevel(string levelName) {
		BetweenLevels.loadThisLevel = levelName;
		Application.LoadLevel("BetweenLevels");
	}

	public static long GetCurrentMillis() {
		return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
	}

	public static void print(object message) {
		Debug.Log(message);
	}

	public static List<ObscuredInt> convertIntListToObscuredIntList(List<int> list) {
		if (list == null) {
			return null;
		}
		return list.Select(x => (ObscuredInt)x).ToList();
	}

	public static List<int> convertObscuredIntListToIntList(List<ObscuredInt> list) {
		if (list == null) {
			return null;
		}
		return list.Select(x => (int)x).ToList();
	}

	// level scene

	public static string musicBackground = GlobalStates.music_normalLevelBackground;
	public static string musicAccent = GlobalStates.music_normalLevelAccent;

	/// <summary>
	/// Picks the music of the current level: the special levels have their own, and the normal
	/// levels take turns between two sets.
	/// </summary>
	public static void setMusicBackgroundStrings() {
		DRANERIXLevel level = MapBridge.get().currentLevel;
		if (level != null && level.isSpecialLevel) {
			musicBackground = GlobalStates.music_specialLevelBackground;
			musicAccent = GlobalStates.music_specialLevelAccent;
		} else if (level != null && level.levelNumber % 2 == 0) {
			musicBackground = GlobalStates.music_normalLevelBackground2;
			musicAccent = GlobalStates.music_normalLevelAccent2;
		} else {
			musicBackground = GlobalStates.music_normalLevelBackground;
			musicAccent = GlobalStates.music_normalLevelAccent;
		}
	}

	/// <summary>
	/// Starts the level's background music, with the accent track silent or at full volume.
	/// </summary>
	public static void PlayMainLevelMusic(bool withAccent) {
		MasterAudio.StopAllOfSound(musicBackground);
		MasterAudio.StopAllOfSound(musicAccent);
		MasterAudio.PlaySoundAndForget(musicBackground);
		MasterAudio.PlaySoundAndForget(musicAccent);
		MasterAudio.FadeSoundGroupToVolume(musicAccent, withAccent ? 1f : 0f, 0f);
	}

	public static void RampUpAccentMainLevelMusic(float time) {
		MasterAudio.FadeSoundGroupToVolume(musicAccent, 1f, time);
	}

	public static void DuckMainLevelMusic(float time) {
		MasterAudio.FadeSoundGroupToVolume(musicAccent, 0f, time);
	}

	public static void FadeMusic(float volume, float time) {
		MasterAudio.FadeSoundGroupToVolume(musicBackground, volume, time);
		MasterAudio.FadeSoundGroupToVolume(musicAccent, volume, time);
	}

	/// <summary>
	/// Vibrates the device when the player has vibration on.
	/// </summary>
	public static void vibrate() {
		if (Settings.get().SETTING_VIBRATION) {
			Handheld.Vibrate();
		}
	}

	public static void setTargetFPS(int fps = 60) {
		Application.targetFrameRate = fps;
	}

	public static bool enumEquals(System.Enum a, System.Enum b) {
		return a.Equals(b);
	}

	public static Vector3 putInVectorAtX(float x, Vector3 vector) {
		vector.x = x;
		return vector;
	}

	public static Vector3 putInVectorAtY(float y, Vector3 vector) {
		vector.y = y;
		return vector;
	}

	/// <summary>
	/// The point between from and to at t (0 to 1), eased in and out.
	/// </summary>
	public static Vector3 SmoothMoveToVector(Vector3 from, Vector3 to, float t) {
		return Vector3.Lerp(from, to, Mathf.SmoothStep(0f, 1f, t));
	}

	public static IEnumerator SmoothMoveToVectorRoutine(Transform moveThis, Vector3 destination, float inTime) {
		Vector3 from = moveThis.position;
		float timePassed = 0f;
		while (timePassed < inTime && moveThis != null) {
			moveThis.position = SmoothMoveToVector(from, destination, timePassed / inTime);
			yield return null;
			timePassed += Time.deltaTime;
		}
		if (moveThis != null) {
			moveThis.position = destination;
		}
	}

	/// <summary>
	/// The starting velocity that throws an object from origin to target in the given time under
	/// the 2D gravity.
	/// </summary>
	public static Vector3 calculateBestThrowSpeed(Vector3 origin, Vector3 target, float timeToTarget = 1f) {
		Vector3 toTarget = target - origin;
		return new Vector3(toTarget.x / timeToTarget, toTarget.y / timeToTarget - 0.5f * Physics2D.gravity.y * timeToTarget, 0f);
	}

	public static bool intListContains(List<int> list, int value) {
		return list != null && list.Contains(value);
	}

	public static bool oIntListContains(List<ObscuredInt> list, ObscuredInt value) {
		return list != null && list.Any(x => x == value);
	}

	public static bool lifeListContains(List<Life> list, Life life) {
		return list != null && list.Contains(life);
	}

	public static void Shuffle<T>(T[] array) {
		for (int i = array.Length - 1; i > 0; i--) {
			int j = UnityEngine.Random.Range(0, i + 1);
			T tmp = array[i];
			array[i] = array[j];
			array[j] = tmp;
		}
	}

	/// <summary>
	/// Shows or hides the contents of a placed level part: its container (the first child) and
	/// the container's children. The part itself keeps its state.
	/// </summary>
	public static void SetActiveLevelPart(GameObject levelPart, bool active) {
		if (levelPart.transform.childCount == 0) {
			return;
		}
		Transform container = levelPart.transform.GetChild(0);
		container.gameObject.SetActive(active);
		foreach (Transform child in container) {
			child.gameObject.SetActive(active);
		}
	}

	public static void SetActiveRecursively(GameObject go, bool active) {
		go.SetActive(active);
		foreach (Transform child in go.transform) {
			SetActiveRecursively(child.gameObject, active);
		}
	}

	// analytics, to the GameAnalytics stand-in

	static void track(string eventName, float value = 0f) {
		GA.API.Design.NewEvent(eventName, value);
	}

	public static void trackStartupProcess(string step, float value) { track("Startup:" + step, value); }
	public static void trackIntroWatched(string watched) { track("Intro:Watched:" + watched); }
	public static void trackLevelStarts() { track("Level:Starts:" + MapBridge.get().currentLevelNumber, ObscuredPrefs.GetInt("levelStarts", 0)); }
	public static void trackLevelsCompleted() { track("Level:Completed:" + MapBridge.get().currentLevelNumber); }
	public static void trackLevelCollected(string what, float amount) { track("Level:Collected:" + MapBridge.get().currentLevelNumber + ":" + what, amount); }
	public static void trackLifeLossInfo(float x) { track("LifeLoss:Level:" + MapBridge.get().currentLevelNumber, x); }
	public static void trackLifeLossXPos(float x, int livesLeft) { track("LifeLoss:XPos:" + MapBridge.get().currentLevelNumber + ":" + livesLeft, x); }
	public static void trackLifeLossAverageQuit() { track("LifeLoss:Quit:" + MapBridge.get().currentLevelNumber); }
	public static void trackLifeLossAverageEnteredGoal() { track("LifeLoss:Goal:" + MapBridge.get().currentLevelNumber); }
	public static void trackDNADrop(int amount) { track("DNA:Drop", amount); }
	public static void trackDNASpent(string onWhat, int amount) { track("DNA:Spent:" + onWhat, amount); }
	public static void trackContinueButtonPress(string button) { track("Continue:" + button); }
	public static void trackContinueButtonPressFree(string button) { track("Continue:Free:" + button); }
	public static void trackVideoAdWatched(string network) { track("Ads:Video:" + network); }

	/// <summary>
	/// Counts the levels started on this device.
	/// </summary>
	public static void addToLevelStarts() {
		ObscuredPrefs.SetInt("levelStarts", ObscuredPrefs.GetInt("levelStarts", 0) + 1);
	}

	// map scene

	/// <summary>
	/// Moves x and y to the destination's, eased in and out over inTime; z stays.
	/// </summary>
	public static IEnumerator SmoothMoveToVectorRoutineNoZ(Transform moveThis, Vector3 destination, float inTime) {
		destination.z = moveThis.position.z;
		return SmoothMoveToVectorRoutine(moveThis, destination, inTime);
	}
}
