/*
 * Teleports objects that enter the trigger on a masked layer, as long as the character is neither
 * dead nor losing a life. Other objects are placed at the exit plus exitOffset at once. The player
 * goes through teleportPlayerWithDelay, which moves instantly when there is no delay. With a
 * delay, that coroutine hides and moves the character, makes it kinematic and pins it through
 * FixedUpdate for the delay, then restores physics, input and velocity. isTeleportingPlayer keeps
 * the player teleports from overlapping, while pinPlayerInFixedUpdate and forceThisPosition pass
 * state from the coroutine to FixedUpdate.
 */
using UnityEngine;
using System.Collections;

public class Portal : MonoBehaviour {

	public LayerMask whatLayersToCollideWith;

	public Transform exitPortal;
	public Vector2 exitOffset;

	public bool setExitVelocity = false;
	public Vector2 exitVelocity;
	/// <summary>
	/// Zero moves the player instantly; above zero, the player is hidden and frozen for this many
	/// seconds.
	/// </summary>
	public float teleportDelaySeconds = 0;
	public bool resetJumpsOnExit = true;
	/// <summary>
	/// Clamped down to teleportDelaySeconds on each player teleport, which overwrites this field.
	/// </summary>
	public float camMoveTime = 1.0f;

	CharacterBehaviour characterBehaviour;
	/// <summary>
	/// Shared with FixedUpdate: while true, the player is held at forceThisPosition on each physics
	/// step.
	/// </summary>
	bool pinPlayerInFixedUpdate = false;
	Vector3 forceThisPosition;

	void Start() {
		setCharInstance();
	}

	void setCharInstance() {
		characterBehaviour = CharacterBehaviour.instance;
	}
	
	void OnTriggerEnter2D(Collider2D other) {
		if (characterBehaviour == null) {
			setCharInstance();
		}
		// Bit test: an object on layer 8 passes only if bit 1 << 8 = 256 is set in the mask.
		if ( (whatLayersToCollideWith.value & (1 << other.gameObject.layer)) != 0 && !characterBehaviour.isDeadOrLostLife()) {
			
			GameObject objectToTeleport = other.gameObject;

			// Player hits come from body-part colliders, and the player sequence moves the
			// character itself rather than the part.
			if (other.gameObject.layer == LayerMask.NameToLayer(GlobalStates.CharacterLayerString)) {
				objectToTeleport = other.gameObject.GetComponent<Bodypart>().cb.gameObject;
				StartCoroutine(teleportPlayerWithDelay());
			}
			else {
				StartCoroutine(teleportObjectWithDelay(objectToTeleport));
			}

		}
	}

	/// <summary>
	/// Moves the object at once, keeping its z. With a delay, the object is disabled one frame
	/// later and re-enabled after the delay.
	/// </summary>
	IEnumerator teleportObjectWithDelay(GameObject teleportThis) {
		teleportThis.transform.position = new Vector3(exitPortal.position.x + exitOffset.x,
			exitPortal.position.y + exitOffset.y,
			teleportThis.transform.position.z);
		if (setExitVelocity && teleportThis.rigidbody2D != null) {
			teleportThis.rigidbody2D.velocity = exitVelocity;
		}

		if (teleportDelaySeconds > 0) {

			yield return 0;
			teleportThis.SetActive(false);

			yield return new WaitForSeconds(teleportDelaySeconds);
			teleportThis.SetActive(true);
		}
	}

	bool isTeleportingPlayer = false;
	/// <summary>
	/// Runs on each physics step and overrides velocity and position, so physics cannot move the
	/// player while it is pinned.
	/// </summary>
	void FixedUpdate()
	{
		if (pinPlayerInFixedUpdate)
		{
			characterBehaviour.rigidbody2D.velocity = Vector2.zero;
			characterBehaviour.transform.position = forceThisPosition;
		}
	}

	IEnumerator teleportPlayerWithDelay() {

		// Stops a second player teleport while one is running, such as when several body parts
		// enter the trigger.
		if (isTeleportingPlayer) {
			yield break;
		}

		// Example: a delay of 0.5 with camMoveTime 1 leaves camMoveTime at 0.5; with zero delay it
		// becomes 0.
		if (camMoveTime > teleportDelaySeconds)
		{
			camMoveTime = teleportDelaySeconds;
		}

		isTeleportingPlayer = true;

		Vector3 portalExitPos = new Vector3(exitPortal.position.x + exitOffset.x,
			       exitPortal.position.y + exitOffset.y, 0);

		if (characterBehaviour.lastCart != null) {
			characterBehaviour.lastCart.resetCartFromPortal();
		}

		characterBehaviour.levelController.cameraController.useThisSmoothLerp = camMoveTime;

		if (teleportDelaySeconds == 0) {
			characterBehaviour.transform.position = portalExitPos;
			if (setExitVelocity) {
				characterBehaviour.rigidbody2D.velocity = exitVelocity;
			}
		}
		else
		{
			characterBehaviour.anim.gameObject.renderer.enabled = false;

			Vector3 controllerPos = characterBehaviour.transform.parent.position;

			yield return 0;
			characterBehaviour.transform.position = new Vector3(
				portalExitPos.x, 
				portalExitPos.y, 
				characterBehaviour.transform.position.z);

			characterBehaviour.chargingJumpChanged(false);
			characterBehaviour.chargingGlideChanged(false);
			characterBehaviour.levelController.noInputButStillShowControls = true;

			Vector2 velocityAfterTeleport;
			if (setExitVelocity) {
				velocityAfterTeleport = exitVelocity;
			}
			else {
				// Captured before the velocity is zeroed so it can be restored after the wait.
				velocityAfterTeleport = characterBehaviour.rigidbody2D.velocity;
			}

			characterBehaviour.rigidbody2D.velocity = Vector2.zero;

			yield return 0;
			
			forceThisPosition = characterBehaviour.transform.position;
			Vector3 positionAfter = forceThisPosition;
			
			GameObject go = characterBehaviour.gameObject;

			characterBehaviour.setBodypartsActive(false);
			characterBehaviour.enabled = false;
			// Physics is switched off and the controller is disabled for the hold.
			go.rigidbody2D.isKinematic = true;

			float timePassed = 0.0f;

			// Time.deltaTime accumulates once per frame, so the hold can overrun the delay by up
			// to one frame.
			while (timePassed < teleportDelaySeconds) {
				pinPlayerInFixedUpdate = true;
				characterBehaviour.rigidbody2D.velocity = Vector2.zero;
				yield return 0;
				timePassed += Time.deltaTime;
			}

			pinPlayerInFixedUpdate = false;

			// The position is re-applied after pinning stops, and z is reset to 0 one frame later.
			yield return 0;
			characterBehaviour.transform.position = positionAfter;

			yield return 0;
			characterBehaviour.transform.position = new Vector3(characterBehaviour.transform.position.x,characterBehaviour.transform.position.y,0);
			
			characterBehaviour.chargingJumpChanged(false);
			characterBehaviour.chargingGlideChanged(false);
			characterBehaviour.levelController.noInputButStillShowControls = false;
			
			if (resetJumpsOnExit) {
				characterBehaviour.jumpCount = 0;
			}
			
			// Physics is turned back on before the saved velocity is applied.
			go.rigidbody2D.isKinematic = false;
			go.rigidbody2D.velocity = velocityAfterTeleport;
			characterBehaviour.enabled = true;
			characterBehaviour.setBodypartsActive(true);

			yield return 0;
			characterBehaviour.transform.position = new Vector3(characterBehaviour.transform.position.x,characterBehaviour.transform.position.y,0);
			characterBehaviour.anim.gameObject.renderer.enabled = true;
		}

		// With zero delay, the flag is set and cleared within the same run.
		isTeleportingPlayer = false;
	}
}
