/*
 * Holds one score entry: a player's name, score, rank, level number, and whether it belongs to the
 * local player.
 */
using UnityEngine;

public class FriendScoreSlim : MonoBehaviour {

	public string playerName;
	public int playerScore;
	public int playerPosition;
	public bool isMainPlayer;
	public int levelNumber;
	
	public FriendScoreSlim(string fName, int scr, int levelNum, int pos = 0, bool isPlr = false) {
		playerName = fName;
		playerScore = scr;
		levelNumber = levelNum;
		playerPosition = pos;
		isMainPlayer = isPlr;
	}
}
