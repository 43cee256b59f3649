using UnityEngine;

/// <summary>
/// One power-up offered by the in-level shop: its price label and buy button. Buying takes the
/// DNA, drops the power-up at the player for the shop's duration and ends the visit, so the
/// visit's exit button goes too.
/// </summary>
public class PowerupStoreLoader : MonoBehaviour {

	public UIButton button;
	public UILabel priceLabel;
	public GameObject shopRibbon;

	[HideInInspector]
	public bool hasLoadedAPowerup = false;
	[HideInInspector]
	public GameObject powerupPrefabInstance;
	[HideInInspector]
	public PowerupsData.PowerupData myData;

	ShopInLevel.PowerupStoreData storeData;

	public void loadPowerup(ShopInLevel.PowerupStoreData data) {
		storeData = data;
		PowerupsData powerupsData = FindObjectOfType<PowerupsData>();
		myData = (data != null && powerupsData != null) ? powerupsData.getPowerupDataForID((int)data.powerupType) : null;
		hasLoadedAPowerup = myData != null;
		gameObject.SetActive(hasLoadedAPowerup);
		if (hasLoadedAPowerup) {
			priceLabel.text = storeData.price.ToString();
			checkShopRibbon();
		}
	}

	/// <summary>
	/// The ribbon shows when the stash cannot pay the price.
	/// </summary>
	public void checkShopRibbon() {
		if (shopRibbon != null) {
			shopRibbon.SetActive(storeData.price > UserData.Instance.dnaStash);
		}
	}

	public void EnableButtonIfPowerup() {
		button.enabled = hasLoadedAPowerup;
		button.isEnabled = hasLoadedAPowerup;
		gameObject.collider2D.enabled = hasLoadedAPowerup;
	}

	void OnClick() {
		ShopInLevel shop = GetComponentInParent<ShopInLevel>();
		if (!hasLoadedAPowerup || !shop.canPurchasePowerups || storeData.price > UserData.Instance.dnaStash) {
			MasterAudio.PlaySoundAndForget(GlobalStates.sound_cannotclick);
			return;
		}
		UserData.Instance.dnaStash -= storeData.price;
		H.trackDNASpent(myData.type.ToString(), storeData.price);
		CharacterBehaviour character = CharacterBehaviour.instance;
		powerupPrefabInstance = (GameObject)Instantiate(myData.prefab, character.playerCenterTransform.position, Quaternion.identity);
		Powerup powerup = powerupPrefabInstance.GetComponent<Powerup>();
		powerup.isPurchased = true;
		if (storeData.durationSeconds > 0) {
			powerup.duration = storeData.durationSeconds;
		}
		character.levelController.gui.setDNALabelToStash();
		character.levelController.gui.hideStoreSkipButton();
		shop.sayThanks();
		shop.hasPurchasedPowerup = true;
	}
}
