using UnityEngine;

/// <summary>
/// A checkpoint in a level part. When the player passes it the spawner remembers the part, the
/// running time since the last checkpoint starts over and "CHECKPOINT!" is shown.
/// </summary>
public class CheckpointBehaviour : MonoBehaviour {

	bool passed = false;

	void OnEnable() {
		passed = false;
	}

	void OnTriggerEnter2D(Collider2D other) {
		if (passed || !isPlayer(other)) {
			return;
		}
		passed = true;
		LevelController levelController = CharacterBehaviour.instance.levelController;
		levelController.obstacleSpawner.playerEnteredCheckpoint(levelController.getLevelPartPrefabOfTransform(transform).gameObject);
		levelController.playerEnteredCheckpoint();
		levelController.distanceLeftController.showCheckpointMessage();
	}

	public static bool isPlayer(Collider2D other) {
		return other.gameObject.layer == CharacterBehaviour.CharacterLayer || other.gameObject.layer == CharacterBehaviour.SprintCharacterLayer;
	}
}
