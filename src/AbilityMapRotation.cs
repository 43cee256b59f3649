/*
 * Each frame, orbits rotateThis around this object faster as the player draws nearer, and
 * counter-spins it so its own facing stays fixed.
 */
using UnityEngine;

public class AbilityMapRotation : MonoBehaviour {
	public Transform rotateThis;
	public Transform playerTransform;
	public float speedMin;
	public float speedMax;
	public float rotateWithSpeed;
	public float distanceMinClamp = 1;
	public float distanceMaxClamp = 10;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if(playerTransform == null){return;}
		
		Vector3 flatPlayerPosition = playerTransform.position;
		flatPlayerPosition.z = 0;
		float distanceFromPlanet = Vector3.Distance(flatPlayerPosition, transform.position);
		distanceFromPlanet = Mathf.Clamp(distanceFromPlanet, distanceMinClamp, distanceMaxClamp);
		
		// With clamps 1 and 10, a distance of 5 gives speedMin + speedMax * 0.5; at 10 or farther,
		// only speedMin.
		rotateWithSpeed = speedMin + (speedMax * ( 1- (distanceFromPlanet/distanceMaxClamp)));
		
		rotateThis.RotateAround(transform.position, Vector3.forward, Time.deltaTime * rotateWithSpeed);
		rotateThis.Rotate(
			Vector3.forward * Time.deltaTime * (-rotateWithSpeed));
	}
}
