/*
 * When the player enters the area, vibrates and shows the GUI tutorial for the ability, at most
 * twice per component and at least one second apart, with the first timed from level load.
 */
using UnityEngine;

public class AbilityLevelBehaviour : InArea {
	public Ability ability;

	private float timeForLastCollision = 0;

	private int shownTimes = 0;
	private float timeout = 1f;
	private int maxTimesToShow = 2;

	public override void enterArea() {
		if (ability == null) {
			Debug.LogWarning("Du måste ange en ability på AbilityPopupInLevel skriptet.");
		} else if (Time.timeSinceLevelLoad - timeForLastCollision > timeout && shownTimes < maxTimesToShow) {
			shownTimes++;
			timeForLastCollision = Time.timeSinceLevelLoad;
			H.vibrate();
			characterBehaviour.levelController.gui.showTutorialForAbility(ability);
		}
	}
}
