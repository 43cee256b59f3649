using UnityEngine;

/// <summary>
/// A piece of the map: its levels in the order they are played, and the special (castle) level
/// that is reached after them, if the piece has one.
/// </summary>
public class MapPart : MonoBehaviour {

	public Level[] levels;
	public Level specialLevel;
}
