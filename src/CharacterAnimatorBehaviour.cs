/*
 * Passes animation events on to the CharacterBehaviour in cb, so that clip events can call into
 * it.
 */
using UnityEngine;

public class CharacterAnimatorBehaviour : MonoBehaviour {

	public CharacterBehaviour cb;
	
	public Vector2 velocityGetUp;
	
	public void attackAnimationLastFrame() {
		cb.attackAnimationLastFrame();
	}
	
	public void kickAttackAnimationLastFrame() {
		cb.kickAttackAnimationLastFrame();
	}
	
	public void GlideExitAnimationLastFrame() {
		cb.GlideExitAnimationLastFrame();
	}
	
	public void GlidingStartFrameFor2DMat() {
		cb.GlidingStartFrameFor2DMat();
	}
	
	public void GlidingFrameFor2DMat() {
		cb.GlidingFrameFor2DMat();
	}
	
	public void GlidingStopFrameFor2DMat() {
		cb.GlidingStopFrameFor2DMat();
	}
	
	public void kickAttackAlmostDone() {
		cb.kickAttackAlmostDone();
	}
	
	/// <summary>
	/// Sets the body's velocity directly rather than adding to it.
	/// </summary>
	public void addVelocityForGetUpAnimation() {
		cb.rigidbody2D.velocity = velocityGetUp;
	}
	
}
