/*
 * Plays a "can click" sound when an enabled UIButton is clicked and a "cannot click" sound when it
 * is disabled. Nothing plays if this component is disabled.
 */
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class ButtonClickSounds : MonoBehaviour {

	private UIButton button;

	void Awake() {
		button = GetComponent<UIButton>();
	}

	private void OnClick() {
		if (enabled && button.isEnabled) {
			// Each sound plays only if its MasterAudio group exists, so a missing group stays
			// silent instead of failing.
			if (MasterAudio.SoundGroupExists(GlobalStates.sound_canclick)) {
				MasterAudio.PlaySoundAndForget(GlobalStates.sound_canclick);

			}
		} else if (enabled && (!button.isEnabled)) {
			if (MasterAudio.SoundGroupExists(GlobalStates.sound_cannotclick)) {
				MasterAudio.PlaySoundAndForget(GlobalStates.sound_cannotclick);
			}
		}
	}
}
