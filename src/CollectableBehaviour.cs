using UnityEngine;
using System.Collections;

/// <summary>
/// A pickup. Touching it plays its sound and turns its colliders off so it is taken once; the
/// level controller counts it and removes it. suckToPlayer pulls it to the player, who then
/// touches it.
/// </summary>
public class CollectableBehaviour : MonoBehaviour {

	public string pickupSoundName;
	public float suckSpeed = 40f;

	[HideInInspector]
	public bool comingFromEnemy = false;
	[HideInInspector]
	public bool isGettingSuckedByPlayer = false;

	public virtual void spawn() {
		isGettingSuckedByPlayer = false;
		setCollidersEnabled(true);
		gameObject.SetActive(true);
	}

	public virtual void playerTouched() {
		setCollidersEnabled(false);
		isGettingSuckedByPlayer = false;
		if (pickupSoundName != null && pickupSoundName.Length > 0) {
			MasterAudio.PlaySoundAndForget(pickupSoundName);
		}
	}

	public void suckToPlayer(Transform target, float delay) {
		isGettingSuckedByPlayer = true;
		StartCoroutine(suckToPlayerRoutine(target, delay));
	}

	IEnumerator suckToPlayerRoutine(Transform target, float delay) {
		yield return new WaitForSeconds(delay);
		if (rigidbody2D != null) {
			rigidbody2D.isKinematic = true;
		}
		while (isGettingSuckedByPlayer && target != null) {
			Vector3 to = new Vector3(target.position.x, target.position.y, transform.position.z);
			transform.position = Vector3.MoveTowards(transform.position, to, suckSpeed * Time.deltaTime);
			yield return null;
		}
	}

	void setCollidersEnabled(bool value) {
		foreach (Collider2D c in GetComponentsInChildren<Collider2D>(true)) {
			c.enabled = value;
		}
	}
}
