using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The map scene's controller. It fills the map's levels from the loaded levels and the player's
/// results and shows the totals. Its statics are set by the level scene and read on the map to
/// animate what the last run gained.
/// </summary>
public class MapController : MonoBehaviour {

	public static bool inputDisabled = false;
	public static int lastLevelAttempted = 0;
	public static bool completedLastLevel = false;
	public static bool hasJustUnlockedNewLevel = false;
	public static bool justGainedSilverKey = false;
	public static int justGainedNumberOfStars = 0;
	public static int justGainedNumberOfFluffies = 0;
	public static Level completedLevelToAnimate;
	public static Level unlockedLevelToAnimate;

	public LevelMapGUI levelMapGUI;
	public SimpleDialogsController dialogController;
	public MapCharacaterController mapCharacter;
	public Camera2DPan camera2d;
	public MapPart[] mapParts;
	public BackyardController backyardController;

	[HideInInspector]
	public List<Level> loadedGUILevels = new List<Level>();
	[HideInInspector]
	public List<Level> loadedSpecialLevels = new List<Level>();

	IEnumerator Start() {
		// Without loaded data FirstRunningScriptMapScene goes back to the loading scene.
		if (!Tools.hasLoadedDataFromParseFirstTime) {
			yield break;
		}
		inputDisabled = true;
		fillLevels();

		// The totals start without what the last run gained; the animations below add it.
		UserData.Instance.calculateTotalFluffiesAndStars();
		levelMapGUI.maxStars = 3 * (loadedGUILevels.Count + loadedSpecialLevels.Count);
		levelMapGUI.maxFluffies = loadedGUILevels.Concat(loadedSpecialLevels).Sum(l => l.mnrLevel.fluffiesToSave.Length);
		levelMapGUI.setTotalStarsTo(UserData.Instance.totalStars - justGainedNumberOfStars);
		levelMapGUI.setTotalFluffiesTo(UserData.Instance.totalFluffies - justGainedNumberOfFluffies);
		levelMapGUI.setSilverKeysNoTween(UserData.Instance.silverKeysAmount - (justGainedSilverKey ? 1 : 0));

		// The backyard shows every fluffy saved so far.
		UserData.Instance.calculateFluffyDictionary();
		backyardController.loadFluffies();

		// The character and the camera start at the last level played.
		int lastPlayed = lastLevelAttempted > 0 ? lastLevelAttempted : (int)UserData.Instance.lastCompletedLevel;
		Level lastPlayedLevel = loadedGUILevels.Concat(loadedSpecialLevels).FirstOrDefault(l => l.mnrLevel.levelNumber == lastPlayed);
		if (lastPlayedLevel == null) {
			lastPlayedLevel = loadedGUILevels[0];
		}
		mapCharacter.moveToLevel(lastPlayedLevel);
		camera2d.transform.position = new Vector3(lastPlayedLevel.transform.position.x, lastPlayedLevel.transform.position.y, camera2d.transform.position.z);

		LoadingUI.Instance.hideLoadingWindow();
		LoadingUI.Instance.fadeController.fadeToGameNoCR();
		if (Settings.get().SETTING_MUSIC) {
			MasterAudio.PlaySoundAndForget("KartanSorgsenMusikComb");
		}
		StartCoroutine(placeFBFriendsOnMap());

		yield return StartCoroutine(animateLastRun(lastPlayedLevel));
		completedLastLevel = hasJustUnlockedNewLevel = justGainedSilverKey = false;
		justGainedNumberOfStars = justGainedNumberOfFluffies = 0;
		completedLevelToAnimate = unlockedLevelToAnimate = null;
		inputDisabled = false;
		showTutorialOnce();
	}

	/// <summary>
	/// The backyard tutorial shows the first time the player has saved a fluffy, the castle
	/// tutorial the first time a castle can be unlocked; each only once, and one a visit.
	/// </summary>
	void showTutorialOnce() {
		Level castle = loadedSpecialLevels.FirstOrDefault(l => l.levelState == Level.LevelState.Unlocked);
		if (UserData.Instance.totalFluffies > 0 && !ObscuredPrefs.GetBool(GlobalStates.hasSeenFluffyTutorial)) {
			ObscuredPrefs.SetBool(GlobalStates.hasSeenFluffyTutorial, true);
			levelMapGUI.showBackyardTutorial();
		} else if (castle != null && !ObscuredPrefs.GetBool(GlobalStates.hasSeenCastleTutorial)) {
			ObscuredPrefs.SetBool(GlobalStates.hasSeenCastleTutorial, true);
			levelMapGUI.showCastleTutorial(castle);
		}
		ObscuredPrefs.Save();
	}

	/// <summary>
	/// Gives the map's levels, part by part, the loaded levels in order; a part's special level
	/// is reached once the part's last level is completed. Level objects without a loaded level
	/// are hidden.
	/// </summary>
	void fillLevels() {
		int normal = 0, special = 0, lastNormalNumber = 0;
		foreach (MapPart part in mapParts) {
			foreach (Level level in part.levels) {
				if (normal < LevelsManager.levels.Length) {
					lastNormalNumber = LevelsManager.levels[normal++].levelNumber;
					initGUILevel(level, lastNormalNumber, lastNormalNumber - 1);
					level.checkForSilverKey();
					loadedGUILevels.Add(level);
				} else {
					level.gameObject.SetActive(false);
				}
			}
			if (part.specialLevel != null && special < LevelsManager.specialLevels.Length) {
				part.specialLevel.specialLevelUnlocksAfterLevel = lastNormalNumber;
				initGUILevel(part.specialLevel, LevelsManager.specialLevels[special++].levelNumber, lastNormalNumber);
				loadedSpecialLevels.Add(part.specialLevel);
			} else if (part.specialLevel != null) {
				part.specialLevel.gameObject.SetActive(false);
			}
			camera2d.mapPartAdded(part);
		}
	}

	/// <summary>
	/// A level with a completed result is completed; a special level with a result is paid for
	/// and playable; otherwise a level is unlocked once the level it follows is completed.
	/// </summary>
	void initGUILevel(Level level, int number, int unlocksAfterLevel) {
		LevelResult result = UserData.Instance.getLevelResult(number);
		Level.LevelState state = Level.LevelState.Locked;
		if (result != null && result.completed) {
			state = Level.LevelState.Completed;
		} else if (result != null && number >= 10000) {
			state = Level.LevelState.Playable;
		} else if (UserData.Instance.levelsCompleted >= unlocksAfterLevel) {
			state = Level.LevelState.Unlocked;
		}
		level.initLevel(number, state, result != null ? result.levelStars : 0);
		level.mnrLevel.pointsToThisGUILevel = pathTo(level);
	}

	/// <summary>
	/// The points of the path that leads to a level: the children of its "Path" object, if it has
	/// one, and the level itself.
	/// </summary>
	List<Vector3> pathTo(Level level) {
		List<Vector3> points = new List<Vector3>();
		Transform path = level.transform.Find("Path");
		if (path != null) {
			foreach (Transform point in path) {
				points.Add(point.position);
			}
		}
		points.Add(level.transform.position);
		return points;
	}

	/// <summary>
	/// The completed level gets its stars (each added to the total as it lands), the totals count
	/// up what else was gained, the silver key flies to the key counter, and the character walks
	/// to the level just unlocked.
	/// </summary>
	IEnumerator animateLastRun(Level lastPlayed) {
		yield return new WaitForSeconds(0.5f);
		int starsToCount = justGainedNumberOfStars;
		if (completedLevelToAnimate != null) {
			yield return StartCoroutine(completedLevelToAnimate.setCompletedWithAnimation());
			// The animation ends in the completed look.
			completedLevelToAnimate.setCompleted();
			if (!completedLevelToAnimate.isSpecialLevel) {
				starsToCount = 0;
			}
		}
		for (int i = 0; i < starsToCount; i++) {
			levelMapGUI.incrementTotalStars();
			yield return new WaitForSeconds(0.2f);
		}
		for (int i = 0; i < justGainedNumberOfFluffies; i++) {
			levelMapGUI.incrementTotalFluffies();
			yield return new WaitForSeconds(0.2f);
		}
		yield return StartCoroutine(levelMapGUI.animateSilverKeyGained(lastPlayed.transform.position));
		if (unlockedLevelToAnimate != null) {
			yield return StartCoroutine(mapCharacter.animateToNextLevel(unlockedLevelToAnimate));
			yield return StartCoroutine(unlockedLevelToAnimate.setUnlockedWithAnimation());
		}
	}

	public void showLoadingWindowSmall(string message) {
		LoadingUI.Instance.showLoadingWindow(message);
	}

	public void hideLoadingWindow() {
		LoadingUI.Instance.hideLoadingWindow();
	}

	/// <summary>
	/// Puts each Facebook friend who plays on the last level they completed (on the first level
	/// when they have completed none).
	/// </summary>
	public IEnumerator placeFBFriendsOnMap() {
		foreach (FacebookFriend friend in UserData.Instance.facebookFriendsThatPlayMNR) {
			// A frame first, so that the levels have started and found their picture slots.
			yield return null;
			if (friend.facebookID != UserData.Instance.facebookID) {
				loadedGUILevels[Mathf.Clamp(friend.levelsCompleted - 1, 0, loadedGUILevels.Count - 1)].placeFBFriendOnGUI(friend);
			}
		}
	}
}
