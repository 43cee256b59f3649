/*
 * Holds one level's settings and converts them between three forms: a Parse object, a JSON-cached
 * copy, and runtime LevelPart objects. initFromParseLevel reads the fields from a ParseObject and
 * rebuilds the colours from four-float arrays. It also parses the compact level-part strings
 * through setLevelpartsFromParse, then derives the potion and key flags with
 * calculateNumberOfPotions. After a load from the JSON cache, the Color and LevelPart fields are
 * skipped, so fixAfterLoadedFromCache must run to rebuild them from the stored arrays and
 * levelPartsRaw. fillNewParseLevel and fillExistingParseLevel write the fields back, re-encoding
 * the parts with getLevelpartsStringArrayForParse.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;

[System.Serializable]
public class DRANERIXLevel
{
	/// <summary>
	/// Encoded part strings. setLevelpartsFromParse turns them into levelParts, and
	/// fixAfterLoadedFromCache needs this field to survive serialization to rebuild the parts.
	/// </summary>
	public string[] levelPartsRaw;
	
	public int levelNumber;
	public int distanceGoal;
	public string levelName;

	public int silverKeysReq;

	public int minDistanceBetweenObstacles;

	/// <summary>
	/// RGBA components in the order r, g, b, a. This array is what survives JSON caching, since the
	/// serializer ignores the Color field beside it. It needs at least four entries wherever it is
	/// turned into a Color.
	/// </summary>
	public float[] _shaderColorForAreaArray;
	[JsonIgnoreAttribute]
	public Color shaderColorForArea;
	public float shaderShiftForArea;

	/// <summary>
	/// Same RGBA float form as _shaderColorForAreaArray, backing lightColor.
	/// </summary>
	public float[] _lightColorArray;
	[JsonIgnoreAttribute]
	public Color lightColor;
	public float lightIntensity;

	/// <summary>
	/// Runtime form of levelPartsRaw. setLevelpartsFromParse leaves it null when it gets a null or
	/// empty array.
	/// </summary>
	[JsonIgnoreAttribute]
	public LevelPart[] levelParts;

	public PowerupEnum[] powerUpsStart;

	public int[] fluffiesToSave;
	public int[] fluffiesToSavePotionsReq;

	public int dnaMinimum;
	public int dnaMaximum;

	public float dropChanceGoldKey = 0f;
	public int dnaInChest = 0;

	/// <summary>
	/// Derived by calculateNumberOfPotions from the parts' collectables rather than loaded.
	/// </summary>
	[HideInInspector] public bool hasGoldKey;
	[HideInInspector] public bool hasSilverKey;

	[HideInInspector] public int numberOfPotions;

	/// <summary>
	/// Set in initFromParseLevel to true when levelNumber is 10000 or more.
	/// </summary>
	[HideInInspector] public bool isSpecialLevel;

	/// <summary>
	/// Excluded from JSON and replaced by an empty list on both load paths.
	/// </summary>
	[HideInInspector, JsonIgnoreAttribute]
	public List<Vector3> pointsToThisGUILevel;

	public DRANERIXLevel() {}

	public void initCurrentLevel() {
		
	}

	/// <summary>
	/// Call this after the object is restored from the JSON cache, because the Color fields and
	/// levelParts are JSON-ignored and are not filled. A null array only logs a warning and leaves
	/// that colour as it was; pointsToThisGUILevel is always reset to empty.
	/// </summary>
	public void fixAfterLoadedFromCache()
	{
		if (_shaderColorForAreaArray == null) {
			Debug.LogWarning("_shaderColorForAreaArray is null");
		}
		else
		{
			shaderColorForArea = new Color(_shaderColorForAreaArray[0], _shaderColorForAreaArray[1], _shaderColorForAreaArray[2], _shaderColorForAreaArray[3]);
		}

		if (_lightColorArray == null) {
			Debug.LogWarning("_lightColorArray is null");
		}
		else {
			lightColor = new Color(_lightColorArray[0], _lightColorArray[1], _lightColorArray[2], _lightColorArray[3]);
		}

		pointsToThisGUILevel = new List<Vector3>();

		// A null or empty levelPartsRaw leaves levelParts null.
		setLevelpartsFromParse(levelPartsRaw);
	}

	
	/// <summary>
	/// Encodes each part as prefabEnding, then "-distance" when distanceAfter is above zero, "*yOffset"
	/// when yOffset is not zero, "c1" for a checkpoint, then "x" and the collectable codes joined by
	/// "_", as setLevelpartsFromParse reads them. Example: distance 12 with a coin and a floating
	/// potion gives "...-12xNC_PTF".
	/// </summary>
	string[] getLevelpartsStringArrayForParse() {

		string[] partsToRet = new string[levelParts.Length];
		for (int i = 0; i < levelParts.Length; i++) {
			string partString = string.Empty;

			LevelPart levelPart = levelParts[i];

			partString += levelPart.prefabEnding;
						
			//distance
			if (levelPart.distanceAfter > 0) {
				partString = partString + "-" + levelPart.distanceAfter;
			}

			//yoffset
			if (levelPart.yOffset != 0) {
				partString = partString + "*" + levelPart.yOffset;
			}

			//checkpoint
			if (levelPart.isCheckpoint) {
				partString += "c1";
			}

			//collectables
			if (levelPart.collectables != null && levelPart.collectables.Count() > 0) {
				partString += "x";
			}
			if (levelPart.collectables != null) {
			// Each code is followed by '_', and a type not listed here adds only the separator.
			// Codes PU1 to PU10 match the PowerupEnum numbers.
			foreach (LevelPart.CollectableType cType in levelPart.collectables) {
				if (cType.Equals(LevelPart.CollectableType.NinjaCoin)) {
					partString += "NC";
				}
				else if (cType.Equals(LevelPart.CollectableType.PotionFloating)) {
					partString += "PTF";
				}
				else if (cType.Equals(LevelPart.CollectableType.PotionSolid)) {
					partString += "PTS";
				}
				else if (cType.Equals(LevelPart.CollectableType.DNAFloating)) {
					partString += "DNF";
				}
				else if (cType.Equals(LevelPart.CollectableType.DNASolid)) {
					partString += "DNS";
				}
				else if (cType.Equals(LevelPart.CollectableType.GoldKey)) {
					partString += "GK";
				}
				else if (cType.Equals(LevelPart.CollectableType.SilverKey)) {
					partString += "SK";
				}
				else if (cType.Equals(LevelPart.CollectableType.Empty)) {
					partString += "EM";
				}
				else if (cType.Equals(LevelPart.CollectableType.AcidShield)) {
					partString += "PU1";
				}
				else if (cType.Equals(LevelPart.CollectableType.LighnShield)) {
					partString += "PU2";
				}
				else if (cType.Equals(LevelPart.CollectableType.FireShield)) {
					partString += "PU3";
				}
				else if (cType.Equals(LevelPart.CollectableType.SlowTime)) {
					partString += "PU4";
				}
				else if (cType.Equals(LevelPart.CollectableType.InfJumps)) {
					partString += "PU5";
				}
				else if (cType.Equals(LevelPart.CollectableType.FastRun)) {
					partString += "PU6";
				}
				else if (cType.Equals(LevelPart.CollectableType.ExtraHeart)) {
					partString += "PU7";
				}
				else if (cType.Equals(LevelPart.CollectableType.ItemMagnet)) {
					partString += "PU8";
				}
				else if (cType.Equals(LevelPart.CollectableType.DamageShield)) {
					partString += "PU9";
				}
				else if (cType.Equals(LevelPart.CollectableType.ThrowingStars)) {
					partString += "PU10";
				}
				partString += "_";
			}
			}
			// Drops the separator after the last collectable, e.g. 'xNC_PTF_' becomes 'xNC_PTF'.
			if (partString.EndsWith("_")) {
				partString = partString.Substring(0, partString.LastIndexOf("_"));
			}

			partsToRet[i] = partString;
		}

		return partsToRet;
	}

	/// <summary>
	/// Writes every field unconditionally, so powerUpsStart must be non-null for the Cast call.
	/// Colours go out as four-float RGBA arrays, the form initFromParseLevel reads back.
	/// </summary>
	public void fillNewParseLevel(Parse.ParseObject parseLevel) {
		parseLevel["levelNumber"] = levelNumber;
		parseLevel["distanceGoal"] = distanceGoal;
		parseLevel["minDistanceBetweenObstacles"] = minDistanceBetweenObstacles;
		parseLevel["shaderColorForArea"] = new float[]{ shaderColorForArea.r, shaderColorForArea.g, shaderColorForArea.b, shaderColorForArea.a };
		parseLevel["shaderShiftForArea"] = shaderShiftForArea;
		parseLevel["lightColor"] = new float[]{ lightColor.r, lightColor.g, lightColor.b, lightColor.a };
		parseLevel["lightIntensity"] = lightIntensity;
		parseLevel["levelParts"] = getLevelpartsStringArrayForParse();
		parseLevel["powerUpsStart"] = powerUpsStart.Cast<int>().ToArray();
		parseLevel["fluffiesToSave"] = fluffiesToSave;
		parseLevel["fluffiesToSavePotionsReq"] = fluffiesToSavePotionsReq;
		parseLevel["dnaMinimum"] = dnaMinimum;
		parseLevel["dnaMaximum"] = dnaMaximum;

		parseLevel["dropChanceGoldKey"] = dropChanceGoldKey;
		parseLevel["dnaInChest"] = dnaInChest;
	}

	/// <summary>
	/// Differs from fillNewParseLevel in that the optional fields are written only when non-empty
	/// or above zero, so the object keeps its existing value when the local one is empty or zero.
	/// For example, dnaMinimum 0 leaves the stored dnaMinimum unchanged.
	/// </summary>
	public void fillExistingParseLevel(Parse.ParseObject parseLevel) {
		parseLevel["levelNumber"] = levelNumber;
		parseLevel["distanceGoal"] = distanceGoal;
		parseLevel["minDistanceBetweenObstacles"] = minDistanceBetweenObstacles;
		parseLevel["shaderColorForArea"] = new float[]{ shaderColorForArea.r, shaderColorForArea.g, shaderColorForArea.b, shaderColorForArea.a };
		parseLevel["shaderShiftForArea"] = shaderShiftForArea;
		parseLevel["lightColor"] = new float[]{ lightColor.r, lightColor.g, lightColor.b, lightColor.a };
		parseLevel["lightIntensity"] = lightIntensity;
		parseLevel["levelParts"] = getLevelpartsStringArrayForParse();
		if (powerUpsStart != null && powerUpsStart.Length > 0) {
			parseLevel["powerUpsStart"] = powerUpsStart.Cast<int>().ToArray();
		}
		if (fluffiesToSave != null && fluffiesToSave.Length > 0) {	
			parseLevel["fluffiesToSave"] = fluffiesToSave;
		}
		if (fluffiesToSavePotionsReq != null && fluffiesToSavePotionsReq.Length > 0) {
			parseLevel["fluffiesToSavePotionsReq"] = fluffiesToSavePotionsReq;
		}
		if (dnaMinimum > 0) {	
			parseLevel["dnaMinimum"] = dnaMinimum;
		}
		if (dnaMaximum > 0) {	
			parseLevel["dnaMaximum"] = dnaMaximum;
		}

		if (dropChanceGoldKey > 0) {
			parseLevel["dropChanceGoldKey"] = dropChanceGoldKey;
		}
		if (dnaInChest > 0) {
			parseLevel["dnaInChest"] = dnaInChest;
		}
	}

	/// <summary>
	/// Sets only distanceGoal; every other field keeps its current value.
	/// </summary>
	public void fillFakeLevel(int distance) {
		distanceGoal = distance;
	}

	/// <summary>
	/// Builds a level from a ParseObject. Each colour is rebuilt by indexing 0 to 3, so both colour
	/// arrays need at least four floats.
	/// </summary>
	public static DRANERIXLevel initFromParseLevel(Parse.ParseObject parseLevel) {

		DRANERIXLevel levelRet = new DRANERIXLevel();
		levelRet.pointsToThisGUILevel = new List<Vector3>();

		levelRet.levelNumber = H.getParseObjectValue<int>(parseLevel, "levelNumber");
		levelRet.distanceGoal = H.getParseObjectValue<int>(parseLevel, "distanceGoal");
		levelRet.levelName = H.getParseObjectValue<string>(parseLevel, "levelName");
		levelRet.silverKeysReq = H.getParseObjectValue<int>(parseLevel, "silverKeysReq");
		levelRet.minDistanceBetweenObstacles = H.getParseObjectValue<int>(parseLevel, "minDistanceBetweenObstacles");
		levelRet._shaderColorForAreaArray = H.getParseObjectValue<IList<float>>(parseLevel, "shaderColorForArea").ToArray();
		levelRet.shaderColorForArea = new Color(levelRet._shaderColorForAreaArray[0], levelRet._shaderColorForAreaArray[1], levelRet._shaderColorForAreaArray[2], levelRet._shaderColorForAreaArray[3]);
		levelRet.shaderShiftForArea = H.getParseObjectValue<float>(parseLevel, "shaderShiftForArea");
		levelRet._lightColorArray = H.getParseObjectValue<IList<float>>(parseLevel, "lightColor").ToArray();
		levelRet.lightColor = new Color(levelRet._lightColorArray[0], levelRet._lightColorArray[1], levelRet._lightColorArray[2], levelRet._lightColorArray[3]);
		levelRet.lightIntensity = H.getParseObjectValue<float>(parseLevel, "lightIntensity");

		// Kept as raw strings so that fixAfterLoadedFromCache can rebuild levelParts after a JSON
		// round trip.
		levelRet.levelPartsRaw = H.getParseObjectValue<IList<string>>(parseLevel, "levelParts").ToArray();
		levelRet.setLevelpartsFromParse(H.getParseObjectValue<IList<string>>(parseLevel, "levelParts").ToArray());

		// The double cast through object reinterprets the int array as a PowerupEnum array, which
		// the runtime allows because the enum's underlying type is int.
		levelRet.powerUpsStart = (PowerupEnum[])(object)H.getParseObjectValue<IList<int>>(parseLevel, "powerUpsStart").ToArray();
		levelRet.fluffiesToSave = H.getParseObjectValue<IList<int>>(parseLevel, "fluffiesToSave").ToArray();
		levelRet.fluffiesToSavePotionsReq = H.getParseObjectValue<IList<int>>(parseLevel, "fluffiesToSavePotionsReq").ToArray();
		levelRet.dnaMinimum = H.getParseObjectValue<int>(parseLevel, "dnaMinimum");
		levelRet.dnaMaximum = H.getParseObjectValue<int>(parseLevel, "dnaMaximum");

		levelRet.dropChanceGoldKey = H.getParseObjectValue<float>(parseLevel, "dropChanceGoldKey");
		levelRet.dnaInChest = H.getParseObjectValue<int>(parseLevel, "dnaInChest");
		// Example: level 10003 is special, level 9999 is not.
		levelRet.isSpecialLevel = levelRet.levelNumber >= 10000;

		// Relies on levelParts being set above; if it is null, this logs a warning and reports no
		// potions or keys.
		levelRet.calculateNumberOfPotions();
		return levelRet;
	}

	/// <summary>
	/// Recomputes from scratch, since the counters are reset before the scan, so repeated calls
	/// don't accumulate. Example: parts holding {PTF, NC} and {PTS, PTF, SK} give numberOfPotions
	/// 3, hasSilverKey true, hasGoldKey false.
	/// </summary>
	public void calculateNumberOfPotions() {
		if (levelParts == null) {
			Debug.LogWarning("levelParts are NULL for level: "+levelNumber);
		}
		numberOfPotions = 0;
		hasSilverKey = false;
		hasGoldKey = false;

		// The null test in the loop condition lets a null levelParts skip the loop after the
		// warning.
		for (int i = 0; levelParts != null && i < levelParts.Length; i++) {
			if (levelParts[i].collectables != null) {
				if (levelParts[i].collectables.Where(x => x.Equals(LevelPart.CollectableType.SilverKey)).Count() > 0) {
					hasSilverKey = true;
				}
				if (levelParts[i].collectables.Where(x => x.Equals(LevelPart.CollectableType.GoldKey)).Count() > 0) {
					hasGoldKey = true;
				}

				numberOfPotions += levelParts[i].collectables.Where(x => x.Equals(LevelPart.CollectableType.PotionFloating)).Count();
				numberOfPotions += levelParts[i].collectables.Where(x => x.Equals(LevelPart.CollectableType.PotionSolid)).Count();
			}
		}
	}

	/// <summary>
	/// Parses each string by peeling markers from the right, in the reverse of the encoding order:
	/// 'x' for collectables, then 'c', '*' and '-'. Example 'a3_7-12*2c1xNC_PTF' gives NinjaCoin
	/// and PotionFloating, checkpoint true, yOffset 2, distanceAfter 12 and prefabEnding 'a3_7'.
	/// Any previous levelParts is discarded first.
	/// </summary>
	public void setLevelpartsFromParse(string[] stringLevelParts) {
		levelParts = null;

		List<LevelPart> partsToRet = new List<LevelPart>();
		
		if (stringLevelParts != null && stringLevelParts.Length > 0) {
			string[] splitBetweenDistance = new string[]{ "-" };
			string[] splitBetweenCollectables = new string[]{ "_" };
			string[] splitBetweenCheckpointAndCollectables = new string[]{ "x" };
			string[] splitBetweenYOffsetAndCheckpoints = new string[]{ "*" };
			string[] splitBetweenPrefabEndingAndCheckpoints = new string[]{ "c" };

			for (int i = 0; i < stringLevelParts.Length; i++) {
				LevelPart levelPart = new LevelPart();
				
				string stringPart = stringLevelParts[i];

				//distance after and prefabending
				string[] splitPartAndCollectables = stringPart.Split(splitBetweenCheckpointAndCollectables, System.StringSplitOptions.RemoveEmptyEntries);

				string stringCollectables = null;
				string stringPrefabAndDistance = null;

				if (splitPartAndCollectables.Length > 1) {
					stringCollectables = splitPartAndCollectables[1];
				}

				if (stringCollectables != null) {
					string[] splitEachCollectable = stringCollectables.Split(splitBetweenCollectables, System.StringSplitOptions.RemoveEmptyEntries);
					LevelPart.CollectableType[] collectablesArray = new LevelPart.CollectableType[splitEachCollectable.Length];

					for (int k = 0; k < splitEachCollectable.Length; k++) {
						LevelPart.CollectableType cType = LevelPart.CollectableType.Empty;
						string ctypeString = splitEachCollectable[k];
						
						if (ctypeString.Equals("NC")) {
							cType = LevelPart.CollectableType.NinjaCoin;
						}
						else if (ctypeString.Equals("PTF")) {
							cType = LevelPart.CollectableType.PotionFloating;
						}
						else if (ctypeString.Equals("PTS")) {
							cType = LevelPart.CollectableType.PotionSolid;
						}
						else if (ctypeString.Equals("DNF")) {
							cType = LevelPart.CollectableType.DNAFloating;
						}
						else if (ctypeString.Equals("DNS")) {
							cType = LevelPart.CollectableType.DNASolid;
						}
						else if (ctypeString.Equals("SK")) {
							cType = LevelPart.CollectableType.SilverKey;
						}
						else if (ctypeString.Equals("GK")) {
							cType = LevelPart.CollectableType.GoldKey;
						}
						else if (ctypeString.Equals("PU1")) {
							cType = LevelPart.CollectableType.AcidShield;
						}
						else if (ctypeString.Equals("PU2")) {
							cType = LevelPart.CollectableType.LighnShield;
						}
						else if (ctypeString.Equals("PU3")) {
							cType = LevelPart.CollectableType.FireShield;
						}
						else if (ctypeString.Equals("PU4")) {
							cType = LevelPart.CollectableType.SlowTime;
						}
						else if (ctypeString.Equals("PU5")) {
							cType = LevelPart.CollectableType.InfJumps;
						}
						else if (ctypeString.Equals("PU6")) {
							cType = LevelPart.CollectableType.FastRun;
						}
						else if (ctypeString.Equals("PU7")) {
							cType = LevelPart.CollectableType.ExtraHeart;
						}
						else if (ctypeString.Equals("PU8")) {
							cType = LevelPart.CollectableType.ItemMagnet;
						}
						else if (ctypeString.Equals("PU9")) {
							cType = LevelPart.CollectableType.DamageShield;
						}
						else if (ctypeString.Equals("PU10")) {
							cType = LevelPart.CollectableType.ThrowingStars;
						}

						else {
							cType = LevelPart.CollectableType.Empty;
						}
						
						collectablesArray[k] = cType;
					}
					
					levelPart.collectables = collectablesArray;
				}
				
				stringPrefabAndDistance = splitPartAndCollectables[0];

				//checkpoint
				string[] splitCheckpoint = stringPrefabAndDistance.Split(splitBetweenPrefabEndingAndCheckpoints, 2, System.StringSplitOptions.None);
				if (splitCheckpoint.Length > 1) {
					levelPart.isCheckpoint = splitCheckpoint[1].Equals("1");
				}
				stringPrefabAndDistance = splitCheckpoint[0];

				//yoffset
				string[] splitYOffset = stringPrefabAndDistance.Split(splitBetweenYOffsetAndCheckpoints, 2, System.StringSplitOptions.None);
				if (splitYOffset.Length > 1) {
					// int.Parse throws on non-numeric text, which aborts the whole parse.
					levelPart.yOffset = int.Parse(splitYOffset[1]);
				}
				stringPrefabAndDistance = splitYOffset[0];

				//distance
				string[] splitPrefabAndDistance = stringPrefabAndDistance.Split(splitBetweenDistance, 2, System.StringSplitOptions.None);
				if (splitPrefabAndDistance.Length > 1) {
					levelPart.distanceAfter = int.Parse(splitPrefabAndDistance[1]);
				}

				//finish creating levelpart object
				levelPart.prefabEnding = splitPrefabAndDistance[0];

				// prefabEnding must hold two '_'-separated pieces. The first piece, minus its
				// first character, is the tier and the second is the part, so 'a3_7' gives tier 3
				// and part 7; fewer pieces throw.
				string[] tierAndPart = levelPart.prefabEnding.Split(splitBetweenCollectables, System.StringSplitOptions.RemoveEmptyEntries);
				levelPart.tier = int.Parse(tierAndPart[0].Substring(1));
				levelPart.part = int.Parse(tierAndPart[1]);

				partsToRet.Add(levelPart);
			}
			
			levelParts = partsToRet.ToArray();
		}
	}

	/// <summary>
	/// Replaces each part's collectables with the given number of coins, matched by index, so
	/// levelParts must be non-null and at least as long as the input. Example: {2, 0} gives part 0
	/// two NinjaCoins and part 1 an empty array. Parts past the input's end are left alone.
	/// </summary>
	public void setLevelpartsToNinjaCoins(int[] levelPartCoins) {
		for (int i = 0; i < levelPartCoins.Length; i++) {
			List<LevelPart.CollectableType> coins = new List<LevelPart.CollectableType>();
			for (int j = 0; j < levelPartCoins[i]; j++) {
				coins.Add(LevelPart.CollectableType.NinjaCoin);
			}
			levelParts[i].collectables = coins.ToArray();
		}
	}

	/// <summary>
	/// Values are stored and read back as plain ints, so renumbering changes the meaning of saved
	/// levels.
	/// </summary>
	public enum PowerupEnum {
		AcidShield = 1,
		LighnShield = 2,
		FireShield = 3,
		SlowTime = 4,
		InfJumps = 5,
		FastRun = 6,

		ExtraHeart = 7,
		ItemMagnet = 8,
		DamageShield = 9,
		ThrowingStars = 10
	}
}
