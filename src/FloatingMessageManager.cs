/*
 * Keeps a fixed pool of FloatingMessage objects, all created in Start as inactive children.
 * addFloatingMessage takes one from the queue and gives it colours for its type. A coroutine waits
 * for the message to finish, then deactivates it and puts it back. When the pool is empty, new
 * messages are dropped with a warning, so poolSize caps how many can show at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FloatingMessageManager : MonoBehaviour {

	public enum FloatingMessageType {
		Combo,
		Bonus
	}
	/// <summary>
	/// Number of messages that can be on screen at the same time; fixed once Start has run.
	/// </summary>
	public int poolSize;
	public GameObject floatingMessagePrefab;
	public Color messageComboFromColor;
	public Color messageComboToColor;
	public Color messageBonusFromColor;
	public Color messageBonusToColor;
	public Transform messageAnchorFrom;
	public Transform messageAnchorTo;
	private Queue<FloatingMessage> messagePool;

	// Use this for initialization
	void Start () {
		messagePool = new Queue<FloatingMessage>();
		for (int i = 0; i < poolSize; i++) {
			FloatingMessage fm = ((GameObject) Instantiate(floatingMessagePrefab, Vector3.one, Quaternion.identity)).GetComponent<FloatingMessage>();
			fm.transform.parent = transform;
			fm.gameObject.SetActive(false);
			messagePool.Enqueue(fm);
		}
	}
	
	/// <summary>
	/// normalizedColorStrenght scales how far the colour moves toward the type's target. For
	/// example, 0.5 ends halfway between the two colours, and 0 keeps the start colour.
	/// </summary>
	public void addFloatingMessage(string message, FloatingMessageType type, float normalizedColorStrenght) {
		Vector3 fromVector = messageAnchorFrom.position;
		// A zero z is set here, and startFloating keeps it because it preserves its own z each
		// frame.
		fromVector.z = 0f;
		if (messagePool.Count < 1) {
			Debug.LogWarning("Floating message pool has no free messages to use!");
			return;
		}
		FloatingMessage fm = messagePool.Dequeue();
		fm.gameObject.SetActive(true);
		fm.transform.position = fromVector;
		// Defaults if neither branch matches; each current enum value replaces them below.
		Color colorFrom = messageBonusFromColor;
		Color colorTo = messageBonusFromColor;
		if (type.Equals(FloatingMessageType.Bonus)) {
			colorFrom = messageBonusFromColor;
			colorTo = messageBonusToColor;
		} else if (type.Equals(FloatingMessageType.Combo)) {
			colorFrom = messageComboFromColor;
			colorTo = messageComboToColor;
		}
		colorTo = Color.Lerp(colorFrom, colorTo, normalizedColorStrenght);
		fm.fromColor = colorFrom;
		fm.toColor = colorTo;
		StartCoroutine(waitForMessageAndPutBackInQueue(fm, message));
	}
	/// <summary>
	/// The message returns to the pool only after its float finishes. A message whose coroutine is
	/// interrupted never comes back.
	/// </summary>
	private IEnumerator waitForMessageAndPutBackInQueue(FloatingMessage floatingMessage, string message) {
		yield return StartCoroutine(floatingMessage.startFloating(messageAnchorFrom, messageAnchorTo, message));
		floatingMessage.gameObject.SetActive(false);
		messagePool.Enqueue(floatingMessage);
	}
}
