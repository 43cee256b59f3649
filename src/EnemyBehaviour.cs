using UnityEngine;

/// <summary>
/// An enemy in a level part. An attack kills it: it drops its DNA (and the gold key when chosen)
/// through the level controller and counts as a kill. When the player loses a life every enemy
/// is reset to where and how it started, so it can be killed again.
/// </summary>
public class EnemyBehaviour : MonoBehaviour {

	public int hitPoints = 1;
	public float flyAwayForce = 20f;

	[HideInInspector]
	public int dnaToDrop = 0;
	[HideInInspector]
	public bool dropGoldKey = false;

	[HideInInspector]
	public bool isDead = false;

	int hitsLeft;
	Vector3 startLocalPosition;
	Quaternion startLocalRotation;
	Animator animator;

	void Awake() {
		hitsLeft = hitPoints;
		startLocalPosition = transform.localPosition;
		startLocalRotation = transform.localRotation;
		animator = GetComponentInChildren<Animator>();
	}

	public void gotHitAndMaybeDied(Vector2 hitDirection, float forceMultiplier) {
		if (isDead) {
			return;
		}
		hitsLeft--;
		if (hitsLeft > 0) {
			if (animator != null) {
				animator.SetTrigger(GlobalStates.enemyAnimationLostLife);
			}
			return;
		}
		isDead = true;
		if (animator != null) {
			animator.SetTrigger(GlobalStates.enemyAnimationDeath);
		}
		setCollidersEnabled(false);
		if (rigidbody2D != null) {
			rigidbody2D.isKinematic = false;
			rigidbody2D.velocity = hitDirection * flyAwayForce * forceMultiplier;
		}
		CharacterBehaviour.instance.levelController.killedEnemy(transform);
	}

	/// <summary>
	/// Brings the enemy back as it started.
	/// </summary>
	public void playerDied() {
		isDead = false;
		hitsLeft = hitPoints;
		transform.localPosition = startLocalPosition;
		transform.localRotation = startLocalRotation;
		if (rigidbody2D != null) {
			rigidbody2D.velocity = Vector2.zero;
		}
		setCollidersEnabled(true);
		if (animator != null) {
			animator.Play(GlobalStates.enemyAnimationReturnTop);
		}
	}

	void setCollidersEnabled(bool value) {
		foreach (Collider2D c in GetComponentsInChildren<Collider2D>(true)) {
			c.enabled = value;
		}
	}
}
