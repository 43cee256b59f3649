/*
 * Animates one pooled text label in two phases. First it grows from zero to full size at the start
 * anchor while its colour blends from fromColor to toColor. Then it moves toward the end anchor
 * while fading out. isAnimating is true for the whole run.
 */
using UnityEngine;
using System.Collections;

public class FloatingMessage : MonoBehaviour {

	[HideInInspector]
	public Color fromColor;
	[HideInInspector]
	public Color toColor;

	public TextMesh label;
	public bool isAnimating = false;
	public float lerpSizeAndColorTime = 0.3f;
	public float lerpUpwardTime = 2f;

	public IEnumerator startFloating(Transform from, Transform to, string message) {
		isAnimating = true;
		label.text = message;
		float timePassed = 0f;
		while (timePassed < lerpSizeAndColorTime) {
			// The position follows the moving start anchor but keeps this object's own z.
			transform.position = setZToMe(from.position);
			transform.localScale = Vector3.one * (timePassed / lerpSizeAndColorTime);
			label.color = Color.Lerp(fromColor, toColor, (timePassed / lerpSizeAndColorTime));
			timePassed += Time.deltaTime;
			yield return null;
		}
		label.color = toColor;
		transform.localScale = Vector3.one;
		// Start and end heights are sampled once, so y rises at a fixed rate. x and z follow the
		// anchors each frame.
		float fromPositionY = from.position.y;
		float destinationPositionY = to.position.y;
		timePassed = 0f;
		// Zeroing the alpha makes the second blend fade from toColor to transparent. This changes
		// the field itself, so fromColor must be set again before the next use.
		fromColor.a = 0f;
		while (timePassed < lerpUpwardTime) {
			Vector3 newFrom = from.position;
			newFrom.y = fromPositionY;
			Vector3 newTo = to.position;
			newTo.y = destinationPositionY;
			Vector3 targetpos = Vector3.Lerp(newFrom, newTo, timePassed / lerpUpwardTime);
			transform.position = setZToMe(targetpos);
			label.color = Color.Lerp(toColor, fromColor, timePassed / lerpUpwardTime);
			timePassed += Time.deltaTime;
			yield return null;
		}
		isAnimating = false;
	}
	private Vector3 setZToMe(Vector3 point) {
		point.z = transform.position.z;
		return point;
	}
}
