/*
 * When an object on one of the chosen layers enters this trigger and the player is neither dead
 * nor losing a life, enables the listed animators and joints and starts the listed animations;
 * reset turns them all off again.
 */
using UnityEngine;

public class TriggerAnimationOrJoint : MonoBehaviour {

	public LayerMask whatLayersToCollideWith = 0;

	public Animator[] animatorsToEnable = null;
	public Animation[] animationsToStart = null;

	public Joint2D[] jointsToEnable = null;

	private CharacterBehaviour characterBehaviour;

	// Use this for initialization
	void Start () {
		characterBehaviour = CharacterBehaviour.instance;
	}
	
	void OnTriggerEnter2D (Collider2D other) {
		// Tests the mask bit for the entering object's layer; for layer 9 it checks mask & 512.
		if ((whatLayersToCollideWith.value & (1 << other.gameObject.layer)) != 0) {
			// Checks the state of CharacterBehaviour.instance, cached in Start, not of the
			// entering object.
			if (!characterBehaviour.isDeadOrLostLife()) {
				if (animatorsToEnable != null) {
					for (int i = 0; i < animatorsToEnable.Length; ++i) {
						animatorsToEnable[i].enabled = true;
					}
				}
				if (jointsToEnable != null) {
					for (int i = 0; i < jointsToEnable.Length; ++i) {
						if (jointsToEnable[i] == null)
							continue;
						jointsToEnable[i].enabled = true;
						// Gives each enabled joint's body a small upward push of 10; this needs a
						// Rigidbody2D on the joint's object.
						jointsToEnable[i].gameObject.rigidbody2D.AddForce(new Vector2(0, 10));
					}
				}
				if (animationsToStart != null) {
					for (int i = 0; i < animationsToStart.Length; ++i) {
						if (animationsToStart[i] == null)
							continue;
						animationsToStart[i].enabled = true;
						animationsToStart[i].Play();
					}
				}
			}
		}
	}

	/// <summary>
	/// Undoes OnTriggerEnter2D. Null entries in jointsToEnable are skipped here, as in
	/// OnTriggerEnter2D.
	/// </summary>
	public void reset(){
		if (animatorsToEnable != null) {
			for (int i = 0; i < animatorsToEnable.Length; ++i) {
				animatorsToEnable[i].enabled = false;
			}
		}
		if (jointsToEnable != null) {
			for (int i = 0; i < jointsToEnable.Length; ++i) {
				if (jointsToEnable[i] == null)
					continue;
				// Disabling a joint does not undo the push or any movement already made.
				jointsToEnable[i].enabled = false;
			}
		}
		if (animationsToStart != null) {
			for (int i = 0; i < animationsToStart.Length; ++i) {
				if (animationsToStart[i] == null)
					continue;
				animationsToStart[i].Stop();
				animationsToStart[i].enabled = false;
			}
		}
	}
}
