using UnityEngine;

/// <summary>
/// Marks an object in a level part that the spawner switches on only once it is this many units
/// inside the camera's right side.
/// </summary>
public class SpawnMetersFromCamera : MonoBehaviour {

	public float unityUnitsFromCamera = 0f;
}
