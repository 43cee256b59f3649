/*
 * Shows sliding banners over the level: the distance left and one-off messages such as a
 * checkpoint. showStartMetersLeft shows the starting distance. When that animation ends,
 * hasStarted is set, and Update then begins showing periodic distance banners. reset turns the
 * periodic banners off until the next start banner finishes.
 */
using UnityEngine;
using System.Collections;

public class DistanceLeftController : MonoBehaviour {

	public UILabel distanceLeftTextLabel;
	public UILabel distanceLeftNumberLabel;
	public UILabel checkpointLabel;
	/// <summary>
	/// Subtracted from levelController.metersLeft before the interval test and in the number shown.
	/// </summary>
	public int distanceOffset = 15;

	public UIWidget leftAnchor;
	public UIWidget centerAnchor;
	public UIWidget rightAnchor;
	public UIWidget leftAnchorLower;
	public UIWidget centerAnchorLower;
	public UIWidget rightAnchorLower;
	public float moveInTimeLower;
	public float moveInTime;
	/// <summary>
	/// Minimum seconds since level load between two periodic banners.
	/// </summary>
	public float secondsBetweenMin = 10f;
	public int metersInterval;
	public LevelController levelController;
	/// <summary>
	/// Set only at the end of animateMetersLeft, so periodic banners wait for the first banner to
	/// finish.
	/// </summary>
	private bool hasStarted = false;
	private bool isAnimating = false;
	private float lastTimeShown = 0f;

	void Update () {
		if (hasStarted) {
			if (Settings.@get().SPAWN_ITEMS) {
				if (!isAnimating) {
					// Clamped at zero. A banner shows when it is a nonzero multiple of metersInterval, e.g.
					// 215 left, offset 15, interval 100 gives 200, and not within
					// secondsBetweenMin of the last one.
					int metersLeftPastOffset = levelController.metersLeft - distanceOffset;
					metersLeftPastOffset = Mathf.Clamp(metersLeftPastOffset, 0, 99999999);
					if (metersLeftPastOffset != 0 && (metersLeftPastOffset % metersInterval == 0)) {
						// The value can stay on a multiple for several frames. This time gap, with
						// isAnimating, keeps it to one banner.
						if (Time.timeSinceLevelLoad - lastTimeShown > secondsBetweenMin) {
							lastTimeShown = Time.timeSinceLevelLoad;
							StartCoroutine(animateMetersLeft(levelController.metersLeft - distanceOffset));
						}
					}
				}
			}
		}
	}


	public void showStartMetersLeft() {
		StartCoroutine(animateMetersLeft(levelController.metersLeft));
	}

	/// <summary>
	/// The label slides from the lower right anchor to the centre, holds for 1.5 s, then slides to
	/// the lower left. It uses moveInTimeLower for both moves. isAnimating blocks Update until it
	/// is done.
	/// </summary>
	private IEnumerator animateMetersLeft(int metersLeft) {
		isAnimating = true;
		distanceLeftNumberLabel.gameObject.SetActive(true);
		distanceLeftNumberLabel.transform.position = rightAnchorLower.transform.position;
		distanceLeftNumberLabel.text = GlobalStates.distanceLeftString + metersLeft.ToString();
		yield return StartCoroutine(H.SmoothMoveToVectorRoutine(distanceLeftNumberLabel.transform, centerAnchorLower.transform.position, moveInTimeLower));
		yield return new WaitForSeconds(1.5f);
		yield return StartCoroutine(H.SmoothMoveToVectorRoutine(distanceLeftNumberLabel.transform, leftAnchorLower.transform.position, moveInTimeLower));
		distanceLeftNumberLabel.gameObject.SetActive(false);
		yield return null;
		hasStarted = true;
		isAnimating = false;
	}

	public void reset() {
		hasStarted = false;
	}

	public void showCheckpointMessage() {
		StartCoroutine(animateMessage(GlobalStates.CHECKPOINTString));
	}

	public void showMessage(string message) {
		StartCoroutine(animateMessage(message));
	}

	/// <summary>
	/// Slides in over moveInTimeLower and out over moveInTime, with a 1 s pause after each move.
	/// Nothing stops two messages from running on the same label at once.
	/// </summary>
	private IEnumerator animateMessage(string message) {
		checkpointLabel.gameObject.SetActive(true);
		checkpointLabel.text = message;
		checkpointLabel.transform.position = rightAnchor.transform.position;
		yield return StartCoroutine(H.SmoothMoveToVectorRoutine(checkpointLabel.transform, centerAnchor.transform.position, moveInTimeLower));
		yield return new WaitForSeconds(1f);
		yield return StartCoroutine(H.SmoothMoveToVectorRoutine(checkpointLabel.transform, leftAnchor.transform.position, moveInTime));
		yield return new WaitForSeconds(1f);
		checkpointLabel.gameObject.SetActive(false);
	}
}
