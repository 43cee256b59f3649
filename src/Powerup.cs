using UnityEngine;
using System.Collections;

/// <summary>
/// A power-up lying in a level, found or bought. When the player picks it up it becomes the
/// ninja's active power-up: its effect is switched on in CharacterBehaviour for its duration and
/// then switched off. A bought one dropped by a lost life stops counting until the player is back
/// where he died.
/// </summary>
public class Powerup : MonoBehaviour {

	/// <summary>
	/// The values match DRANERIXLevel.PowerupEnum and the PU1 to PU10 codes of the level parts.
	/// </summary>
	public enum PowerupType {
		AcidShield = 1,
		LighnShield = 2,
		FireShield = 3,
		SlowTime = 4,
		InfJumps = 5,
		FastRun = 6,
		ExtraHeart = 7,
		ItemMagnet = 8,
		DamageShield = 9,
		ThrowingStars = 10
	}

	public PowerupType type;
	public float duration = 10f;
	public float slowTimeScale = 0.7f;
	public GameObject visualObject;

	[HideInInspector]
	public PowerupsData.PowerupData myData;
	[HideInInspector]
	public bool isPurchased = false;
	[HideInInspector]
	public float timePassed = 0f;
	[HideInInspector]
	public float killedAtX = 0f;
	[HideInInspector]
	public bool dontCountDown = false;
	[HideInInspector]
	public bool seeIfShouldStartCouting = false;

	bool isActive = false;
	int jumpsBefore;
	CharacterBehaviour characterBehaviour;

	void Awake() {
		PowerupsData powerupsData = FindObjectOfType<PowerupsData>();
		if (powerupsData != null) {
			myData = powerupsData.getPowerupDataForID((int)type);
		}
		if (myData != null && myData.duration > 0) {
			duration = myData.duration;
		}
	}

	void OnTriggerEnter2D(Collider2D other) {
		if (!isActive && CheckpointBehaviour.isPlayer(other)) {
			StartCoroutine(activate());
		}
	}

	IEnumerator activate() {
		characterBehaviour = CharacterBehaviour.instance;
		// Taken at once, so a second collider of the player can't pick it up again.
		foreach (Collider2D c in GetComponentsInChildren<Collider2D>()) {
			c.enabled = false;
		}
		if (rigidbody2D != null) {
			rigidbody2D.isKinematic = true;
		}
		if (visualObject != null) {
			visualObject.SetActive(false);
		}
		transform.parent = characterBehaviour.transform;
		if (characterBehaviour.activePowerup != null && characterBehaviour.activePowerup != this) {
			yield return StartCoroutine(characterBehaviour.cancelActivePowerupAndDestroy());
		}
		isActive = true;
		characterBehaviour.activePowerup = this;
		setEffect(true);
		showActiveSprite(myData != null ? myData.sprite : null);
		timePassed = 0f;
		while (isActive && timePassed < duration) {
			// Leaving a pause, a tutorial or a window sets time back to 1; the slow-down lasts the power-up's whole time.
			if (type == PowerupType.SlowTime && Time.timeScale == 1f) {
				Time.timeScale = slowTimeScale;
			}
			if (dontCountDown && seeIfShouldStartCouting && characterBehaviour.transform.position.x > killedAtX) {
				dontCountDown = false;
			}
			if (!dontCountDown) {
				timePassed += Time.deltaTime;
			}
			yield return null;
		}
		if (isActive) {
			yield return StartCoroutine(cancelActions(true, true));
		}
	}

	void OnDestroy() {
		// Gone with the level while slowing time: the next scene runs at normal speed.
		if (isActive && type == PowerupType.SlowTime) {
			Time.timeScale = 1f;
		}
	}

	public void resetTimer() {
		timePassed = 0f;
		seeIfShouldStartCouting = true;
	}

	/// <summary>
	/// Switches the effect off; with destroy the power-up is gone, otherwise it stays with the
	/// player.
	/// </summary>
	public IEnumerator cancelActions(bool timedOut, bool destroy) {
		if (isActive) {
			setEffect(false);
			showActiveSprite(null);
		}
		isActive = false;
		if (characterBehaviour != null && characterBehaviour.activePowerup == this) {
			characterBehaviour.activePowerup = null;
		}
		yield return null;
		if (destroy) {
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// The GUI shows the picture of the power-up that is active.
	/// </summary>
	void showActiveSprite(Sprite sprite) {
		characterBehaviour.levelController.gui.activePowerupSprite.sprite2D = sprite;
	}

	void setEffect(bool on) {
		switch (type) {
		case PowerupType.AcidShield: characterBehaviour.acidShieldOn = on; break;
		case PowerupType.LighnShield: characterBehaviour.lightningShieldOn = on; break;
		case PowerupType.FireShield: characterBehaviour.fireShieldOn = on; break;
		case PowerupType.SlowTime: Time.timeScale = on ? slowTimeScale : 1f; break;
		case PowerupType.InfJumps:
			// CharacterBehaviour.jump counts jumps up to maxJumps; while this is on there is no
			// such limit.
			characterBehaviour.infJumpsOn = on;
			if (on) {
				jumpsBefore = characterBehaviour.maxJumps;
			}
			characterBehaviour.maxJumps = on ? int.MaxValue : jumpsBefore;
			break;
		case PowerupType.FastRun: characterBehaviour.fastRunOn = on; break;
		case PowerupType.ExtraHeart:
			if (on) {
				characterBehaviour.levelController.lifeManager.addExtraLife();
			}
			break;
		case PowerupType.ItemMagnet: characterBehaviour.itemMagnetOn = on; break;
		case PowerupType.DamageShield: characterBehaviour.damageShieldOn = on; break;
		case PowerupType.ThrowingStars: characterBehaviour.throwingStarsOn = on; break;
		}
	}
}
