using UnityEngine;

public class EnemyDetector : MonoBehaviour {

    public CharacterBehaviour character;


	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void OnTriggerEnter2D(Collider2D collider)
    {
      
        // Matching is by name prefix, so any collider whose name starts with either string counts
        // as an enemy.
        if (collider.name.StartsWith(GlobalStates.EnemyString) || collider.name.StartsWith(GlobalStates.CrazyMonsterString))
        {
            // Each entering enemy collider is reported again on every trigger enter.
            character.detectedEnemy(collider.gameObject);
            
        }
       
    }
}
