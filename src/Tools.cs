using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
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
		AdSystem.instance.initNetworks();

		bool isFirstStart = Parse.ParseUser.CurrentUser == null && ObscuredPrefs.GetString("parseUserID").Length == 0;
		yield return StartCoroutine(UserData.Instance.initData());
		yield return StartCoroutine(levelsManager.loadLevelsFromParseOrCacheRoutine());

		// A player who has connected before is logged in to Facebook again and gets his friends.
		if (ObscuredPrefs.GetBool("hasLoggedInWithFacebook") && UserData.Instance.isParseAccountConnectedToFacebook()) {
			yield return StartCoroutine(loginWithFacebook());
			if (FB.IsLoggedIn) {
				yield return StartCoroutine(loadFacebookFriends());
			}
		}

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

	/// <summary>
	/// Logs in to Facebook (initialising it first); FB.IsLoggedIn tells the result. When the log-in
	/// is refused, the small loading window that the caller opened says so and then closes.
	/// </summary>
	public IEnumerator loginWithFacebook() {
		if (!FB.IsInitialized) {
			bool initDone = false;
			FB.Init(() => { initDone = true; });
			while (!initDone) {
				yield return null;
			}
		}
		bool answered = false;
		FB.Login("public_profile,user_friends", result => { answered = true; });
		while (!answered) {
			yield return null;
		}
		if (!FB.IsLoggedIn) {
			LoadingUI.Instance.showLoadingWindow("Could not connect to Facebook.");
			yield return new WaitForSeconds(2f);
			LoadingUI.Instance.hideLoadingWindowSmall();
		}
	}

	/// <summary>
	/// Links the backend user to the Facebook account. When another backend user already holds
	/// that Facebook id, the game switches to that user and loads his data instead.
	/// </summary>
	public IEnumerator syncWithParseAndHandleConflicts() {
		Task inTask = null;
		yield return StartCoroutine(H.callParseFunction(tok => { var t = Parse.ParseUser.Query.WhereEqualTo("facebookID", FB.UserId).FindAsync(tok); inTask = t; return t; }));
		if (!H.isTaskCompleted(inTask)) {
			yield break;
		}
		Parse.ParseUser holder = ((Task<IEnumerable<Parse.ParseUser>>)inTask).Result.FirstOrDefault();
		if (holder != null && Parse.ParseUser.CurrentUser != null && holder.ObjectId != Parse.ParseUser.CurrentUser.ObjectId) {
			ObscuredPrefs.DeleteKey("uds");
			UserData.Instance.clearAllHighScores();
			yield return StartCoroutine(UserData.Instance.initDataWithFacebook());
			UserData.Instance.facebookID = FB.UserId;
		} else {
			yield return StartCoroutine(UserData.Instance.syncFBAccountToParse());
		}
	}

	public void saveHasLoggedInWithFacebook(bool hasLoggedIn) {
		ObscuredPrefs.SetBool("hasLoggedInWithFacebook", hasLoggedIn);
		ObscuredPrefs.Save();
	}

	/// <summary>
	/// Loads the Facebook friends, keeps those who play (and the player), with their backend data
	/// and their pictures.
	/// </summary>
	public IEnumerator loadFacebookFriends() {
		List<FacebookFriend> friends = new List<FacebookFriend>();
		bool answered = false;
		FB.API("/me?fields=id,first_name,last_name,friends", HttpMethod.GET, result => {
			answered = true;
			var me = result.Error == null ? Facebook.MiniJSON.Json.Deserialize(result.Text) as Dictionary<string, object> : null;
			if (me == null) {
				return;
			}
			friends.Add(new FacebookFriend((string)me["id"], (string)me["first_name"], me.ContainsKey("last_name") ? (string)me["last_name"] : null));
			var friendsData = me.ContainsKey("friends") ? ((Dictionary<string, object>)me["friends"])["data"] as List<object> : null;
			if (friendsData != null) {
				foreach (Dictionary<string, object> friend in friendsData) {
					string[] names = ((string)friend["name"]).Split(new[] { ' ' }, 2);
					friends.Add(new FacebookFriend((string)friend["id"], names[0], names.Length > 1 ? names[1] : null));
				}
			}
		});
		while (!answered) {
			yield return null;
		}
		foreach (FacebookFriend friend in friends) {
			bool pictureLoaded = false;
			FB.API("/" + friend.facebookID + "/picture?width=50&height=50", HttpMethod.GET, result => {
				pictureLoaded = true;
				friend.profileTexture = result.Texture;
			});
			while (!pictureLoaded) {
				yield return null;
			}
		}
		UserData.Instance.facebookFriendsThatPlayMNR = friends;
		yield return StartCoroutine(UserData.Instance.getParseDataForFacebookFriends());
		UserData.Instance.cleanFacebookFriends();
	}

	/// <summary>
	/// Brings the friends' completed levels up to date from the backend.
	/// </summary>
	public IEnumerator updateFacebookFriendsLevelsCompleted() {
		if (UserData.Instance.hasFacebookFriendsPlaying()) {
			yield return StartCoroutine(UserData.Instance.getParseDataForFacebookFriends());
		}
	}

	public IEnumerator inviteFacebookFriends() {
		bool answered = false;
		FB.AppRequest("Come and run with me!", null, "", null, null, "", "Invite friends", result => { answered = true; });
		while (!answered) {
			yield return null;
		}
	}

	// map scene

	/// <summary>
	/// Sets the player's nick, here and on the backend.
	/// </summary>
	public void changeName(string nick) {
		UserData.Instance.nick = nick;
		Parse.ParseUser.CurrentUser["nick"] = nick;
		StartCoroutine(UserData.Instance.saveUserDataToServer());
	}

	// The settings' Facebook test calls: each asks once and prints the answer.
	public IEnumerator fbMeAndFriendsOneCall() { return printFacebookAnswer("/me?fields=id,name,friends"); }
	public IEnumerator fbFriends() { return printFacebookAnswer("/me/friends"); }
	public IEnumerator fbFriendIDAndName() { return printFacebookAnswer("/me?fields=id,name"); }
	public IEnumerator fbTestPermissions() { return printFacebookAnswer("/me/permissions"); }

	IEnumerator printFacebookAnswer(string query) {
		bool answered = false;
		FB.API(query, HttpMethod.GET, result => {
			answered = true;
			H.print(query + ": " + (result.Error != null ? result.Error : result.Text));
		});
		while (!answered) {
			yield return null;
		}
	}
}
