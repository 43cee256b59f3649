using UnityEngine;

/// <summary>
/// The goal of a level, placed by the spawner at the level's distance. The player entering it
/// ends the level; the spawner then disables it so it counts once.
/// </summary>
public class CheckpointGoalBehaviour : MonoBehaviour {

	[HideInInspector]
	public int distance;

	void OnTriggerEnter2D(Collider2D other) {
		if (enabled && CheckpointBehaviour.isPlayer(other)) {
			CharacterBehaviour.instance.levelController.enteredGoal(this);
		}
	}
}
