using UnityEngine;

/// <summary>
/// Passes this body part's 2D trigger and collision events to the owning character, so cb must be
/// assigned.
/// </summary>
public class Bodypart : MonoBehaviour {
	
	public CharacterBehaviour cb;

	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame

	void Update () {
	}
	
	void OnTriggerEnter2D(Collider2D collider) {
		cb.TriggerEnter2DInBodypart(collider);
	}

	void OnTriggerExit2D(Collider2D collider) {
		cb.TriggerExit2DInBodypart(collider);
	}

	void OnCollisionEnter2D(Collision2D collision) {
		cb.CollisionEnter2DInBodypart(collision);
    }
	
	

}	
