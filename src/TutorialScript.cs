using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A tutorial window that points at something on the screen and waits until the player taps
/// that target or closes the window.
/// </summary>
public class TutorialScript : MonoBehaviour {

	public GameObject window;

	private bool answered;
	private bool targetWasClicked;

	public IEnumerator showTutorial(Action<bool> done) {
		answered = false;
		window.SetActive(true);
		while (!answered) {
			yield return null;
		}
		window.SetActive(false);
		done(targetWasClicked);
	}

	public void targetClicked() {
		targetWasClicked = true;
		answered = true;
	}

	public void closeClicked() {
		targetWasClicked = false;
		answered = true;
	}
}
