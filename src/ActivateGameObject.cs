/*
 * Turns target on or off, as action says, whenever a 2D collider on a chosen layer enters this
 * trigger.
 */
using UnityEngine;

public class ActivateGameObject : MonoBehaviour {

	public enum Actions{
		Activate,
		Deactivate
	}

	public Actions action;
	public GameObject target;
	public LayerMask layersToReactWith;

	void OnTriggerEnter2D (Collider2D other) {
		if ((layersToReactWith.value & 1 << other.gameObject.layer) != 0){
			target.SetActive(action.Equals(Actions.Activate));
		}
	}
}
