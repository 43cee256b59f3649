// Stand-in for the SmartPool object pool: one pool object in the scene for each prefab; Spawn reuses despawned copies, Despawn deactivates them.
using System.Collections.Generic;
using UnityEngine;

public class SmartPool : MonoBehaviour
{
	/// <summary>The name that Spawn looks the pool up by; the prefab's name when empty.</summary>
	public string poolName;
	public GameObject prefab;

	static readonly List<SmartPool> pools = new List<SmartPool>();
	readonly List<GameObject> spawned = new List<GameObject>();
	readonly Stack<GameObject> despawned = new Stack<GameObject>();

	string PoolName => string.IsNullOrEmpty(poolName) && prefab != null ? prefab.name : poolName;

	void OnEnable() { if (!pools.Contains(this)) pools.Add(this); }
	void OnDisable() => pools.Remove(this);

	static SmartPool Find(string name)
	{
		pools.RemoveAll(p => p == null);
		return pools.Find(p => p.PoolName == name);
	}

	/// <summary>An active copy of the pool's prefab, a despawned one when there is one; null for an unknown pool.</summary>
	public static GameObject Spawn(string poolName)
	{
		var pool = Find(poolName);
		if (pool == null) { Debug.LogWarning("SmartPool: no pool named " + poolName); return null; }
		return pool.SpawnItem();
	}

	GameObject SpawnItem()
	{
		GameObject item = null;
		while (despawned.Count > 0 && item == null) item = despawned.Pop();
		if (item == null)
		{
			item = Instantiate(prefab);
			item.name = prefab.name;
			item.transform.parent = transform;
		}
		spawned.Add(item);
		item.SetActive(true);
		return item;
	}

	/// <summary>Deactivates the object and keeps it for the next Spawn; one that no pool made is destroyed.</summary>
	public static void Despawn(GameObject item)
	{
		if (item == null) return;
		pools.RemoveAll(p => p == null);
		var pool = pools.Find(p => p.spawned.Contains(item));
		if (pool == null) { Destroy(item); return; }
		pool.spawned.Remove(item);
		item.SetActive(false);
		pool.despawned.Push(item);
	}
}
