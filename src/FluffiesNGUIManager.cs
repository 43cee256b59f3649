using System.Collections;
using UnityEngine;

/// <summary>
/// The fluffies of a level in the level start window: one picture for each fluffy the level has
/// to save, the ones the player has saved in colour, and the count of saved ones.
/// </summary>
public class FluffiesNGUIManager : MonoBehaviour {

	public UI2DSprite[] fluffySprites;
	public UILabel savedLabel;

	/// <summary>
	/// The first saved fluffies of fluffiesToSave are the ones saved, as the user data counts
	/// them. Loads one picture a frame.
	/// </summary>
	public IEnumerator loadFluffies(DRANERIXLevel level) {
		int saved = UserData.Instance.getSavesFluffiesForLevel(level.levelNumber);
		savedLabel.text = saved + "/" + level.fluffiesToSave.Length;
		for (int i = 0; i < fluffySprites.Length; i++) {
			fluffySprites[i].enabled = i < level.fluffiesToSave.Length;
			if (fluffySprites[i].enabled) {
				fluffySprites[i].sprite2D = Resources.Load<Sprite>("Fluffies/Fluffy" + level.fluffiesToSave[i]);
				fluffySprites[i].color = i < saved ? Color.white : Color.black;
				yield return null;
			}
		}
	}

	public void hideFluffies() {
		gameObject.SetActive(false);
	}

	public void showFluffies() {
		gameObject.SetActive(true);
	}
}
