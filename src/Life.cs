using UnityEngine;

/// <summary>
/// One life icon; it swaps between the active and empty sprite names.
/// </summary>
public class Life : MonoBehaviour {

	private UISprite sprite;

	public string emptySpriteName;
	public string activeSpriteName;


	private bool isAlive = false;
	// The sprite is looked up in Awake, as LifeManager may call setAlive before this Start runs.
	void Awake () {
		sprite = GetComponent<UISprite>();
	}

	void Start () {
		isAlive = true;
	}

	public void setAlive(bool alive) {
		isAlive = alive;
		if (alive) {
			sprite.spriteName = activeSpriteName;
		} else {
			sprite.spriteName = emptySpriteName;
		}
	}

	public bool getIsAlive() {
		return isAlive;
	}
}
