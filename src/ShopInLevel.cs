/*
 * Runs an in-level shop. Entering the area from before stopHereAnchor turns off input, and
 * crossing the anchor stops the player in front of a shop character. On the first visit to a shop
 * set to give DNA, the character tosses DNA collectables to the player and the visit is recorded
 * in user data. The powerup buttons are then enabled, and the routine polls until
 * gui.clickedSkipForShopInLevel is set or a powerup is bought, then sends the player running
 * again. OnEnable resets this state and reloads each powerup slot from the powerups array by
 * index.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class ShopInLevel : InArea {

	public GameObject solidDNAPrefab;
	public Transform stopHereAnchor;
	public LevelController levelController;
	public LevelSceneGUI gui;
	public FluffyBehaviour crabby;
	public GameObject parallaxFront;
	/// <summary>
	/// Set on reaching the anchor, so FixedUpdate starts the stop only once per enable.
	/// </summary>
	private bool isInFrontOfCrab = false;
	public bool canSkipThisShop = false;
	/// <summary>
	/// With this set, the first visit to shopID tosses giveDNAAmount pieces, and the skip button is
	/// not shown on entering.
	/// </summary>
	public bool giveDNAHereFirstTime = false;
	public int giveDNAAmount = 0;
	/// <summary>
	/// Key into UserData.shopsVisited, so shops that share an id also share the first-visit gift.
	/// </summary>
	public int shopID = 0;

	public string giveDNASound = null;
	public string talkingSound = null;
	public string byebyeSound = null;

	public GameObject giveDNASpeechBubble = null;
	public GameObject normalSpeechBubble = null;
	public float waitForSecondsGiveDNA = 1;
	private Renderer[] giveDNARenderers = null;
	private Renderer[] normalSpeechRenderers = null;
	
	public TextMesh textMeshWhatToSay = null;
	public PowerupStoreData[] powerups;
	/// <summary>
	/// Filled in Awake from the children; in OnEnable, slot i is paired with powerups[i].
	/// </summary>
	[HideInInspector] public PowerupStoreLoader[] powerupLoaders;

	[Multiline]
	public string whatToSay;

	public bool canPurchasePowerups = false;
	public bool hasPurchasedPowerup = false;

	[System.Serializable]
	public class PowerupStoreData {
		public Powerup.PowerupType powerupType;
		public int durationSeconds = 0;
		public int price = 0;
	}
	// Use this for initialization
	public override void Start () {
		base.Start ();
	}
	
	public override void Awake() {
		base.Awake();
		// Needs a scene object named Controller that has a LevelController; Awake runs before
		// OnEnable, which uses gui and powerupLoaders.
		levelController = GameObject.Find("Controller").GetComponent<LevelController>();
		gui = levelController.gui;
		powerupLoaders = GetComponentsInChildren<PowerupStoreLoader>();
		textMeshWhatToSay.text = whatToSay;
	}

	public void sayThanks(){
		textMeshWhatToSay.text = "Thanks for shopping!";
	}

	void OnEnable() {
		textMeshWhatToSay.text = whatToSay;
		isInFrontOfCrab = false;
		gui.clickedSkipForShopInLevel = false;
		hasPurchasedPowerup = false;
		canPurchasePowerups = false;

		// Every slot is made unclickable first; atCrabbyRoutine enables the slots later through
		// EnableButtonIfPowerup.
		for (int i = 0; i < powerupLoaders.Length; ++i) {
			powerupLoaders[i].hasLoadedAPowerup = false;
			powerupLoaders[i].button.enabled = false;
			powerupLoaders[i].button.isEnabled = false;
			powerupLoaders[i].gameObject.collider2D.enabled = false;
		}

		for (int i = 0; i < powerupLoaders.Length; ++i) {
			if (powerupLoaders[i].powerupPrefabInstance != null) {
				Powerup powerup = powerupLoaders[i].powerupPrefabInstance.GetComponent<Powerup>();

				// A purchased powerup that is still within its duration keeps its instance, and
				// its slot is not reloaded.
				if (powerup.isPurchased && powerup.timePassed < powerup.duration) {
					continue;
				}
				Destroy(powerupLoaders[i].powerupPrefabInstance);
			}
			// Slots beyond the powerups array get null store data; with three loaders and two
			// entries, the third gets null.
			PowerupStoreData storeData = null;
			if (powerups != null && powerups.Length > i) {
				storeData = powerups[i];
			}
			powerupLoaders[i].loadPowerup(storeData);
		}
	}

	// Update is called once per frame
	void Update () {

	}
	
	void FixedUpdate() {
		// Stops the player only when they are inside the area, have passed the anchor, and skip
		// has not been set.
		if (!isInFrontOfCrab && inArea && !gui.clickedSkipForShopInLevel) {
			if (characterBehaviour.playerCenterTransform.transform.position.x > stopHereAnchor.position.x) {
				enterCrabby();
			} 
		}
	}

	void enterCrabby() {
		hideParallaxFront();
		isInFrontOfCrab = true;
		// Zeroing the velocity and setting Idle holds the player still at the shop.
		characterBehaviour.rigidbody2D.velocity = new Vector2 (0, 0);
		characterBehaviour.currentState = CharacterBehaviour.PlayerState.Idle;
		gui.clickedSkipForShopInLevel = true;
		// The label is switched to the exit text, and the button stays hidden until
		// atCrabbyRoutine shows it again.
		gui.storeSkipLabel.text = GlobalStates.exitString;
		gui.hideStoreSkipButton();
		StartCoroutine(atCrabbyRoutine());
	}

	IEnumerator atCrabbyRoutine() {
		// The handle is kept so that the talking sound can be faded out when the player leaves.
		PlaySoundResult talkingSoundResult = MasterAudio.PlaySound(GlobalStates.sound_talkingcrabbymonkey);
		// The gift is given only on the first visit to this shopID; the id is added to
		// shopsVisited at once, when that list exists, so a later enable skips the gift.
		if (giveDNAHereFirstTime && !UserData.Instance.hasVisitedShopForID(shopID)) {
			if (giveDNASound != null)
				MasterAudio.PlaySoundAndForget(giveDNASound);
			if (UserData.Instance.shopsVisited != null)
				UserData.Instance.shopsVisited.Add(shopID);

			giveDNASpeechBubble.SetActive(true);
			yield return new WaitForSeconds(waitForSecondsGiveDNA);
			
			giveDNASpeechBubble.SetActive(false);
			crabby.doASingleJump();
			
			// Lets the player pick up the tossed DNA while standing idle; this is turned off again
			// after the toss.
			characterBehaviour.isAbleToTakeCollectablesEvenIfIdle = true;
			for (int i = 0; i < giveDNAAmount; ++i) {
				// Each piece spawns 0.2 above the character's first child, at the prefab's depth,
				// and is thrown toward the player 0.035 s after the previous one, so ten pieces
				// take about 0.35 s.
				Vector3 spawnAt = crabby.transform.GetChild(0).position;
				spawnAt.y += 0.2f;
				spawnAt.z = solidDNAPrefab.transform.position.z;
				Vector3 velocityToReachTarget = H.calculateBestThrowSpeed(spawnAt, characterBehaviour.playerCenterTransform.position);
				GameObject tossUpInstance = (GameObject)Instantiate(solidDNAPrefab, 
				                                                                spawnAt,
				                                                                Quaternion.identity);
				// Parented to the shop, so the pieces are deactivated along with it.
				tossUpInstance.transform.parent = transform;
				tossUpInstance.transform.localScale *= 0.8f;
				tossUpInstance.transform.Rotate(Vector3.forward, UnityEngine.Random.Range(0f, 360f), Space.Self);
				tossUpInstance.rigidbody2D.velocity = new Vector2(velocityToReachTarget.x, velocityToReachTarget.y);
				yield return new WaitForSeconds(0.035f);
			}
			
			yield return new WaitForSeconds(1.5f);

			// After a 1.5 s pause, only loaders that have store data and a loaded powerup get
			// their ribbon checked.
			for (int i = 0; i < powerupLoaders.Length; ++i) {
				PowerupStoreLoader loader = powerupLoaders[i];
				if (loader != null && loader.myData != null && loader.hasLoadedAPowerup)  {
					loader.checkShopRibbon();
				}
			}
			characterBehaviour.isAbleToTakeCollectablesEvenIfIdle = false;
		}

		normalSpeechBubble.SetActive(true);
		gui.showStoreSkipButton();

		for (int i = 0; i < powerupLoaders.Length; ++i) {
			powerupLoaders[i].EnableButtonIfPowerup();
		}
		canPurchasePowerups = true;

		if (talkingSound != null)
			MasterAudio.PlaySoundAndForget(talkingSound);

		// Polls once per frame until the skip flag or a purchase ends the stop.
		while (!gui.clickedSkipForShopInLevel && !hasPurchasedPowerup) {
			yield return null;
		}
		if (talkingSoundResult != null) {
			talkingSoundResult.ActingVariation.FadeOutNow(2);
		}
		leaveCrabby();
	}

	/// <summary>
	/// Public, so it can also be called outside atCrabbyRoutine; it closes the shop and restores
	/// the parallax, running state and input.
	/// </summary>
	public void leaveCrabby() {
		normalSpeechBubble.SetActive(false);
		crabby.doASingleJump();
		if (byebyeSound != null)
			MasterAudio.PlaySoundAndForget(byebyeSound);
		showParallaxFront();
		characterBehaviour.currentState = CharacterBehaviour.PlayerState.Running;
		// Turns back on the input that enterAreaRoutine turned off.
		levelController.setNoInput(false);
		canPurchasePowerups = false;
	}

	public override void enterArea() {
		// Starts only when the player enters from before the anchor, so entering when already past
		// it leaves input on.
		if (characterBehaviour.playerCenterTransform.transform.position.x < stopHereAnchor.position.x) {
			StartCoroutine(enterAreaRoutine());
		}
	}

	public override void exitArea() {
		// Clears skip so that the next visit to a shop area starts with skip unset.
		gui.clickedSkipForShopInLevel = false;
	}

	IEnumerator enterAreaRoutine(){
		levelController.setNoInput(true);
		// The skip button appears after 0.5 s, and it is not shown at all on a first gift visit,
		// so that visit cannot be skipped before the anchor.
		yield return new WaitForSeconds(0.5f);
		gui.storeSkipLabel.text = GlobalStates.skipString;
		if (!giveDNAHereFirstTime || UserData.Instance.hasVisitedShopForID(shopID))
			gui.showStoreSkipButton();
	}

	void hideParallaxFront() {
		if (parallaxFront == null) {
			// Falls back to the controller's parallaxFront when none is set in the inspector.
			parallaxFront = levelController.parallaxFront;
		}
		parallaxFront.SetActive(false);
	}
	void showParallaxFront() {
		if (parallaxFront == null) {
			parallaxFront = levelController.parallaxFront;
		}
		parallaxFront.SetActive(true);
	}

	
	
	/// <summary>
	/// Lowers alpha linearly from 1 to 0 over inTime, so at 0.25 s of 0.5 s it is 0.5; it then sets
	/// exactly 0, because the last frame can end short of inTime.
	/// </summary>
	IEnumerator fadeOutRenderers(Renderer[] renderers, float inTime = 0.5f) {
		float timePassed = 0;
		while (timePassed < inTime) {
			for (int i = 0; i < renderers.Length; ++i) {
				Color color = renderers[i].material.color;
				color.a = 1 - timePassed/inTime;
				renderers[i].material.color = color;
			}
			timePassed += Time.deltaTime;
			yield return null;
		}
		for (int i = 0; i < renderers.Length; ++i) {
			Color color = renderers[i].material.color;
			color.a = 0;
			renderers[i].material.color = color;
		}
	}
	/// <summary>
	/// Mirrors fadeOutRenderers, raising alpha from 0 to 1 and ending at exactly 1.
	/// </summary>
	IEnumerator fadeInRenderers(Renderer[] renderers, float inTime = 0.5f) {
		float timePassed = 0;
		while (timePassed < inTime) {
			for (int i = 0; i < renderers.Length; ++i) {
				Color color = renderers[i].material.color;
				color.a = timePassed/inTime;
				renderers[i].material.color = color;
			}
			timePassed += Time.deltaTime;
			yield return null;
		}
		for (int i = 0; i < renderers.Length; ++i) {
			Color color = renderers[i].material.color;
			color.a = 1;
			renderers[i].material.color = color;
		}
	}




}
