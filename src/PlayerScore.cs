/*
 * Holds one leaderboard entry. The ParseObject constructor keeps the backend row and reads only
 * its levelScore, leaving nick and position at their defaults. The other constructor and the two
 * setters fill the name, score, rank and player flag for the world list or the Facebook friends
 * list.
 */
using UnityEngine;

/// <summary>
/// One row of a leaderboard: built from a backend "LevelResult" row, or for the player.
/// </summary>
public class PlayerScore {

	public Parse.ParseObject parseObject;
	public string nick;
	public string firstName;
	public int score;
	public int playerPosition;
	public bool isPlayer;
	public Texture profileTexture;

	public PlayerScore(Parse.ParseObject levelResultObject) {
		parseObject = levelResultObject;
		// A row without a readable levelScore gets whatever H.getParseObjectValue returns for it.
		score = H.getParseObjectValue<int>(levelResultObject, "levelScore");
	}

	public PlayerScore(string playerNick, int playerScore, int level, int position, bool isThePlayer) {
		setDataForWorldList(playerNick, playerScore, level, position, isThePlayer);
	}

	public void setDataForWorldList(string playerNick, int playerScore, int level, int position, bool isThePlayer) {
		nick = playerNick;
		score = playerScore;
		playerPosition = position;
		isPlayer = isThePlayer;
	}

	public void setDataForFacebookList(Texture texture, string friendFirstName, string friendLastName, int playerScore, int level, int position, bool isThePlayer) {
		profileTexture = texture;
		firstName = friendFirstName;
		// For friends, nick is set to the first name, so code that shows nick shows the friend's
		// first name.
		nick = friendFirstName;
		score = playerScore;
		playerPosition = position;
		isPlayer = isThePlayer;
	}
}
