/*
 * Manages the life icons among its children: the last child is an extra life that stays hidden
 * until earned, and the rest form a queue of active lives that is used up from the front.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

public class LifeManager : MonoBehaviour {

	private List<Life> lives;
	private Queue<Life> activeLives;
	private Life extraLife;
	public int setLivesLeftVariable;

	// Use this for initialization
	void Start () {
		lives = new List<Life>();
		activeLives = new Queue<Life>();
		lives.AddRange(GetComponentsInChildren<Life>(true));
		extraLife = lives.Last();
		extraLife.setAlive(true);
		lives.RemoveAt(lives.Count - 1);
		extraLife.gameObject.SetActive(false);
		// After the reverse, lives[0] is the last regular child, so it is the first life to be
		// lost.
		lives.Reverse();
		resetAllLives();
	}

	public int getLifesLeft() {
		return activeLives.Count;
	}
	
	/// <summary>
	/// Returns whether any life is left after this loss, and also returns false when there was no
	/// life to lose.
	/// </summary>
	public bool playerLostALife() {
		if (activeLives.Count < 1) {
			return false;
		}
		Life deadLife = activeLives.Dequeue();
		deadLife.setAlive(false);
		return (activeLives.Count > 0);
	}

	public void addExtraLife() {
		// With three or more lives left, the extra life goes to the front and every icon is
		// revived; with fewer, a single lost life is refilled.
		if (getLifesLeft() >= 3) {
			if (!H.lifeListContains(lives, extraLife)) {
				lives.Insert(0, extraLife);
			}
			extraLife.gameObject.SetActive(true);
			activeLives.Clear();
			for (int i = 0; i < lives.Count; ++i) {
				lives[i].setAlive(true);
				activeLives.Enqueue(lives[i]);
			}
		} else if (getLifesLeft() < 3) {
			refillALife();
		}
	}

	public void refillALife() {
		// Revives the most recently lost icon: with 3 lives and 1 left, index 3-1-1 = 1 is
		// revived, then the queue is rebuilt from the live icons in list order.
		lives[lives.Count - 1 - getLifesLeft()].setAlive(true);
		activeLives.Clear();
		for (int i = 0; i < lives.Count; ++i) {
			if (lives[i].getIsAlive()) {
				activeLives.Enqueue(lives[i]);
			}
		}
	}

	public void resetAllLives() {
		activeLives.Clear();
		if (H.lifeListContains(lives, extraLife)) {
			lives.Remove(extraLife);
			extraLife.gameObject.SetActive(false);
		}
		for (int i = 0; i < lives.Count; ++i) {
			lives[i].setAlive(true);
			activeLives.Enqueue(lives[i]);
		}
	}
}
