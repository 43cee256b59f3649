using UnityEngine;

/// <summary>
/// The map scene's controller. Its statics are set by the level scene and read on the map to
/// show what the last run gained.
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
}
