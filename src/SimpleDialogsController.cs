using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// A message window with an OK button, or a question with yes and no. One dialog shows at a time;
/// a second waits for the first to close.
/// </summary>
public class SimpleDialogsController : MonoBehaviour {

	public GameObject window;
	public UILabel messageLabel;
	public GameObject noButton;

	private bool isShowing, waitingForAnswer, answeredYes;

	public IEnumerator tellPlayer(string message, Action okAction = null) {
		yield return StartCoroutine(showUntilAnswered(message, false));
		if (okAction != null) {
			okAction();
		}
	}

	public IEnumerator askPlayer(string message, Action noAction, Action yesAction) {
		yield return StartCoroutine(showUntilAnswered(message, true));
		Action action = answeredYes ? yesAction : noAction;
		if (action != null) {
			action();
		}
	}

	private IEnumerator showUntilAnswered(string message, bool isQuestion) {
		while (isShowing) {
			yield return null;
		}
		isShowing = waitingForAnswer = true;
		messageLabel.text = message;
		noButton.SetActive(isQuestion);
		window.SetActive(true);
		while (waitingForAnswer) {
			yield return null;
		}
		window.SetActive(false);
		isShowing = false;
	}

	public void okButtonClicked() {
		answeredYes = true;
		waitingForAnswer = false;
	}

	public void noButtonClicked() {
		answeredYes = false;
		waitingForAnswer = false;
	}
}
