/*
 * Holds a friend's identity and, once filled from a Parse user or from the local player, that
 * user's Parse object id and completed-level count.
 */
using UnityEngine;

/// <summary>
/// The most base information for a facebook friend. Used to init other classes that extend this.
/// </summary>
public class FacebookFriend {
	public string facebookID;
	public string parseID;
	public string firstName;
	public string lastName;
	public Texture profileTexture;

	public int levelsCompleted;

	public bool hasLoadedParseData = false;

	public Parse.ParseUser pUser;

	public FacebookFriend() {
	}

	public FacebookFriend(string friendID, string friendFirstName, string friendLastName = null, Texture friendProfileTexture = null) {
		facebookID = friendID;
		firstName = friendFirstName;
		lastName = friendLastName;
		profileTexture = friendProfileTexture;
	}

	public void loadDataFromParseUser(Parse.ParseUser parseUser) {
		pUser = parseUser;
		hasLoadedParseData = true;

		levelsCompleted = H.getParseValueForUser<int>(parseUser, "levelsCompleted");
		// Stored counts outside 0 to 50 are clamped; for example 73 becomes 50 and -2 becomes 0.
		levelsCompleted = Mathf.Clamp(levelsCompleted, 0, 50);
		parseID = parseUser.ObjectId;
	}
	/// <summary>
	/// Takes the count from local user data instead of the server, so it can differ from the stored
	/// Parse value; Parse.ParseUser.CurrentUser must be set, since its ObjectId is read.
	/// </summary>
	public void loadDataFromPlayer() {
		pUser = Parse.ParseUser.CurrentUser;
		hasLoadedParseData = true;
		
		levelsCompleted = UserData.Instance.levelsCompleted;
		levelsCompleted = Mathf.Clamp(levelsCompleted, 0, 50);
		parseID = pUser.ObjectId;
	}

	public void printData() {
	}
}
