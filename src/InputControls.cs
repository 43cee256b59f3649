/*
 * Links the on-screen jump, glide and hit buttons to the LevelController. It fades the control
 * panel out while levelController.noInput is set and back in when input returns. Update acts only
 * when noInput changes. Because lastShowValue starts true, the first frame with input allowed
 * shows the controls. updateAvaliableButtons shows only the buttons the character's active
 * abilities can use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InputControls : MonoBehaviour {
	
	public LevelController levelController;
	public UIPanel panel;
	public UIButton hitButton;
	public UIButton glideButton;
	public UIButton jumpButton;
	public float fadeTime;

	private bool lastShowValue = true;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if (lastShowValue != levelController.noInput) {
			if (levelController.noInput) {
				hideControls();
			} else {
				showControls();
			}
			lastShowValue = levelController.noInput;
		}
	}

	public void updateAvaliableButtons() {
		jumpButton.gameObject.SetActive(true);
		// The hit button shows if either attack ability is active.
		hitButton.gameObject.SetActive(levelController.characterBehaviour.abilityAttackBackflipKick.isActive || levelController.characterBehaviour.abilityAttackSword.isActive);
		glideButton.gameObject.SetActive(levelController.characterBehaviour.abilityGlide.isActive);
	}

	public void hideControls() {
		// Started by name so that showControls can stop it with StopCoroutine.
		StartCoroutine("hideControlsRoutine");
	}

	public void showControls() {
		// A hide still fading would disable the panel after it is shown again.
		StopCoroutine("hideControlsRoutine");
		// With three or more lives left the panel appears at once; otherwise it fades in over
		// fadeTime.
		if (levelController.lifeManager.getLifesLeft() >= 3) {
			showControlsInstant();
		} else {
			StartCoroutine(showControlsRoutine());
		}
	}

	/// <summary>
	/// Always starts from full alpha, then disables the panel once it is fully transparent, so
	/// hidden controls take no input.
	/// </summary>
	public IEnumerator hideControlsRoutine() {
		panel.alpha = 1f;
		panel.enabled = true;
		float timePassed = 0f;
		while (timePassed < fadeTime) {
			panel.alpha = 1f - (timePassed / fadeTime);
			timePassed += Time.deltaTime;
			yield return null;
		}
		panel.alpha = 0f;
		panel.enabled = false;
	}

	public IEnumerator showControlsRoutine() {
		panel.alpha = 0f;
		panel.enabled = true;
		float timePassed = 0f;
		while (timePassed < fadeTime) {
			panel.alpha = timePassed / fadeTime;
			timePassed += Time.deltaTime;
			yield return null;
		}
		panel.alpha = 1f;
	}

	private void showControlsInstant() {
		panel.alpha = 1f;
		panel.enabled = true;
	}

	/// <summary>
	/// A press sends the jump action and then turns jump charging on; release turns charging off.
	/// </summary>
	public void jumpButton_onPress() {
		levelController.jumpButtonPressed();
        levelController.chargingJumpChanged(true);
	}

	public void jumpButton_onRelease() {
        levelController.chargingJumpChanged(false);
	}

	/// <summary>
	/// Unlike jump, the charging state is set before the press action is sent.
	/// </summary>
	public void glideButton_onPress() {
        levelController.chargingGlideChanged(true);
        levelController.glideButtonPressed();
	}

	public void glideButton_onRelease() {
        levelController.chargingGlideChanged(false);
	}

	public void hitButton_onPress() {
		levelController.hitButtonPressed();
	}

	public void hitButton_onRelease() {
	}
}
