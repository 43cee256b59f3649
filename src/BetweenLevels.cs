using UnityEngine;
using System.Collections;

public class BetweenLevels : MonoBehaviour {

	public static string loadThisLevel = null;

	// Use this for initialization
	IEnumerator Start () {
		// loadThisLevel must be set before this scene loads.
		LoadingUI.Instance.showLargeLoadingWindow();
		yield return new WaitForSeconds(0.1f); // APP LOVIN HACK: We need a delay, otherwise a sometimes fails to play.
		Application.LoadLevelAsync(loadThisLevel);
	}

}
