/*
 * Turns the global touch and mouse-button-1 events into press, hold and release callbacks on a
 * receiver component on the same object. Each event position is turned into a world point and
 * hit-tested with a zero-length Physics2D raycast, and only a hit on this object's own collider
 * counts as inside. hasClickedDownButNotUpYet remembers a press that began inside, so the outside
 * callbacks fire only for such presses. Inside release and hold fire whether or not the press
 * began here.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
[RequireComponent(typeof(ClickTouchRecieverInterface))]
public class ClickTouchDetector : MonoBehaviour {
	
	
	private ClickTouchRecieverInterface reciever;
	private Collider2D recieverCollider;
	
	/// <summary>
	/// Set by a press inside; cleared by any release that produces a callback.
	/// </summary>
	private bool hasClickedDownButNotUpYet = false;
	
	void Start() {
		reciever = (ClickTouchRecieverInterface) GetComponent(typeof(ClickTouchRecieverInterface));
		recieverCollider = GetComponent<Collider2D>();
	}

	void OnEnable() {
		Gesture.onTouchE += onTouchHold;
		Gesture.onTouchDownE += onTouchDown;
		Gesture.onTouchUpE += onTouchUp;
		
		Gesture.onMouse1UpE += onMouse1Up;
		Gesture.onMouse1DownE += onMouse1Down;
		Gesture.onMouse1E += onMouse1Hold;
	}
	
	void OnDisable() {
		Gesture.onTouchE -= onTouchHold;
		Gesture.onTouchDownE -= onTouchDown;
		Gesture.onTouchUpE -= onTouchUp;
		
		Gesture.onMouse1UpE -= onMouse1Up;
		Gesture.onMouse1DownE -= onMouse1Down;
		Gesture.onMouse1E -= onMouse1Hold;
	}
	
	public void onTouchUp(Vector2 pos) {
		handleTouchOrClickUp(pos);
	}
	
	public void onTouchDown(Vector2 pos) {
		handleTouchOrClickDown(pos);
	}
	public void onTouchHold(Vector2 pos) {
		handleTouchOrClickHold(pos);
	}
	
	
	
	public void onMouse1Up(Vector2 pos) {
		handleTouchOrClickUp(pos);
	}
	
	public void onMouse1Hold(Vector2 pos) {
		handleTouchOrClickHold(pos);
	}
	
	public void onMouse1Down(Vector2 pos) {
		handleTouchOrClickDown(pos);
	}
	
	
	private void handleTouchOrClickUp(Vector2 pos) {
		
		// The screen position becomes a Vector3 with z 0 before conversion, and the zero-direction
		// raycast returns the collider that contains that point.
		Vector3 touchInWorld = Camera.main.ScreenToWorldPoint(pos);
		RaycastHit2D hit = Physics2D.Raycast((Vector2) touchInWorld, Vector2.zero);
		
		if (hit.collider != null && hit.collider == recieverCollider) {
			reciever.touchOrClickUpInside();
			hasClickedDownButNotUpYet = false;
		}
		else {
			// A release outside is reported only when the press started on this object, and
			// reporting it clears the flag.
			if (hasClickedDownButNotUpYet) {
				reciever.touchOrClickUpOutside();
				hasClickedDownButNotUpYet = false;
			}
		}
	}
	
	private void handleTouchOrClickDown(Vector2 pos) {
		
		Vector3 touchInWorld = Camera.main.ScreenToWorldPoint(pos);
		RaycastHit2D hit = Physics2D.Raycast((Vector2) touchInWorld, Vector2.zero);
		
		if (hit.collider != null) {
			if (hit.collider == recieverCollider) {
				reciever.touchOrClickDown();
				hasClickedDownButNotUpYet = true;
			}
		}
	}
	
	private void handleTouchOrClickHold(Vector2 pos) {
		
		Vector3 touchInWorld = Camera.main.ScreenToWorldPoint(pos);
		RaycastHit2D hit = Physics2D.Raycast((Vector2) touchInWorld, Vector2.zero);
		
		if (hit.collider != null && hit.collider == recieverCollider) {
			reciever.touchOrClickHold();
		}
		else{ 
			// Dragging off the object reports a hold outside on every event until release, but
			// only for presses that began here.
			if (hasClickedDownButNotUpYet) {
				reciever.touchOrClickHoldOutside();
			}
		}
	}
}
