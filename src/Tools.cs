using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The loading scene's controller. It lives across scenes, runs coroutines for plain classes
/// (UserData), signs the player in, loads the levels and then goes on to the next scene.
/// </summary>
public class Tools : MonoBehaviour {

	public static Tools instance;

	/// <summary>
	/// Set once the user data and the levels have been loaded at the game's start.
	/// </summary>
	public static bool hasLoadedDataFromParseFirstTime = false;

	public bool forceReloadAllFromServer = false;
	public bool forceSpecificLevelReloadFromServer = false;

	public LevelsManager levelsManager;

	void Awake () {
		// Coming back to the loading scene makes a second Tools; the first one lives on.
		if (instance != null && instance != this) {
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	IEnumerator Start () {
		if (instance != this) {
			yield break;
		}
		if (hasLoadedDataFromParseFirstTime) {
			H.loadLevel("MapScene");
			yield break;
		}
		LoadingUI.Instance.showLargeLoadingWindow();

		yield return StartCoroutine(H.hasInternetConnection());
		yield return StartCoroutine(RemoteSettings.load());

		bool isFirstStart = Parse.ParseUser.CurrentUser == null && ObscuredPrefs.GetString("parseUserID").Length == 0;
		yield return StartCoroutine(UserData.Instance.initData());
		yield return StartCoroutine(levelsManager.loadLevelsFromParseOrCacheRoutine());

		hasLoadedDataFromParseFirstTime = true;

		if (isFirstStart) {
			H.loadLevel("IntroScene");
		} else {
			H.loadLevel("MapScene");
		}
	}

	/// <summary>
	/// Reads the Facebook user's name and stores it in the user data and on the backend user.
	/// </summary>
	public IEnumerator getAndSaveNameOfFBUser() {
		bool answered = false;
		FB.API("/me?fields=first_name,last_name", HttpMethod.GET, result => {
			answered = true;
			if (result.Error != null) {
				return;
			}
			var me = Facebook.MiniJSON.Json.Deserialize(result.Text) as Dictionary<string, object>;
			if (me == null) {
				return;
			}
			UserData.Instance.firstName = me.ContainsKey("first_name") ? (string)me["first_name"] : null;
			UserData.Instance.lastName = me.ContainsKey("last_name") ? (string)me["last_name"] : null;
			if (Parse.ParseUser.CurrentUser != null) {
				Parse.ParseUser.CurrentUser["firstName"] = UserData.Instance.firstName;
				Parse.ParseUser.CurrentUser["lastName"] = UserData.Instance.lastName;
			}
		});
		while (!answered) {
			yield return null;
		}
	}
}
