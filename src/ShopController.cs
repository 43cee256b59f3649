using System.Collections;
using UnityEngine;

/// <summary>
/// The DNA power shop window: it shows the player's DNA stash and stays open until the player
/// closes it, after which the caller goes on where the shop was opened from.
/// </summary>
public class ShopController : MonoBehaviour {

	public GameObject window;
	public UILabel dnaStashLabel;

	/// <summary>
	/// Shows the shop until the player closes it.
	/// </summary>
	public IEnumerator openWindowAndHandlePurchases() {
		dnaStashLabel.text = UserData.Instance.dnaStash.ToString();
		window.SetActive(true);
		while (window.activeSelf) {
			yield return null;
		}
	}

	public void exitButtonClicked() {
		window.SetActive(false);
	}

	/// <summary>
	/// Asks the store for what this account bought before. Nothing is sold for money here, so
	/// there is nothing to give back.
	/// </summary>
	public IEnumerator restorePurchasesClickedFromSettings() {
		yield break;
	}
}
