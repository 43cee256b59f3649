using UnityEngine;

/// <summary>
/// One slot of the start power-ups panel: the power-up's icon and the label of its buy button.
/// A slot with no power-up is hidden.
/// </summary>
public class PowerupGUILoader : MonoBehaviour {

	[HideInInspector]
	public PowerupsData.PowerupData data;

	public UI2DSprite icon;
	public UILabel buttonLabel;
	public UIButton button;

	public void loadPowerup(PowerupsData.PowerupData powerupData, string buttonLabelText) {
		data = powerupData;
		gameObject.SetActive(true);
		icon.sprite2D = powerupData.sprite;
		buttonLabel.text = buttonLabelText;
		button.isEnabled = true;
	}

	public void loadPowerupEmpty() {
		data = null;
		buttonLabel.text = "";
		button.isEnabled = false;
		gameObject.SetActive(false);
	}
}
