/// <summary>
/// One placed part of a level, parsed from a level-part string by
/// DRANERIXLevel.setLevelpartsFromParse: the prefab it uses, the gap after it, its height offset,
/// whether it is a checkpoint and the collectables on its placeholders.
/// </summary>
[System.Serializable]
public class LevelPart {

	public string prefabEnding;
	public int tier;
	public int part;
	public int distanceAfter;
	public int yOffset;
	public bool isCheckpoint;
	public CollectableType[] collectables;

	public enum CollectableType {
		Empty,
		NinjaCoin,
		PotionFloating,
		PotionSolid,
		DNAFloating,
		DNASolid,
		GoldKey,
		SilverKey,
		AcidShield,
		LighnShield,
		FireShield,
		SlowTime,
		InfJumps,
		FastRun,
		ExtraHeart,
		ItemMagnet,
		DamageShield,
		ThrowingStars
	}
}
