/*
 * Fills one friends-list row with the friend's profile picture, first name, score and rank (3
 * shows as "3."), and highlights the row when it is the player's.
 */
using UnityEngine;

public class ScoreRowFacebook : MonoBehaviour {
	
	public UITexture playerTexture;
	public UILabel playerPosition;
	public UILabel playerName;
	public UILabel playerScore;
	
	public GameObject playerHighlight;
	
	public void setFriendScore(PlayerScore fc)
	{
		playerTexture.mainTexture = fc.profileTexture;
		playerName.text = fc.firstName;
		playerScore.text = ""+fc.score;
		playerPosition.text = fc.playerPosition+ ".";
		playerHighlight.SetActive(fc.isPlayer);
	}
	

}
