using UnityEngine;
using System.Collections;

/// <summary>
/// The star that flies up from a fluffy when it becomes happy.
/// </summary>
public class StarToSkyBehaviour : MonoBehaviour {

	public float flyHeight = 10f;
	public float flyTime = 1f;

	public void play() {
		StartCoroutine(H.SmoothMoveToVectorRoutine(transform, transform.position + new Vector3(0f, flyHeight, 0f), flyTime));
	}
}
