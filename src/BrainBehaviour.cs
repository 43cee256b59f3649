using UnityEngine;

/// <summary>
/// Marks a brain in a level part; the spawner counts them.
/// </summary>
public class BrainBehaviour : MonoBehaviour {
}
