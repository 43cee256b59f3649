// Stand-in for Anti-Cheat Toolkit's ObscuredPrefs: the same calls as PlayerPrefs, stored through PlayerPrefs, nothing encoded.
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes {
	public static class ObscuredPrefs {
		public static int GetInt(string key, int defaultValue = 0) => PlayerPrefs.GetInt(key, defaultValue);

		public static void SetInt(string key, int value) => PlayerPrefs.SetInt(key, value);

		public static string GetString(string key, string defaultValue = "") => PlayerPrefs.GetString(key, defaultValue);

		public static void SetString(string key, string value) => PlayerPrefs.SetString(key, value);

		/// <summary>Kept as the int 1 or 0.</summary>
		public static bool GetBool(string key, bool defaultValue = false) => PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0;

		public static void SetBool(string key, bool value) => PlayerPrefs.SetInt(key, value ? 1 : 0);

		public static void DeleteKey(string key) => PlayerPrefs.DeleteKey(key);

		public static void DeleteAll() => PlayerPrefs.DeleteAll();

		public static void Save() => PlayerPrefs.Save();
	}
}
