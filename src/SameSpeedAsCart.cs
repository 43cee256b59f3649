using UnityEngine;

/// <summary>
/// Keeps an object moving along with a cart; reset puts it back where it started.
/// </summary>
public class SameSpeedAsCart : MonoBehaviour {

	public Rigidbody2D cart;

	Vector3 startLocalPosition;

	void Awake() {
		startLocalPosition = transform.localPosition;
	}

	void FixedUpdate() {
		if (cart != null) {
			transform.position = new Vector3(cart.transform.position.x, transform.position.y, transform.position.z);
		}
	}

	public void reset() {
		transform.localPosition = startLocalPosition;
	}
}
