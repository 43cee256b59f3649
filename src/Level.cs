/*
 * Drives one level node on the map: its lock, number, stars, button, particle effect and friend
 * portraits. initLevel must run first. It treats numbers of 10000 and above as special, looks up
 * the level data, and finds the StarHolder that the state methods use. It then either shows the
 * stored state directly or, right after a new unlock, sets the node up for the map to animate. The
 * set methods show a state at once, the WithAnimation coroutines play clips and wait for them, and
 * OnClick opens the start window or a special unlock sequence.
 */
using UnityEngine;
using System.Collections;

public class Level : MonoBehaviour {

	public LevelState levelState = LevelState.Locked;

	public DRANERIXLevel mnrLevel;
	
	/// <summary>
	/// Stars earned; shown by setCompleted and replayed one at a time by the completion animations.
	/// </summary>
	int numberOfStars = 0;
	
	// Color from the parse
	public Color colorFromParse;
	
	// Child objects
	public UIButton button;
	public GameObject silverKeyGameObject;
	public GameObject playableGraphics;
	public GameObject completedSpecialLevelGraphics;
	public GameObject levelLock;
	public GameObject levelNumberObject;
	public TextMesh levelNumberTextMesh;
	public SpriteRenderer backgroundRenderer;
	StarHolder starHolder;
	
	// Used for showing the level dialog below the level
	public LevelStartUI levelStartUI;
	
	// Used for placing facebook friends
	int placedFBFriends = 0;
	/// <summary>
	/// Portrait slots, one per child of FBFriendsHolder, filled in order by placeFBFriendOnGUI;
	/// placedFBFriends is the index of the next free slot.
	/// </summary>
	private Renderer[] spriteRenderersForFBFriends;
	
	[HideInInspector]
	public bool isSpecialLevel = false;
	[HideInInspector]
	public int specialLevelUnlocksAfterLevel;
	

	void Start() {
		// Builds the portrait slot array and tints the background from the level data, or white
		// when no data is assigned.
		Transform fbHolder = transform.FindChild("FBFriendsHolder");
		spriteRenderersForFBFriends = new Renderer[fbHolder.childCount];
		for (int i=0; i < fbHolder.childCount; i++) {
			spriteRenderersForFBFriends[i] = fbHolder.GetChild(i).GetComponent<Renderer>();
		}

		if (mnrLevel != null) {
			colorFromParse = mnrLevel.shaderColorForArea;
		}else{
			colorFromParse = Color.white;
		}
		backgroundRenderer.color = colorFromParse;

		levelNumberTextMesh.color = Color.white;
	}
	
	void Awake ()
	{
		button = GetComponent<UIButton>();
	}
	
	public void setNumberOfStars(int stars) {
		numberOfStars = stars;
	}

	/// <summary>
	/// Only ever turns the key on; it stays hidden when the level has no key or the user already
	/// took it.
	/// </summary>
	public void checkForSilverKey() {
		if (mnrLevel.hasSilverKey) {
			if (!UserData.Instance.hasTakenSilverKeyForLevel(mnrLevel.levelNumber)) {
				silverKeyGameObject.SetActive(true);
			}
		}
	}

    /// <summary>
    /// False when there is no level data or no stored result.
    /// </summary>
    public bool hasCompletedLevel() {
        if (mnrLevel == null) {
            return false;
        }
        LevelResult levelResult = UserData.Instance.getLevelResult(mnrLevel.levelNumber);
        return (levelResult != null && levelResult.completed);
    }

	/// <summary>
	/// Every state except Locked enables the button.
	/// </summary>
	public void setButtonEnabledDependingOnState() {
		if (levelState.Equals(LevelState.Locked)) {
			button.isEnabled = false;
		}
		else {
			button.isEnabled = true;
		}
	}
	
	/// <summary>
	/// Once every slot is filled, extra friends are dropped. A slot's first child, if it has one,
	/// is shown along with the picture.
	/// </summary>
	public void placeFBFriendOnGUI(Texture texture) {
		
		if (placedFBFriends >= spriteRenderersForFBFriends.Length) {
			// No space left on level
			return;
		}
		
		Renderer currRenderer = spriteRenderersForFBFriends[placedFBFriends];
		currRenderer.enabled = true;
		currRenderer.material.mainTexture = texture;
		if (currRenderer.transform.childCount > 0) {
			currRenderer.transform.GetChild(0).gameObject.SetActive(true);
		}
		
		placedFBFriends ++;
	}
	
	/// <summary>
	/// Same slot filling as the Texture overload, using the friend's profile texture.
	/// </summary>
	public void placeFBFriendOnGUI(FacebookFriend ff) {
		if (placedFBFriends >= spriteRenderersForFBFriends.Length) {
			// No space left on level
			return;
		}
		
		Renderer currRenderer = spriteRenderersForFBFriends[placedFBFriends];
		currRenderer.enabled = true;
		currRenderer.material.mainTexture = ff.profileTexture;
		if (currRenderer.transform.childCount > 0) {
			currRenderer.transform.GetChild(0).gameObject.SetActive(true);
		}
		
		placedFBFriends ++;
	}
	
	public Vector2 getXYLocation() {
		return new Vector2(transform.position.x, transform.position.y);
	}

	public void setLocked() {
		levelState = LevelState.Locked;
		levelNumberObject.SetActive(false);
		levelLock.SetActive(true);
		starHolder.hideStarHolder();
		button.isEnabled = false;
		setParticleVisible(false);
	}

	private void setParticleVisible(bool show) {
		if (particleEffect != null) {
			particleEffect.SetActive(show);
		}
	}

	public void setUnlocked() {
		levelState = LevelState.Unlocked;
		levelNumberTextMesh.text = mnrLevel.levelNumber.ToString();
		// Special levels hide the number and the stars; regular levels show the number with zero
		// stars.
		levelNumberObject.SetActive(!isSpecialLevel);
		levelLock.SetActive(false);
		if (isSpecialLevel) {
			starHolder.hideStarHolder ();
		} else {
			starHolder.setStarsCompleted(0);
		}
		setParticleVisible(true);

		button.isEnabled = true;
	}

	public void setCompleted() {
		levelState = LevelState.Completed;
		levelNumberTextMesh.text = mnrLevel.levelNumber.ToString();
		levelNumberObject.SetActive(!isSpecialLevel);
		levelLock.SetActive(false);
		starHolder.setStarsCompleted(numberOfStars);

		// Special levels also show both extra graphics and turn the particle effect off.
		if (isSpecialLevel) {
			playableGraphics.SetActive(true);
			completedSpecialLevelGraphics.SetActive(true);
			setParticleVisible(false);
		}

		button.isEnabled = true;
	}

	public void setPlayable() {
		levelState = LevelState.Playable;
		levelNumberObject.SetActive(false);
		levelLock.SetActive(false);
		starHolder.setStarsCompleted(0);

		playableGraphics.SetActive(true);
		completedSpecialLevelGraphics.SetActive(false);

		button.isEnabled = true;
		setParticleVisible(true);
	}

	/// <summary>
	/// Plays Star1Animation, Star2Animation and so on, one per earned star, waiting for each clip
	/// and then adding one to the map's total stars. Example: 2 stars play two clips and add 2.
	/// </summary>
	public IEnumerator setCompletedWithAnimation() {

		if (isSpecialLevel){
			yield return StartCoroutine(setCompletedSpecialWithAnimation());
			yield break;
		}

		levelState = LevelState.Completed;
		levelNumberTextMesh.text = mnrLevel.levelNumber.ToString();
		levelNumberObject.SetActive(!isSpecialLevel);
		levelLock.SetActive(false);

		for (int i=0; i < numberOfStars; i++) {
			Animation anim = GetComponent<Animation>();
			anim.Play("Star"+(i+1)+"Animation");
			yield return StartCoroutine(WaitForAnimation( anim ));
			GameObject mapController = GameObject.Find("MapController");
			mapController.GetComponent<MapController>().levelMapGUI.incrementTotalStars();

		}
		yield return null;
	}
	
	public IEnumerator setUnlockedWithAnimation() {
		// Special levels run their own sequence and then enable the 2D collider.
		if (isSpecialLevel){
			yield return StartCoroutine(setUnlockedSpecialWithAnimation());
			collider2D.enabled = true;
			yield break;
		}

		levelState = LevelState.Unlocked;
		if (isSpecialLevel) {
			levelNumberTextMesh.text = string.Empty;
		}
		else {
			levelNumberTextMesh.text = mnrLevel.levelNumber.ToString();
		}

		// The number text is set before the clip, but the number object and the button only come
		// on after UnlockedAnimation finishes.
		starHolder.setStarsCompleted(0);
		Animation anim = transform.GetComponent<Animation>();
		anim.Play("UnlockedAnimation");
		yield return StartCoroutine(WaitForAnimation( anim ));
		levelNumberObject.SetActive(!isSpecialLevel);
		levelLock.SetActive(false);
		setParticleVisible(true);

		button.isEnabled = true;
	}
	
	public IEnumerator setUnlockedSpecialWithAnimation() {
		levelState = LevelState.Unlocked;
		starHolder.hideStarHolder();
		Animation anim = transform.GetComponent<Animation>();
		anim.Play("UnlockedAnimationSpecial");
		yield return StartCoroutine(WaitForAnimation( anim ));
		levelNumberObject.SetActive (false);
		setParticleVisible(true);
		// The button is disabled for one frame and re-enabled on the next.
		if (button != null) {
			button.isEnabled = false;
			yield return null;
			button.isEnabled = true;
			yield return null;
		}
	}
	/// <summary>
	/// Unlike setCompletedWithAnimation, the stars are played without changing the map total, and
	/// CompletedSpecialAnimation is started without waiting for it.
	/// </summary>
	public IEnumerator setCompletedSpecialWithAnimation() {
		levelState = LevelState.Completed;
		levelNumberObject.SetActive(false);
		starHolder.setStarsCompleted(0);
		levelLock.SetActive(false);
		playableGraphics.SetActive(true);
		completedSpecialLevelGraphics.SetActive(false);
		
		for (int i=0; i < numberOfStars; i++) {
			Animation anim = GetComponent<Animation>();
			anim.Play("Star"+(i+1)+"Animation");
			yield return StartCoroutine(WaitForAnimation( anim ));
		}
		
		transform.GetComponent<Animation>().Play("CompletedSpecialAnimation");
		setParticleVisible(false);
		yield return null;
	}
	
	private IEnumerator WaitForAnimation ( Animation animation )
	{
		// do-while yields one frame before the first check, so the coroutine always waits at least
		// one frame.
		do
		{
			yield return null;
		} while ( animation.isPlaying );
	}


	public enum LevelState {
		Locked,
		Unlocked,
		Completed,
		Playable
	}

	public void initLevel(int number, LevelState state, int starsNumber = 0) {
		// The StarHolder is found here, so initLevel has to run before any set method.
		isSpecialLevel = number >= 10000;
		mnrLevel = LevelsManager.getLevelForLevelNumber(number);
		
		levelState = LevelState.Locked;

		starHolder = GetComponentInChildren<StarHolder>();
		starHolder.hideStarHolder();
		
		numberOfStars = starsNumber;
		levelState = state;
		
		// Right after a new unlock, the last completed level and the one after it keep their old
		// look so the map can animate them.
		if (MapController.hasJustUnlockedNewLevel) {
			if (number == UserData.Instance.lastCompletedLevel || number-1 == UserData.Instance.lastCompletedLevel) {
				updateLevelPrepareForAnimation();
			}
			else {
				updateLevelBasedOnState();
			}
		}
		else{
			updateLevelBasedOnState();
		}
	}
	
	/// <summary>
	/// Example: with lastCompletedLevel 7, level 7 is shown unlocked (or playable if special) and
	/// stored as completedLevelToAnimate, while level 8 is shown locked and stored as
	/// unlockedLevelToAnimate.
	/// </summary>
	private void updateLevelPrepareForAnimation() {
		
        if (mnrLevel.levelNumber == UserData.Instance.lastCompletedLevel) {
            MapController.completedLevelToAnimate = this;
            // It's the last completed level
            if (isSpecialLevel){
                setPlayable();
            }
            else{
                setUnlocked();
            }
        }
        else {
            MapController.unlockedLevelToAnimate = this;
            setLocked();
        }
	}
	
	private void updateLevelBasedOnState() {
		if (levelState.Equals(LevelState.Locked)) {
			setLocked();
		}
		else if (levelState.Equals(LevelState.Unlocked)) {
			setUnlocked();
		}
		else if (levelState.Equals(LevelState.Completed)) {
			setCompleted();
		}
		else if (levelState.Equals(LevelState.Playable)) {
			setPlayable();
		}
	}
	
	
	public void OnClick() {
		// Clicks are ignored while map input is off, when there is no level data, or while the
		// level is locked.
		if (MapController.inputDisabled || mnrLevel == null)
		{
			return;
		}

		if (!levelState.Equals(LevelState.Locked)) {
			if (!isSpecialLevel) {
				levelStartUI.showLevelStartWindowForLevel(mnrLevel.levelNumber, transform.position);
			}
			else {
				// A special level the user has not unlocked yet runs the unlock sequence, started
				// on levelStartUI so the coroutine runs on that object.
				if (UserData.Instance.hasUnlockedSpecialLevel(mnrLevel.levelNumber)) {
					levelStartUI.showLevelStartWindowForLevel(mnrLevel.levelNumber, transform.position);
				}
				else {
					levelStartUI.StartCoroutine(levelStartUI.mapController.levelMapGUI.showSpecialLevelUnlockForLevel(this));
				}
			}
		}
	}

    public GameObject particleEffect;
}
