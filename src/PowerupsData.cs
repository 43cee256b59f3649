using UnityEngine;

/// <summary>
/// The power-ups that can be found or bought: price, duration and the prefab dropped in the
/// level.
/// </summary>
public class PowerupsData : MonoBehaviour {

	[System.Serializable]
	public class PowerupData {
		public int id;
		public Powerup.PowerupType type;
		public int costInDNA;
		public float duration;
		public GameObject prefab;
		public Sprite sprite;
	}

	public PowerupData[] powerups;

	public PowerupData getPowerupDataForID(int id) {
		foreach (PowerupData data in powerups) {
			if (data.id == id) {
				return data;
			}
		}
		return null;
	}
}
