/*
 * Re-enables a 2D rigidbody and, one frame later, sets its velocity and adds torque. It can also
 * make the body non-kinematic first, and it hides the body again after five seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ApplyForceAndTorqueFromFunction : MonoBehaviour
{	
	public Vector2 velocityToSet;
	public float   torqueToSet;
	
	public bool turnOffIsKinematic;
	public Rigidbody2D target;
	public void applyVelocityAndTorque(){
		StartCoroutine(applyVel());
	}
	
	IEnumerator applyVel(){
		if(target){
			target.gameObject.SetActive(true);
			
			// The one-frame wait lets the re-activated body settle before physics values change.
			yield return null;
			
			if(turnOffIsKinematic){
				target.isKinematic = false;
			}
			
			target.velocity = velocityToSet;
			target.AddTorque(torqueToSet);
			
			yield return new WaitForSeconds(5f);
			target.gameObject.SetActive(false);
		}
	}
}
