using UnityEngine;

/// <summary>
/// Moves an object along at the cart's horizontal speed, so it keeps its place beside the cart;
/// reset puts it back where it started.
/// </summary>
public class SameSpeedAsCart : MonoBehaviour {

	public Rigidbody2D cart;

	Vector3 startLocalPosition;

	void Awake() {
		startLocalPosition = transform.localPosition;
	}

	void FixedUpdate() {
		transform.position += new Vector3(cart.velocity.x * Time.deltaTime, 0f, 0f);
	}

	public void reset() {
		transform.localPosition = startLocalPosition;
	}
}
