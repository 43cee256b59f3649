using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Carries the level chosen on the map (or by the intro) into the level scene. Setting the number
/// looks the level up among the loaded levels.
/// </summary>
public class MapBridge {

	private static MapBridge instance;

	private ObscuredInt levelNumber;

	public DRANERIXLevel currentLevel;

	public static MapBridge get() {
		if (instance == null) {
			instance = new MapBridge();
		}
		return instance;
	}

	public ObscuredInt currentLevelNumber {
		get {
			return levelNumber;
		}
		set {
			levelNumber = value;
			currentLevel = LevelsManager.getLevelForArgs(value);
		}
	}

	public DRANERIXLevel getCurrentLevel() {
		return currentLevel;
	}
}
