/*
 * Drives one fluffy: its state (Sad, Happy or Shadow) picks which object groups are active and how
 * its sprites are tinted. While it is Happy and jumpRandomly is set, maybeJump and invokeMaybeJump
 * reschedule each other to toggle a jump animation at random. A Sad fluffy counts potions that
 * enter its trigger and turns Happy when the count reaches potionsReq. An optional label, spawned
 * by a coroutine, shows how many potions are still needed.
 */
using UnityEngine;
using System.Collections;

public class FluffyBehaviour : MonoBehaviour
{
	[HideInInspector]
	public bool isShowingPotionsLeft;
	private Vector3 positionForPotionsLeft;
	[HideInInspector]
	public StarToSkyBehaviour starToSky;

	[HideInInspector]
	public int potionsReq;
	[HideInInspector]
	public int fluffyID;
	
	/// <summary>
	/// Only grows in OnTriggerEnter2D and is never reset, so it counts potions over the whole life
	/// of this component.
	/// </summary>
	int potionsTaken;
	public enum FluffyState
	{
		Sad,Happy,Shadow
	}
	
	public FluffyState fluffyState = FluffyState.Sad;
	public bool jumpWhileHappy = true;
	public bool jumpRandomly;
	public int jumpChance=2;
	public string fluffyName;
	
	public GameObject[] happyObjects;
	public GameObject[] sadObjects;
	public GameObject[] shadowObjects;
	public SpriteRenderer[] shadowSprites;
	public Color shadowColor;
	public Color defaultColor;

	private Animator animator;
	
	private GameObject potionsLeftGameObject;
	private TextMesh potionsReqLeftTextMesh;
	private GameObject happyEffect;
	private GameObject sadEffect;
	/// <summary>
	/// The animator is first fetched here, so switchFluffyState calls made before Start skip the
	/// jump setup, and this call does it instead.
	/// </summary>
	void Start () {
		positionForPotionsLeft = new Vector3(-0.00756073f, -0.6788112f, -1);
		animator = GetComponent<Animator> ();
		setAnimatorTrigger ();
		setRandomAnimations ();
	}

	public void maybeJump()
	{
		if(fluffyState.Equals(FluffyState.Happy) && jumpRandomly && gameObject.activeInHierarchy)
		{
			// Random.Range with ints excludes 10, giving 0 to 9; with jumpChance 2 only 0 and 1
			// jump, a 20 percent chance.
			jumpWhileHappy = Random.Range(0,10) < jumpChance;
			animator.SetBool(GlobalStates.fluffyHappyJumpAnimationString,jumpWhileHappy);
			// Rescheduling happens only inside this branch, so the loop stops once the fluffy is
			// no longer Happy, jumpRandomly is cleared or it leaves the active hierarchy.
			invokeMaybeJump(Random.Range(2f,4f));
		}
	}

	public void invokeMaybeJump(float time)
	{
		// Invoke looks the method up by its name, so renaming maybeJump stops the loop without any
		// error.
		Invoke("maybeJump",time);
	}
	
	void Update () {
	
	}
	
	/// <summary>
	/// Each branch first disables the other states' objects and then enables its own. Sad and Happy
	/// restore defaultColor, and Shadow tints the shadowSprites with shadowColor.
	/// </summary>
	public void switchFluffyState(bool waitForFirstJump=false)
	{
		if(fluffyState.Equals(FluffyState.Sad))
		{
			for(int i=0;i<happyObjects.Length;i++)
				happyObjects[i].SetActive(false);
			
			for(int i=0;i<shadowObjects.Length;i++)
				shadowObjects[i].SetActive(false);
				
			for(int i=0;i<shadowSprites.Length;i++)
				shadowSprites[i].color = defaultColor;
				
			for(int i=0;i<sadObjects.Length;i++)
				sadObjects[i].SetActive(true);
		}
		else if(fluffyState.Equals(FluffyState.Happy))
		{
			for(int i=0;i<sadObjects.Length;i++)
				sadObjects[i].SetActive(false);
			
			for(int i=0;i<shadowObjects.Length;i++)
				shadowObjects[i].SetActive(false);
				
			for(int i=0;i<shadowSprites.Length;i++)
				shadowSprites[i].color = defaultColor;
				
			for(int i=0;i<happyObjects.Length;i++)
				happyObjects[i].SetActive(true);
			
		}
		else if(fluffyState.Equals(FluffyState.Shadow))
		{
			for(int i=0;i<happyObjects.Length;i++)
				happyObjects[i].SetActive(false);
			
			for(int i=0;i<sadObjects.Length;i++)
				sadObjects[i].SetActive(false);
				
			for(int i=0;i<shadowObjects.Length;i++)
				shadowObjects[i].SetActive(true);
				
			for(int i=0;i<shadowSprites.Length;i++)
				shadowSprites[i].color = shadowColor;
		}
		
		// The animator is null until Start has run, for example when BackyardController switches
		// the state first.
		if(animator != null)
			setAnimatorTrigger (waitForFirstJump);
		
		setRandomAnimations ();
	}
	
	private void setRandomAnimations()
	{
		if(fluffyState.Equals(FluffyState.Happy))
		{
			// Every animator under the eyes starts at the same random point of its current state.
			// Shadow falls to the else branch and uses SadEyes.
			float randomNormTime = Random.Range(0f,1f);
			// Relies on the hierarchy first child, then its first child, then a child named
			// HappyEyes; if any is missing this line throws.
			Animator[] animators = transform.GetChild(0).GetChild(0).FindChild("HappyEyes").GetComponentsInChildren<Animator>();
		
			for(int i=0;i<animators.Length;i++)
			{
				animators[i].Play(animators[i].GetCurrentAnimatorStateInfo(0).nameHash,0,randomNormTime);
			}
		}
		else
		{
			float randomNormTime = Random.Range(0f,1f);
			Animator[] animators = transform.GetChild(0).GetChild(0).FindChild("SadEyes").GetComponentsInChildren<Animator>();
		
			for(int i=0;i<animators.Length;i++)
			{
				animators[i].Play(animators[i].GetCurrentAnimatorStateInfo(0).nameHash,0,randomNormTime);
			}
		}
	}
	
	private void setAnimatorTrigger(bool waitForFirstJump=false)
	{
		// Any state other than Happy, or jumping turned off, clears the jump bool; the else branch
		// runs only when a Happy fluffy may jump at random.
		if(!jumpRandomly || fluffyState.Equals(FluffyState.Sad) || fluffyState.Equals(FluffyState.Shadow) || !jumpWhileHappy)
			animator.SetBool(GlobalStates.fluffyHappyJumpAnimationString,false);
		else if(jumpRandomly)
		{
			// After a potion has just made the fluffy happy, the first random check waits 0.8 to
			// 2.3 seconds rather than 0 to 1.5.
			if(waitForFirstJump)
				invokeMaybeJump(Random.Range(0.8f,2.3f));
			else
				invokeMaybeJump(Random.Range(0f,1.5f));
		}
	}
	
	void OnTriggerEnter2D(Collider2D other)
	{
		// Potions count only while the fluffy is Sad, so any potion after the switch to Happy is
		// ignored and kept.
		if(other.gameObject.layer == CharacterBehaviour.CollectableRigidLayer && fluffyState.Equals(FluffyState.Sad) && other.gameObject.GetComponent<PotionBehaviour>() != null)
		{
			potionsTaken++;
			// Equality, not at-least, triggers the change. For example, with potionsReq 3 the
			// third potion switches the state and starts the jump loop with the delayed first
			// check.
			if(potionsTaken == potionsReq)
			{
				fluffyState = FluffyState.Happy;
				switchFluffyState(true);
				
				if(starToSky != null)
				{
					starToSky.play();
					MasterAudio.PlaySoundAndForget(GlobalStates.sound_star);
				}
				MasterAudio.StopAllOfSound(GlobalStates.sound_fluffiesEnding);
				MasterAudio.PlaySoundAndForget(GlobalStates.sound_fluffiesHappy);
				animator.SetBool(GlobalStates.fluffySingleJumpAnimationString,true);
				if(happyEffect != null) happyEffect.SetActive(true);
			}

			MasterAudio.PlaySoundAndForget(GlobalStates.sound_pickupPotion);
			updatePotionsReqLeftLabel();
			// The potion is destroyed only after the label update, and only when it was counted.
			Destroy(other.gameObject);
		}
	}

	public void checkIfStillSad()
	{
		// sadEffect exists only after spawnHappyAndSadEffects has got through its first frame, so
		// before that nothing is shown.
		if(potionsTaken < potionsReq && sadEffect != null)
		{
			sadEffect.SetActive(true);
		}
	}

	public void showPotionsLeft(float yOffset=0) {
		if(isShowingPotionsLeft) return;
		isShowingPotionsLeft = true;
		StartCoroutine (spawnPotionsLeft (yOffset));
	}

	IEnumerator spawnHappyAndSadEffectRoutine()
	{
		happyEffect = Instantiate(Resources.Load<GameObject>("FluffyHappyEffect")) as GameObject;
		happyEffect.transform.parent = transform;
		// Each effect is parented and then left for one frame before its local scale, rotation and
		// position are set to sit at z -1 in front of the fluffy.
		yield return null;
		
		happyEffect.transform.localScale = Vector3.one;
		happyEffect.transform.localRotation = Quaternion.identity;
		happyEffect.transform.localPosition = new Vector3(0,0,-1);

		sadEffect = Instantiate(Resources.Load<GameObject>("FluffySadEffect")) as GameObject;
		sadEffect.transform.parent = transform;
		yield return null;
		sadEffect.transform.localScale = Vector3.one;
		sadEffect.transform.localRotation = Quaternion.identity;
		sadEffect.transform.localPosition = new Vector3(0,0,-1);
	}

	public void spawnHappyAndSadEffects()
	{
		StartCoroutine (spawnHappyAndSadEffectRoutine ());
	}

	IEnumerator spawnPotionsLeft(float yOffset=0)
	{
		potionsLeftGameObject = Instantiate(Resources.Load<GameObject>("FluffyPotionsLeft")) as GameObject;
		potionsLeftGameObject.transform.parent = transform;
		// Until this resumes, potionsReqLeftTextMesh is still null, so label updates from potion
		// pickups are skipped and caught up below.
		yield return null;
		
		Vector3 labelLocalPosition = positionForPotionsLeft;
		labelLocalPosition.y += yOffset;
		potionsLeftGameObject.transform.localScale = Vector3.one;
		potionsLeftGameObject.transform.localRotation = Quaternion.identity;
		potionsLeftGameObject.transform.localPosition = labelLocalPosition;
		
		potionsReqLeftTextMesh = potionsLeftGameObject.transform.GetComponentInChildren<TextMesh>();
		updatePotionsReqLeftLabel();
	}
	
	void updatePotionsReqLeftLabel()
	{
		// Also returns early while the label is still being spawned, because the flag is set
		// before the text mesh is looked up; spawnPotionsLeft updates the label once it is.
		if(!isShowingPotionsLeft || potionsReqLeftTextMesh == null)
			return;
		
		// For example potionsReq 5 with 2 taken shows "x 3"; at zero or below the whole label
		// object is hidden.
		int potionsReqLeft = potionsReq - potionsTaken;
		if(potionsReqLeft > 0) {
			potionsReqLeftTextMesh.text = "x " + potionsReqLeft;
		} else {
			potionsLeftGameObject.SetActive(false);
		}
	}
	
	public void setupForNGUICamera()
	{
		jumpWhileHappy = false;
		// Places the potions label 1.4 units lower than usual and sets jumpWhileHappy to false, so
		// setAnimatorTrigger keeps the jump bool off.
		showPotionsLeft(-1.4f);
		fixLayersForNGUICamera();
	}
	
	private void fixLayersForNGUICamera()
	{
		// Includes inactive children. The 9000 is added on each call, so calling this twice raises
		// the sorting order by 18000.
		SpriteRenderer[] spriteRenderers = GetComponentsInChildren<SpriteRenderer>(true);
		for (int i=0;i<spriteRenderers.Length;i++) {
			SpriteRenderer sprite = spriteRenderers[i];
			sprite.sortingOrder+=9000;
		}
		
		SetLayerRecursively(gameObject,LayerMask.NameToLayer("UI"));
	}
	private void SetLayerRecursively(GameObject root, int newLayer)
	{
		if (null == root)
		{
			return;
		}
		
		root.layer = newLayer;
		
		// Walks the whole child tree depth first, so every descendant ends up on the same layer as
		// the root.
		foreach (Transform child in root.transform)
		{
			if (null == child)
			{
				continue;
			}
			SetLayerRecursively(child.gameObject, newLayer);
		}
	}

	public void startJumping()
	{
		jumpRandomly = true;
		setAnimatorTrigger ();
	}
	
	public void doASingleJump()
	{
		animator.SetTrigger(GlobalStates.fluffySingleJumpAnimationString);
	}
}
