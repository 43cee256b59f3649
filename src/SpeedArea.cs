/*
 * Holds the player's horizontal speed at speedInArea while inside, keeping vertical speed.
 */
using UnityEngine;

public class SpeedArea : InArea {
	public float speedInArea = 0;

	void FixedUpdate() {
		if (inArea) {
			characterBehaviour.rigidbody2D.velocity = new Vector2(speedInArea, characterBehaviour.rigidbody2D.velocity.y);
		}
	}
}
