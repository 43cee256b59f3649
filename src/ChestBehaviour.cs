using UnityEngine;

/// <summary>
/// The gold chest after the goal; the gold key opens it.
/// </summary>
public class ChestBehaviour : MonoBehaviour {

	public float yOffset = 0f;
	public GameObject closedObject;
	public GameObject openObject;

	public void open() {
		if (closedObject != null) {
			closedObject.SetActive(false);
		}
		if (openObject != null) {
			openObject.SetActive(true);
		}
	}
}
