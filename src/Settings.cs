using UnityEngine;

/// <summary>
/// The player's settings, kept in the plain prefs, and the level scene's spawn switch.
/// </summary>
public class Settings {

	private static Settings instance;

	public string SETTING_MUSIC_STRING = "settingMusic";
	public string SETTING_VIBRATION_STRING = "settingVibration";

	public bool SETTING_MUSIC;
	public bool SETTING_VIBRATION;

	/// <summary>
	/// While true the level scene switches on the level parts that come near the camera.
	/// </summary>
	public bool SPAWN_ITEMS = false;

	public static Settings get() {
		if (instance == null) {
			instance = new Settings();
		}
		return instance;
	}

	private Settings() {
		SETTING_MUSIC = loadBoolNormal(SETTING_MUSIC_STRING, true);
		SETTING_VIBRATION = loadBoolNormal(SETTING_VIBRATION_STRING, true);
	}

	/// <summary>
	/// Saves in the plain prefs, not the obscured ones.
	/// </summary>
	public void saveBoolNormal(string key, bool value) {
		PlayerPrefs.SetInt(key, value ? 1 : 0);
		PlayerPrefs.Save();
	}

	public bool loadBoolNormal(string key, bool defaultValue) {
		return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
	}
}
