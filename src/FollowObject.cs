/*
 * Copies the target's position and rotation onto this object every physics step.
 */
using UnityEngine;

public class FollowObject : MonoBehaviour
{
	public Transform target;

	// Use this for initialization
	void Start ()
	{
	}
	
	void FixedUpdate ()
	{
		transform.position = target.position;
		transform.rotation = target.rotation;
	}
}
