using System.Collections;
using UnityEngine;

/// <summary>
/// The DNA power shop window: it shows the player's DNA stash and the DNA packs sold through the
/// app store, and stays open until the player closes it, after which the caller goes on where the
/// shop was opened from.
/// </summary>
public class ShopController : MonoBehaviour {

	[System.Serializable]
	public class DNAPack {
		public string productId;
		public int dna;
		public string price;
		public UILabel dnaLabel;
		public UILabel priceLabel;
		public UIButton buyButton;
	}

	public GameObject window;
	public UILabel dnaStashLabel;
	public DNAPack[] packs;
	public SimpleDialogsController dialogController;

	void Start() {
		foreach (DNAPack pack in packs) {
			pack.dnaLabel.text = pack.dna + " DNA";
			pack.priceLabel.text = pack.price;
			EventDelegate.Set(pack.buyButton.onClick, () => buyPack(pack));
		}
	}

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
	/// The store answers whether the pack was paid; only a paid pack adds its DNA.
	/// </summary>
	private void buyPack(DNAPack pack) {
		StoreBilling.purchaseProduct(pack.productId, paid => {
			if (paid) {
				addPackToStash(pack);
			} else {
				StartCoroutine(dialogController.tellPlayer("The purchase was not completed. No DNA was added."));
			}
		});
	}

	private void addPackToStash(DNAPack pack) {
		UserData.Instance.dnaStash += pack.dna;
		dnaStashLabel.text = UserData.Instance.dnaStash.ToString();
		StartCoroutine(UserData.Instance.saveUserDataToServer());
	}

	/// <summary>
	/// Asks the store for what this account bought before and gives back the packs it reports.
	/// </summary>
	public IEnumerator restorePurchasesClickedFromSettings() {
		StoreBilling.restorePurchases(productIds => {
			foreach (string productId in productIds) {
				DNAPack pack = System.Array.Find(packs, p => p.productId == productId);
				if (pack != null) {
					addPackToStash(pack);
				}
			}
		});
		yield break;
	}
}
