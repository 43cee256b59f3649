/*
 * Manages this object's 2D box colliders so that callers identified by a hole ID can swap in
 * replacement collision shapes. Colliders are grouped in a dictionary by hole ID, and key 0 holds
 * the collider the object starts with. enableModifiedColliders switches off key 0 and switches on
 * one hole's list, while resetBoxColliders switches everything off and then switches key 0 back
 * on.
 */
using UnityEngine;
using System.Collections.Generic;

public class GroundBlock : MonoBehaviour
{
	private BoxCollider2D originalBoxCollider;
	/// <summary>
	/// Key 0 is reserved for the starting collider. A hole using ID 0 would merge its shapes into
	/// that list.
	/// </summary>
	Dictionary<int, List<HoleCollider>> collidersByHoleID;

	#region HoleCollider

	public class HoleCollider
	{
		public BoxCollider2D box;
		public int neededByHoleID;
		public HoleCollider(BoxCollider2D boxColl, int neededByHoleID = 0)
		{
			box = boxColl;
			this.neededByHoleID = neededByHoleID;
		}
	}

	#endregion
	public bool hasAddedEmptyCollder;
	private bool hasInited;
	void Awake()
	{
		init();
	}

	/// <summary>
	/// Guarded by hasInited so that each public entry point can call it. A caller arriving before
	/// Awake still gets the dictionary built once, and a later call does not replace it.
	/// </summary>
	private void init()
	{
		if(hasInited)
		{
			return;
		}

		originalBoxCollider = GetComponent<BoxCollider2D>();
		collidersByHoleID = new Dictionary<int, List<HoleCollider>>(); //int = holeID
		addBoxColliderToDictionary(0, GetComponent<BoxCollider2D>()); // 0 = callerID

		hasInited = true;
	}

	public void addBoxColliderForHole(int holeID, HoleBehaviour.BoxCollider2DParams boxParams)
	{
		init();
		originalBoxCollider.enabled = false;
		BoxCollider2D bc2d = gameObject.AddComponent<BoxCollider2D>();
		bc2d.isTrigger = false;
		bc2d.center = boxParams.center;
		bc2d.size = boxParams.size;
		addBoxColliderToDictionary(holeID, bc2d);
	}

	private void addBoxColliderToDictionary(int callerID, BoxCollider2D bc2d)
	{
		List<HoleCollider> hcList;
		
		if(collidersByHoleID.ContainsKey(callerID))
		{
			hcList = collidersByHoleID[callerID];
		}
		else
		{
			hcList = new List<HoleCollider>();
		}
		
		// Every entry starts with neededByHoleID 0 whatever its key; only markThisAsUsed changes
		// that.
		hcList.Add(new HoleCollider(bc2d));
		collidersByHoleID[callerID] = hcList;
	}

	private HoleCollider getHoleCollider(BoxCollider2D bc2d)
	{
		foreach(KeyValuePair<int, List<HoleCollider>> kvp in collidersByHoleID)
		{
			for(int i = 0; i < kvp.Value.Count; i++)
			{
				if(kvp.Value[i].box.Equals(bc2d))
				{
					return kvp.Value[i];
				}
			}
		}
		return null;
	}

	private HoleCollider getHoleColliderByHoleID(int holeID)
	{
		foreach(KeyValuePair<int, List<HoleCollider>> kvp in collidersByHoleID)
		{
			for(int i = 0; i < kvp.Value.Count; i++)
			{
				if(kvp.Value[i].neededByHoleID == holeID)
				{
					return kvp.Value[i];
				}
			}
		}
		return null;
	}



	/// <summary>
	/// boxColl must already be registered, through init or addBoxColliderForHole. Otherwise
	/// getHoleCollider returns null and the assignment throws.
	/// </summary>
	public void markThisAsUsed(int holeID, BoxCollider2D boxColl)
	{
		init();
		HoleCollider hc = getHoleCollider(boxColl);
		hc.neededByHoleID = holeID;
	}

	/// <summary>
	/// Unlike addBoxColliderForHole, this does not register the new collider, so the enable and
	/// reset methods never toggle it.
	/// </summary>
	public BoxCollider2D addBoxCollider(HoleBehaviour.BoxCollider2DParams boxParams)
	{
		if(originalBoxCollider == null)
		{
			originalBoxCollider = GetComponent<BoxCollider2D>();
		}
		originalBoxCollider.enabled = false;
		BoxCollider2D bc2d = gameObject.AddComponent<BoxCollider2D>();
		bc2d.isTrigger = false;
		bc2d.center = boxParams.center;
		bc2d.size = boxParams.size;
		return bc2d;
	}

	/// <summary>
	/// Disables the first entry tagged with this hole ID. Then, only if the hole has its own list,
	/// it turns key 0 off and the hole's colliders on.
	/// </summary>
	public void enableModifiedColliders(int holeID)
	{
		HoleCollider hc = getHoleColliderByHoleID(holeID);
		if(hc != null)
		{
			hc.box.enabled = false;
		}

		if(!collidersByHoleID.ContainsKey(holeID))
		{
			return;
		}

		List<HoleCollider> originalColliders = collidersByHoleID[0];

		for(int i = 0; i < originalColliders.Count; i++)
		{
			originalColliders[i].box.enabled = false;
		}

		List<HoleCollider> holeColliders = collidersByHoleID[holeID];
		for(int i = 0; i < holeColliders.Count; i++)
		{
			holeColliders[i].box.enabled = true;
		}
	}



	public void resetBoxColliders()
	{
		foreach(KeyValuePair<int, List<HoleCollider>> kvp in collidersByHoleID)
		{
			for(int i = 0; i < kvp.Value.Count; i++)
			{
				kvp.Value[i].box.enabled = false;
			}
		}
		List<HoleCollider> originalColliders = collidersByHoleID[0];
		for(int i = 0; i < originalColliders.Count; i++)
		{
			originalColliders[i].box.enabled = true;
		}
	}

	public void removeBoxCollider()
	{
		originalBoxCollider.enabled = false;
	}
}
