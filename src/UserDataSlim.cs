#pragma warning disable 0168 // variable declared but not used.
#pragma warning disable 0219 // variable assigned but not used.
#pragma warning disable 0414 // private field assigned but not used.
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.Common;
using CodeStage.AntiCheat.ObscuredTypes;
using CodeStage.AntiCheat.Detectors;
using CodeStage.AntiCheat.Storage;
using CodeStage.AntiCheat.Utils;
using CodeStage.AntiCheat.Time;
using System;

[System.Serializable]
public class UserDataSlim {

	public string username;
	public string nick;
	public string facebookID;
	public List<LevelResult> levelResults;
	public List<int> silverKeysForLevels;
	public List<int> goldKeysForLevels;
	public List<int> shopsVisited;
	public int silverKeysAmount;
	public int levelsCompleted;
	public int dnaStash;
	public bool hideAds;
	public int lastCompletedLevel;
	
	//Facebook stuff
	public string firstName;
	public string lastName;

	/// <summary>
	/// Creates an instance with every field at its default value.
	/// </summary>
	public UserDataSlim() {
	}

	public UserDataSlim(UserData userData) {
		username = userData.username;
		nick = userData.nick;
		facebookID = userData.facebookID;
		// Key and shop lists are converted element by element from ObscuredInt to int.
		silverKeysForLevels = H.convertObscuredIntListToIntList(userData.silverKeysForLevels);
		goldKeysForLevels = H.convertObscuredIntListToIntList(userData.goldKeysForLevels);
		shopsVisited = H.convertObscuredIntListToIntList(userData.shopsVisited);
		silverKeysAmount = userData.silverKeysAmount;
		levelsCompleted = userData.levelsCompleted;
		dnaStash = userData.dnaStash;
		hideAds = userData.hideAds;
		lastCompletedLevel = userData.lastCompletedLevel;
		firstName = userData.firstName;
		lastName = userData.lastName;
		// levelResults is assigned directly, with no conversion.
		levelResults = userData.levelResults;
	}

	/// <summary>
	/// Overwrites every listed field on userData, including setting dnaStash and other values
	/// lower.
	/// </summary>
	public void insertIntoUserData(UserData userData) {
		userData.username = username;
		userData.nick = nick;
		userData.facebookID = facebookID;
		userData.silverKeysForLevels = H.convertIntListToObscuredIntList(silverKeysForLevels);
		userData.silverKeysAmount = silverKeysAmount;
		userData.goldKeysForLevels = H.convertIntListToObscuredIntList(goldKeysForLevels);
		userData.shopsVisited = H.convertIntListToObscuredIntList(shopsVisited);
		userData.levelsCompleted = levelsCompleted;
		userData.dnaStash = dnaStash;
		userData.hideAds = hideAds;
		userData.lastCompletedLevel = lastCompletedLevel;
		userData.firstName = firstName;
		userData.lastName = lastName;
		userData.levelResults = levelResults;
		
		// Any null list left by the assignments above is replaced with an empty one. After this,
		// callers can iterate all four lists without null checks.
		if (userData.silverKeysForLevels == null) {
			userData.silverKeysForLevels = new List<ObscuredInt>();
		}
		if (userData.goldKeysForLevels == null) {
			userData.goldKeysForLevels = new List<ObscuredInt>();
		}
		if (userData.shopsVisited == null) {
			userData.shopsVisited = new List<ObscuredInt>();
		}
		if (userData.levelResults == null) {
			userData.levelResults = new List<LevelResult>();
		}
	}
}
