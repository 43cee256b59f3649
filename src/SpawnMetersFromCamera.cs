using UnityEngine;

/// <summary>
/// Marks an object in a level part that the spawner switches on only when it is this many units
/// ahead of the camera's right side.
/// </summary>
public class SpawnMetersFromCamera : MonoBehaviour {

	public float unityUnitsFromCamera = 0f;
}
