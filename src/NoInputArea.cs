/*
 * Entering cancels jump and glide charging and flags the level as ignoring input; leaving clears
 * that flag.
 */
using UnityEngine;

public class NoInputArea : InArea {
	
	public override void enterArea() {
		characterBehaviour.levelController.chargingGlideChanged(false);
		characterBehaviour.levelController.chargingJumpChanged(false);

		characterBehaviour.levelController.noInputButStillShowControls = true;
	}

	public override void exitArea() {
		characterBehaviour.levelController.noInputButStillShowControls = false;
	}
}
