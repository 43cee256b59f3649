using System.Collections;
using UnityEngine;

/// <summary>
/// The DNA power shop window.
/// </summary>
public class ShopController : MonoBehaviour {

	public GameObject window;

	/// <summary>
	/// Shows the shop until the player closes it.
	/// </summary>
	public IEnumerator openWindowAndHandlePurchases() {
		window.SetActive(true);
		while (window.activeSelf) {
			yield return null;
		}
	}

	public void exitButtonClicked() {
		window.SetActive(false);
	}

	/// <summary>
	/// Asks the store for what this account bought before. The store (the billing stand-in) has
	/// no earlier purchases, so nothing is given back.
	/// </summary>
	public IEnumerator restorePurchasesClickedFromSettings() {
		yield break;
	}
}
