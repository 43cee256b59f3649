using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A tutorial window that points at something on the screen and waits until the player taps
/// that target or closes the window.
/// </summary>
public class TutorialScript : MonoBehaviour {

	public GameObject window;

	private bool? targetWasClicked;

	public IEnumerator showTutorial(Action<bool> done) {
		targetWasClicked = null;
		window.SetActive(true);
		while (targetWasClicked == null) {
			yield return null;
		}
		window.SetActive(false);
		done(targetWasClicked.Value);
	}

	public void targetClicked() {
		targetWasClicked = true;
	}

	public void closeClicked() {
		targetWasClicked = false;
	}
}
