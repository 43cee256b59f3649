using UnityEngine;

/// <summary>
/// The star row under a map level: one star for each star a level can give, the earned ones lit.
/// </summary>
public class StarHolder : MonoBehaviour {

	public GameObject[] stars;

	public void hideStarHolder() {
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Shows the row with its first starsCompleted stars lit.
	/// </summary>
	public void setStarsCompleted(int starsCompleted) {
		gameObject.SetActive(true);
		for (int i = 0; i < stars.Length; i++) {
			stars[i].SetActive(i < starsCompleted);
		}
	}
}
