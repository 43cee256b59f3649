/*
 * Serializable data for one ability: a level number, its type, a sprite name, a map offset from
 * its level as a distance and an angle, and an optional spawn distance inside a level.
 */
using UnityEngine;
using System;

[Serializable]
public class Ability {
	public int atLevel = 0;
	public AbilityType type;
	public string spriteName;
	
	[HideInInspector]
	public bool isActive = false;

	public float distanceFromLevelInMap = 0.5f;

	[Range(0, 360)]
	public int angleFromLevelInMap = 90;

	public float spawnAtMetersInLevel = -10f; // negative == not used.


	public enum AbilityType {
		SINGLE_JUMP = 0,
		ATTACK_1,
		SINGLE_JUMP_HOLD,
		ATTACK_2,
		DOUBLE_JUMP,
		ATTACK_3,
		DOUBLE_JUMP_HOLD,
		JUMP_ATTACK,
		
		QUICK_JUMP,
		NINJA_BONUS,
		GLIDE
	}
}
