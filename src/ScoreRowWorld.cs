/*
 * Fills one world-list row with the nickname, the score and the rank followed by a period, and
 * highlights the player's own row.
 */
using UnityEngine;

public class ScoreRowWorld : MonoBehaviour {
	
	public UILabel playerPosition;
	public UILabel playerName;
	public UILabel playerScore;
	
	public GameObject playerHighlight;
	
	public void setFriendScore(PlayerScore fc)
	{
		playerName.text = fc.nick;
		playerScore.text = ""+fc.score;
		playerPosition.text = fc.playerPosition+ ".";
		playerHighlight.SetActive(fc.isPlayer);
	}
	
}
