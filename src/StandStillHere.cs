/*
 * Counts the distinct colliders on chosen layers inside this trigger and tells the shared
 * CharacterBehaviour instance when the first enters and the last leaves, also calling the
 * overridable enterCart and exitCart hooks. Instance IDs keep repeated enters from counting twice.
 * Disabling while occupied runs the exit path and resets the tracking.
 */
using UnityEngine;
using System.Collections.Generic;

public class StandStillHere : MonoBehaviour
{
	public LayerMask whatLayersToCollideWith;

	protected bool inCart;
	private int collisionsInside = 0;
	protected CharacterBehaviour characterBehaviour;
	private List<int> idsInside;

	private void Start ()
	{
		characterBehaviour = CharacterBehaviour.instance;
	}

	private void OnDisable()
	{
		if(inCart)
		{
			characterBehaviour.exitedCart();
			exitCart();
			inCart = false;
			collisionsInside = 0;
			idsInside.Clear();

		}
	}

	public virtual void Awake()
	{
		// Subclasses overriding Awake must call this, or the ID list stays null.
		idsInside = new List<int>();
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		if(enabled)
		{
			// Tests the bit for the collider's layer, so layer 8 passes only if the mask includes
			// 256.
			if((whatLayersToCollideWith.value & 1 << other.gameObject.layer) != 0)
			{
				countCollisionEnter(other.GetInstanceID());

				// Only the change from zero to one fires entry; a second collider brings the count
				// to two silently.
				if(collisionsInside == 1)
				{
					characterBehaviour.enteredCart();
					enterCart();
					inCart = true;
				}
			}
		}
	}

	private void OnTriggerExit2D(Collider2D other)
	{
		if(enabled)
		{
			if((whatLayersToCollideWith.value & 1 << other.gameObject.layer) != 0)
			{
				countCollisionExit(other.GetInstanceID());
				
				// Exit fires once the last tracked collider leaves; untracked exits are ignored by
				// countCollisionExit and, while nothing was counted in, here.
				if(inCart && collisionsInside == 0)
				{
					characterBehaviour.exitedCart();
					exitCart();
					inCart = false;
				}
			}
		}
	}

	private void countCollisionEnter(int id)
	{
		if(H.intListContains(idsInside, id)) return;
		
		idsInside.Add(id);
		collisionsInside++;
	}

	private void countCollisionExit(int id)
	{
		if(!H.intListContains(idsInside, id)) return;
		
		idsInside.Remove(id);
		collisionsInside--;
	}

	public virtual void enterCart()
	{

	}

	public virtual void exitCart()
	{

	}
}
