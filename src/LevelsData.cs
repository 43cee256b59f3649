/// <summary>
/// The JSON form of all levels, as bundled in Resources/levelsdata.json and cached in the prefs.
/// </summary>
[System.Serializable]
public class LevelsData {

	public DRANERIXLevel[] levels;
	public DRANERIXLevel[] specialLevels;

	public LevelsData() {
	}

	public LevelsData(LevelsManager levelsManager) {
		levels = LevelsManager.levels;
		specialLevels = LevelsManager.specialLevels;
	}

	/// <summary>
	/// Rebuilds what JSON does not hold: colours, level parts and the counts taken from the parts.
	/// </summary>
	public void fixAfterLoadedFromCache() {
		foreach (DRANERIXLevel level in levels) {
			fixLevel(level);
		}
		foreach (DRANERIXLevel level in specialLevels) {
			fixLevel(level);
		}
	}

	void fixLevel(DRANERIXLevel level) {
		level.fixAfterLoadedFromCache();
		level.isSpecialLevel = level.levelNumber >= 10000;
		level.calculateNumberOfPotions();
	}
}
