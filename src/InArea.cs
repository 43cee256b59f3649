using UnityEngine;
using System.Collections.Generic;

/** Base class for making objects that have a trigger area that could 'flip' a state
 * or make sth else happen. It uses a LayerMask to determine the layer to interact with. Note attached
 * object should have a collider2d (so it could actually trigger the logic behaviour of this class).
 * 
 * This script takes into account the 'active' check of the game object.
 * 
 * This class just has the logic to control wether or not an area has been enterd. Children
 * could implement their own enterArea and exitArea methods to make use of the logic check.
 * 
 */ 

public class InArea : MonoBehaviour
{
	public LayerMask whatLayersToCollideWith;
	
	/** If the character is in the area */
	protected bool inArea;
	
	/** collisions to count how many times the character has entered exited the a rea */
	private int collisionsInside = 0; 
	
	protected CharacterBehaviour characterBehaviour;

    /** Needed for UNITY 5 SINCE OTH OTHER IT CAN COUNT SOMETHING THAT HAS ALREADY BEEN COUNTED */
    private List<int> idsInside;

	public virtual void Start() 
	{
		characterBehaviour = CharacterBehaviour.instance;

	}

    public virtual void Awake()
    {
        idsInside = new List<int>();
    }

    public void reset()
	{
		// exitArea is called even when nothing is inside, unlike OnDisable.
		exitArea ();
		inArea = false;
		collisionsInside = 0;
        idsInside.Clear();
	}
	
	void OnDisable () {
		if (inArea) {
			exitArea ();
			inArea = false;
			collisionsInside = 0;
            idsInside.Clear();
        }
	}
	
	void OnTriggerEnter2D ( Collider2D other ) {
		if (enabled) {  
			if ((whatLayersToCollideWith.value & (1 << other.gameObject.layer)) != 0) { 
				if (!characterBehaviour.isDeadOrLostLife()) {
                    /*
                     * NOTE: we don't check the tag because "Character" can be a pre-filled */

                    countCollisionEnter(other.GetInstanceID());
					// enterArea fires only on the first collider in; a second collider arriving
					// adds to the count without calling it again.
					if (collisionsInside == 1) {
						enterArea ();
						inArea = true;
					}
				}
			}
		}
	}
	
	
	void OnTriggerExit2D ( Collider2D other ) { 

		// Exits are counted even while the character is dead or has lost a life, so an earlier
		// enter is still balanced.
		if ((whatLayersToCollideWith.value & (1 << other.gameObject.layer)) != 0 ) {
			/* Remove in any case just in case we don't get a COLLISION enter for some reason.
			 * The isDeadOrLostLife call takes into account preGameEpMov which would mess up the counter
			 * if we didn't 
			 */
			countCollisionExit(other.GetInstanceID());
			if (collisionsInside == 0) { 
				exitArea ();
				inArea = false;
			}
			
		} 
		
	}

    /* Avoiding entering twice for the same id  */
    private void countCollisionEnter(int id)
    {
        // Instance ids make a collider that enters twice count only once, keeping the counter
        // equal to the number of distinct colliders inside.
        if (H.intListContains(idsInside, id)) return; 
        idsInside.Add(id);
        collisionsInside += 1;
    }

    /* Avoiding leaving twice for the same id */

    private void countCollisionExit(int id)
    {
        // An exit from a collider never counted is ignored, so the counter never drops below zero.
        if (!H.intListContains(idsInside, id)) return;
        idsInside.Remove(id);
        collisionsInside -= 1;
    }

    public virtual void enterArea () {}

	public virtual void exitArea () {}
}
