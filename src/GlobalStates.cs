/*
 * Holds text values in public static fields that are read by class name from anywhere in the
 * program, plus one static flag. Nothing here is computed or checked. Each field is a literal
 * assigned once when the type is initialized. None are const or readonly, so any code can
 * overwrite one at runtime, and every reader then sees the new value.
 */
using UnityEngine;

public class GlobalStates
{
	/// <summary>
	/// The value must stay identical to whatever it is matched against, spelling included. String
	/// comparison is exact and case-sensitive, so changing one letter breaks the match without any
	/// compile error.
	/// </summary>
	public static string method_diableThisCartLevelPart = "diableThisCartLevelPart";

	/// <summary>
	/// Defaults to false, and nothing in this class sets it. As a static field it belongs to the
	/// process rather than to a scene, so it keeps its value across scene loads until some code
	/// resets it.
	/// </summary>
	public static bool  gameIsLoaded;


	public static string noAdsFoundString = "NO AD AVAILABLE";

	/// <summary>
	/// The leading space in this value and the trailing space in the next are part of the text.
	/// When either is joined to a number, the gap is already there.
	/// </summary>
	public static string leftThisRunString = " LEFT THIS RUN";
	public static string distanceLeftString = "DISTANCE LEFT: ";

	public static string CHECKPOINTString = "CHECKPOINT!";
	/// <summary>
	/// Unity names an instantiated copy by appending (Clone) to the source object's name. This
	/// value therefore matches copies of an object named DNASolid, not that object itself.
	/// </summary>
	public static string dnaSolidName = "DNASolid(Clone)";
	public static string ChestKeyFoundString = "Chest Key Found!";
	public static string SilverKeyFoundString = "Castle Key Found!";
	
	/// <summary>
	/// Starts with a space, like leftThisRunString, so it can follow a number directly.
	/// </summary>
	public static string NinjaBonusString = " Ninja Bonus";
	public static string MultiplierString = "x";
	public static string PlusString = "+";
	public static string NinjaComboXString = "NINJA COMBO X";
	public static string groundBlock_clone = "groundBlock_clone";
	public static string stock = "stock";


	/// <summary>
	/// The leaderboard and five achievement identifiers are plain strings like the rest. Nothing
	/// here checks them, so a wrong value only shows up where it is used.
	/// </summary>
	public static string leaderBoardsID = "LEADERBOARD_ID_PLACEHOLDER";
	public static string ach1 = "ACHIEVEMENT_1_ID_PLACEHOLDER";
	public static string ach2 = "ACHIEVEMENT_2_ID_PLACEHOLDER";
	public static string ach3 = "ACHIEVEMENT_3_ID_PLACEHOLDER";
	public static string ach4 = "ACHIEVEMENT_4_ID_PLACEHOLDER";
	public static string ach5 = "ACHIEVEMENT_5_ID_PLACEHOLDER";
	public static string totalDeathsString = "totalDeaths";
	public static string bestScoreString = "bestScore";

	public static string skipString = "Skip";
	public static string exitString = "Exit";

	public static string timeInCurrentStateString = "timeInCurrentState";

	public static string isGlidingString = "isGliding";
	public static string setRunningString = "setRunning";
	public static string groundedString = "grounded";
	public static string velocityYString = "velocityY";
	public static string velocityXString = "velocityX";
	public static string triggerIdleString = "triggerIdle";
	public static string triggerJumpString = "triggerJump";
	/// <summary>
	/// jumpCountString further down holds jumpCount, not jumpCountFloat, so these two fields are
	/// not interchangeable.
	/// </summary>
	public static string jumpCountFloatString = "jumpCountFloat";

	public static string isKnockedOutString = "isKnockedOut";
	public static string getUpAndJumpString = "getUpAndJump";
	public static string goToEmptyTopLayerString = "goToEmptyTopLayer";

	public static string triggerRunningString = "triggerRunning";

	public static string isInAttackStateString = "isInAttackState";
	public static string backflipKickInAirString = "backflipKickInAir";
	public static string attackComboString = "attackCombo";

	public static string isInLandingRangeString = "isInLandingRange";

	public static string playerIsHoldingDownArrow = "playerIsHoldingDownArrow";

	public static string fluffyHappyJumpAnimationString = "fluffyHappyJumpAnimation";
	public static string fluffySingleJumpAnimationString = "fluffySingleJumpAnimation";

	public static string hasBeenAskedToRankString = "hasBeenAskedToRank";
	public static string hasBeenAskedToChangeNick = "hasBeenAskedToChangeNick";
	public static string hasSeenFluffyTutorial = "hasSeenFluffyTutorial";
	public static string hasSeenCastleTutorial = "hasSeenCastleTutorial";
	public static string disableIsAttackingString = "disableIsAttacking";

	public static string EnemyString = "Enemy";
	public static string GroundString = "Ground";
	public static string SuperGroundString = "SuperGround";
	public static string SuperUnderGroundString = "SuperUnderGround";
	public static string CharacterLayerString = "Character";
	public static string SprintCharacterLayerString = "SprintChar";
	public static string CrazyMonsterString = "CrazyMonster";
	public static string SpawnString = "Spawn";
	public static string jumpCountString = "jumpCount";
	public static string jumpBlocksString = "jumpBlocks";
	public static string GameObjectString = "GameObject";
	public static string lastCheckpointAtString = "lastCheckpointAt";
	public static string CheckpointString = "Checkpoint";
	public static string disableBoostWindowString = "disableBoostWindow";
	public static string runSpeedIndexString = "runSpeedIndex";

	/// <summary>
	/// The leading underscores are part of the values. Joining groundBlock and _clone gives exactly
	/// the value already held by groundBlock_clone, and stock with _stock works the same way.
	/// </summary>
	public static string _cloneString = "_clone";
	public static string _stockString = "_stock";
	public static string tryToCleanUpPrefabsString = "tryToCleanUpPrefabs";
	/// <summary>
	/// Ends with a space, so a score joined to it reads as BEST: 120.
	/// </summary>
	public static string bestString = "BEST: ";

	//sounds
	public static string music_normalLevelBackground = "NormalLevelBellStrings";
	/// <summary>
	/// Each background field has a paired accent field. The second normal pair differs from the
	/// first only by a trailing 2 in both values.
	/// </summary>
	public static string music_normalLevelAccent = "NormalLevelDrumBass";
	
	public static string music_normalLevelBackground2 = "NormalLevelBellStrings2";
	public static string music_normalLevelAccent2 = "NormalLevelDrumBass2";
	
	public static string music_specialLevelBackground = "SpecialLevelInstrument";
	public static string music_specialLevelAccent = "SpecialLevelTrummorBlas";
	
	public static string music_mainbackgroundmusic = "NinjaRunVariation";
	
	/// <summary>
	/// Values need not resemble their field names, as this one shows. Callers refer to the field,
	/// so changing a value here changes what every caller passes without any edit to their code.
	/// </summary>
	public static string sound_canclick = "Knappklick";
	public static string sound_cannotclick = "cannotclick";

	public static string sound_doublejump = "doublejump";
	public static string sound_hairAttack = "Attackpiska";
	public static string sound_swordAttack = "Sword";

	public static string sound_backflipkickAttack = "BackFlipKick";
	public static string sound_quickdoublejump = "HoppaSnabb";
	public static string sound_dropkickAttack = "NinjaDyk";
	public static string sound_LandingFeet = "LandingFeet";
	public static string sound_normalJump = "NinjaWindJump";

	public static string sound_lostLife = "LostLife";
	public static string sound_dead = "Dead";
	public static string sound_Coin = "Coin";
	public static string sound_countUpCoin = "CountupCoin";
	public static string sound_countUpDNA = "CountupDNA";
	public static string sound_countUpNinjaBonus = "CountupNinjaBonus";

	public static string sound_pickupPotion = "Medecin";
	public static string sound_newability = "newability";

	public static string sound_andningSpring = "Andning&Spring";
	public static string sound_klockaLoop = "Klockaloop";
	public static string sound_enemyDeath = "MonsterHit1";
	public static string sound_gotLife = "GetLife";
	public static string sound_evilVoice ="Thunder_Evil";
	public static string sound_StartSceneIntro = "NinjaIntroStart";

	public static string sound_fireworks = "Fireworks_goal";

	public static string sound_star = "star";
	public static string sound_threestars = "three_stars";

	public static string sound_fluffiesEnding = "fluffie_talking_sad";
	public static string sound_fluffiesHappy = "fluffy_happy";
	public static string sound_fluffieSad = "fluffie_sad";

	public static string playerLastLevelCompletedString = "playerLastLevelCompleted";
	/// <summary>
	/// The value ends with no separator, so any suffix joined to it runs straight on; joining 3
	/// gives starsForLevel3.
	/// </summary>
	public static string playerLevelStarsPrefix = "starsForLevel";

	public static string sound_talkingcrabbymonkey = "fluffy_talking_ape_crabby";

	public static string rewardedVideoZone = "rewardedVideoZone";


	/// <summary>
	/// The extra spaces in this block only align the assignments; the values themselves carry no
	/// padding.
	/// </summary>
	public static string enemyAnimationDeath     = "death";
	public static string enemyAnimationLostLife  = "lostLife";
	public static string enemyAnimationReturnTop = "emptyTopState";
	public static string enemyAnimationFlexing   = "flexingTrigger";
	public static string enemyAnimationForward   = "run";
	public static string enemyAnimationJumping = "jumpingTrigger";


	/// <summary>
	/// Each value here equals its field name minus the methodName_ prefix; methodName_checkIfStuck,
	/// for example, holds checkIfStuck. Keep that match in mind when renaming either side.
	/// </summary>
	public static string methodName_checkIfStuck = "checkIfStuck";

	public static string methodName_deactivateJumpTrailSoon = "deactivateJumpTrailSoon";
	public static string methodName_checkIfShouldDisableQuickJumpFX = "checkIfShouldDisableQuickJumpFX";
	public static string methodName_disableGlideStateIfNotLanded = "disableGlideStateIfNotLanded";
	public static string methodName_disableJumpOnLanding = "disableJumpOnLanding";


}
