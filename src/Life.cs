using UnityEngine;

/// <summary>
/// One life icon; it swaps between the active and empty sprite names.
/// </summary>
public class Life : MonoBehaviour {

	private UISprite activeSprite;

	public string emptySpriteName;
	public string activeSpriteName;


	private bool isAlive = false;
	// The sprite is looked up in Awake, as LifeManager may call setAlive before this Start runs.
	void Awake () {
		activeSprite = GetComponent<UISprite>();
	}

	void Start () {
		isAlive = true;
	}

	public void setAlive(bool alive) {
		isAlive = alive;
		if (alive) {
			activeSprite.spriteName = activeSpriteName;
		} else {
			activeSprite.spriteName = emptySpriteName;
		}
	}

	public bool getIsAlive() {
		return isAlive;
	}
}
