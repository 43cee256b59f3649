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
}
