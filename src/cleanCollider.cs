/*
 * Receives 2D trigger-entry and collision-entry events and holds an inspector list of transforms.
 */
using UnityEngine;

public class cleanCollider : MonoBehaviour {
	public Transform[] removeThese;

	void OnTriggerEnter2D (Collider2D collider) {
	}
	void OnCollisionEnter2D (Collision2D collision) {
	}
}
