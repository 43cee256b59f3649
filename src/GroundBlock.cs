using UnityEngine;
using System.Collections.Generic;

public class GroundBlock : MonoBehaviour
{
	private BoxCollider2D originalBoxCollider;
	/// <summary>
	/// Keyed by hole ID. Key 0 holds the original collider, which every reset turns back on.
	/// </summary>
	Dictionary<int, List<HoleCollider>> dict;

	#region HoleCollider

	public class HoleCollider
	{
		public BoxCollider2D box;
		/// <summary>
		/// Zero means no hole has claimed this collider.
		/// </summary>
		public int isNeededByHole;
		public HoleCollider(BoxCollider2D boxColl, int isNeededByOtherHole = 0)
		{
			box = boxColl;
			isNeededByHole = isNeededByOtherHole;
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
	/// Runs once. Public methods call it too, since they can be reached before Awake.
	/// </summary>
	private void init()
	{
		if(hasInited)
		{
			return;
		}

		originalBoxCollider = GetComponent<BoxCollider2D>();
		dict = new Dictionary<int, List<HoleCollider>>(); //int = holeID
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
		
		if(dict.ContainsKey(callerID))
		{
			hcList = dict[callerID];
		}
		else
		{
			hcList = new List<HoleCollider>();
		}
		
		hcList.Add(new HoleCollider(bc2d));
		dict[callerID] = hcList;
	}

	private HoleCollider getHoleCollider(BoxCollider2D bc2d)
	{
		foreach(KeyValuePair<int, List<HoleCollider>> kvp in dict)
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
		foreach(KeyValuePair<int, List<HoleCollider>> kvp in dict)
		{
			for(int i = 0; i < kvp.Value.Count; i++)
			{
				if(kvp.Value[i].isNeededByHole == holeID)
				{
					return kvp.Value[i];
				}
			}
		}
		return null;
	}



	public void markThisAsUsed(int holeID, BoxCollider2D boxColl)
	{
		init();
		HoleCollider hc = getHoleCollider(boxColl);
		hc.isNeededByHole = holeID;
	}

	/// <summary>
	/// Unlike addBoxColliderForHole, the new collider is not added to the dictionary.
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
	/// Turns off the collider claimed by this hole. Then, only if colliders are registered under
	/// this ID, it swaps the key 0 colliders for them.
	/// </summary>
	public void enableModifiedColliders(int holeID)
	{
		HoleCollider hc = getHoleColliderByHoleID(holeID);
		if(hc != null)
		{
			hc.box.enabled = false;
		}

		if(!dict.ContainsKey(holeID))
		{
			return;
		}

		List<HoleCollider> hcList = dict[0];

		for(int i = 0; i < hcList.Count; i++)
		{
			hcList[i].box.enabled = false;
		}

		List<HoleCollider> hcList2 = dict[holeID];
		for(int i = 0; i < hcList2.Count; i++)
		{
			hcList2[i].box.enabled = true;
		}
	}



	public void resetBoxColliders()
	{
		// All colliders go off before key 0 comes back. Reversing the order would leave every
		// collider disabled.
		foreach(KeyValuePair<int, List<HoleCollider>> kvp in dict)
		{
			for(int i = 0; i < kvp.Value.Count; i++)
			{
				kvp.Value[i].box.enabled = false;
			}
		}
		List<HoleCollider> hcList2 = dict[0];
		for(int i = 0; i < hcList2.Count; i++)
		{
			hcList2[i].box.enabled = true;
		}
	}

	public void removeBoxCollider()
	{
		originalBoxCollider.enabled = false;
	}
}
