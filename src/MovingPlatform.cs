/*
 * After an optional delay, moves the object back and forth, reversing only along the axis with the
 * longer distance; with oneDirection set, it stops once that axis has gone its full distance.
 */
using UnityEngine;
using System.Collections;

public class MovingPlatform : MonoBehaviour {
	public float directionSpeedY = 9;
	public float directionSpeedX = 9;
	public float distanceY = 10;
	public float distanceX = 10;
	
	public float useSpeedY = 0;
	public float useSpeedX = 0;
	
	public bool doMovement = false;
	public bool oneDirection = false;
	
	public float waitForSec = 0f;
	
	public float movedX = 0f;
	public float movedY = 0f;
	
	public bool hasMovedOneLenght = false;
	
	// Use this for initialization
	void Start () {
	}

	/// <summary>
	/// Each enable restarts the delay and the counters, but directionSpeedX and directionSpeedY
	/// keep whatever sign they last had.
	/// </summary>
	void OnEnable() {
		useSpeedY = directionSpeedY;
		useSpeedX = directionSpeedX;
		movedX = 0;
		movedY = 0;
		doMovement = false;
		hasMovedOneLenght = false;
		StartCoroutine(Wait());
	}
	
	IEnumerator Wait () {
		yield return new WaitForSeconds(waitForSec);
		doMovement = true;
	}
	
	// Update is called once per frame
	void Update () {
		if (doMovement) {
			
			if (!oneDirection || (oneDirection && !hasMovedOneLenght)) {
				if (Mathf.Abs(movedY) > distanceY) {
					// The return skips this frame's step, and hasMovedOneLenght then keeps every
					// later frame from moving.
					if (oneDirection && distanceY > distanceX) {
						hasMovedOneLenght = true;
						return;
					} else if (distanceY > distanceX) {
						directionSpeedY = directionSpeedY * -1;
						movedY = 0;
					}
				}
				if (Mathf.Abs(movedX) > distanceX) {
					if (oneDirection && distanceX >= distanceY) {
						hasMovedOneLenght = true;
						return;
					} else if (distanceX >= distanceY) {
						directionSpeedX = directionSpeedX * -1;
						movedX = 0;
					}
				}
				
				Vector3 step = new Vector3(directionSpeedX * Time.deltaTime,
				                           directionSpeedY * Time.deltaTime,
				                           0f);
				
				transform.Translate(step);
				movedX += step.x;
				movedY += step.y;
			}
		}
	}
}
