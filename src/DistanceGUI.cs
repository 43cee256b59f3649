using UnityEngine;

/// <summary>
/// The progress bar of the level: the marker moves from the start to the end anchor as
/// progressDistance goes from 0 to 1.
/// </summary>
public class DistanceGUI : MonoBehaviour {

	[HideInInspector]
	public float progressDistance = 0f;

	public Transform marker;
	public Transform startAnchor;
	public Transform endAnchor;

	void Update() {
		if (marker != null && startAnchor != null && endAnchor != null) {
			marker.position = Vector3.Lerp(startAnchor.position, endAnchor.position, progressDistance);
		}
	}
}
