/*
 * Sorts a level's scores from highest to lowest and gives each entry a rank, counting either from
 * 1 or as a window around the main player's known position.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class LevelScores {
	public int level;
	public List<PlayerScore> scores;
	public int mainPlayerPosition = 0;
	public int percentFromTop = 0;
    public bool isTopTenList = false;

	public LevelScores(){
	}

    public LevelScores(int levelNr, List<PlayerScore> plrScores, bool isTopTen = false) {
		level = levelNr;
		scores = plrScores;
        isTopTenList = isTopTen;
	}

	public void setPositionData() {
		if (scores != null) {
			scores = scores.OrderByDescending(x=>x.score).ToList();
			for (int i = 0; i < scores.Count; ++i) {
				if (mainPlayerPosition <= 0) {
					scores[i].playerPosition = i + 1;
				} else {
					// Puts the main player fifth in the window: with mainPlayerPosition 20, the
					// entries get ranks 16, 17, 18 and so on.
					scores[i].playerPosition = mainPlayerPosition + (i+1) - 5;
				}
			}
			// Shifts the window so that its first rank is at least 11; a window starting at 8
			// moves every rank up by 3.
			while (mainPlayerPosition > 0 && scores.Count > 0 && scores[0].playerPosition < 11) {
				incrementAllPositions();
			}
		}
	}

	void incrementAllPositions() {
		for (int i = 0; i < scores.Count; ++i) {
			scores[i].playerPosition = scores[i].playerPosition + 1;
		}
	}

	public void printData(string title) {
	}
}
