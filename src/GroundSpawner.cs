/*
 * Lays a row of ground tiles below a given position, and can measure a pooled ground block's width
 * from its collider.
 */
using UnityEngine;

public class GroundSpawner : MonoBehaviour {
	public string groundToSpawn;
	public GameObject parentToSet;
	float blockWidth;
	float lastBlockPositionedAt;
	// Use this for initialization
	void Start () {
	
	}

	void FixedUpdate()
	{

	}

	void setBlockWidth()
	{
		// The block is taken from SmartPool only to read its BoxCollider2D width and goes straight
		// back.
		GameObject block = SmartPool.Spawn(groundToSpawn);
		blockWidth = block.transform.GetComponent<BoxCollider2D>().size.x;
		SmartPool.Despawn(block);
	}

	void Spawn()
	{
		
	}

	public void retry()
	{
	}

	Vector2[] SpriteLocalToWorld(Sprite sprite, GameObject owner)
	{
		// Adds the owner's world position to the sprite's local bounds; corners[0] is the
		// lower-left and corners[1] the upper-right corner, with the owner's rotation and scale
		// not applied.
		Vector3 offset = owner.transform.position;
		Vector2[] corners = new Vector2[2];
		corners[0] = offset+sprite.bounds.min;
		corners[1] = offset+sprite.bounds.max;
		return corners;
	}
	
	public void spawnGroundBeneathPosition(Vector3 spawnPosition)
	{
		// Eleven tiles, i from -5 to 5, 0.36 apart, span 1.8 units either side of spawnPosition.x,
		// 10 units below the main camera and at z 20.
		for(int i=-5;i<=5;i++)
		{
			Vector3 spawnAt = new Vector3(spawnPosition.x,Camera.main.transform.localPosition.y-10,20);
			spawnAt.x += 0.36f*i;
			GameObject groundTile =  Instantiate(Resources.Load<GameObject>("MidlleSquareTest2"), spawnAt, Quaternion.identity) as GameObject;
			groundTile.transform.localScale = new Vector3(0.3623308f,0.3598543f,1);
		}
	}
}
