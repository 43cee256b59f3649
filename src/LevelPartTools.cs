/*
 * Tooling for building levels: it loads level-part prefabs, swaps named objects in its own
 * hierarchy for prefab instances, and saves a generated level to the Parse "Level" class.
 * Replacement first gathers every descendant into a flat list, then swaps each object whose name
 * matches and destroys the old one. Saving runs as a coroutine in order: validate, query by
 * levelNumber, then create a new object or update the first match. The public string
 * saveToParseStatus is rewritten at each step, so it shows the progress or the last failure.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Parse;
using System.Threading.Tasks;

public class LevelPartTools : MonoBehaviour
{
    public GameObject goalPrefab;
    public LevelController levelController;
    public DRANERIXLevel generatedLevel;

    [HideInInspector]
    public bool replaceScale;
    [HideInInspector]
    public bool replaceRotaion;

    [HideInInspector]
    public bool setScaleToIdentity;
    [HideInInspector]
    public bool setRotationToIdentity;

    [HideInInspector]
    public UnityEngine.Object prefabToReplaceWith;
    [HideInInspector]
    public string gameObjectsPrefix;

    [HideInInspector]
    public int levelNumber = 0;
    [HideInInspector]
    public int distanceGoal;
    [HideInInspector]
    public float level1Percentage = 0;
    [HideInInspector]
    public float level2Percentage;
    [HideInInspector]
    public float level3Percentage;
    [HideInInspector]
    public float level4Percentage;
    [HideInInspector]
    public float level5Percentage;
    [HideInInspector]
    public int distanceBetweenMin;
    [HideInInspector]
    public int distanceBetweenMax;

    [HideInInspector]
    public bool useFixedDistanceBetweenParts = false;
    [HideInInspector]
    public int distanceBetweenParts;

    [HideInInspector]
    public bool useCustomSeed = false;
    [HideInInspector]
    public int customSeed = 0;

    [HideInInspector]
    public string saveToParseStatus = "Not saving...";
    
    void Start()
    {
    }

    void Update()
    {
    }

	public void SetAllPrefabsToActive()
	{
		// Loads every GameObject under the Resources path "LevelParts" and passes each one, with
		// true, to H.SetActiveRecursively.
		List<GameObject> all = new List<GameObject> (Resources.LoadAll<GameObject>("LevelParts"));
		
		foreach(GameObject loaded in all)
		{
			H.SetActiveRecursively(loaded, true);
		}
	}

    /// <summary>
    /// Depth-first pre-order walk: each object is appended before its children, the start object
    /// included, and the list is added to, not cleared.
    /// </summary>
    public void findAllChildrenOfParent(List<GameObject> children, GameObject parent)
    {
        children.Add(parent);
        foreach (Transform childTransform in parent.transform)
        {
            findAllChildrenOfParent(children, childTransform.gameObject);
        }
    }

    /// <summary>
    /// Puts an instance of prefab in the place of each object under this one whose name starts with
    /// prefix. The old object's rotation and scale are kept only when asked; otherwise the prefab's
    /// own are used, or identity when asked.
    /// </summary>
    public void ReplaceGameobjectsWithPrefab(string prefix, GameObject prefab, bool replaceScale, bool replaceRotation, bool setScaleToIdentity, bool setRotationToIdentity)
    {
        List<GameObject> children = new List<GameObject>();
        // The whole tree is listed before any swap, so replacements added to it later are never
        // visited; Destroy is deferred to the end of the frame, so the destroyed objects stay
        // readable while the loop runs.
        findAllChildrenOfParent(children, gameObject);
        foreach (GameObject child in children)
        {
            if (child == gameObject || !child.name.StartsWith(prefix))
            {
                continue;
            }
            GameObject replacement = (GameObject)Instantiate(prefab, child.transform.position, replaceRotation ? child.transform.rotation : prefab.transform.rotation);
            replacement.name = prefab.name;
            // Setting parent keeps the world pose given at Instantiate, so the scale and rotation
            // set below are local to the new parent.
            replacement.transform.parent = child.transform.parent;
            if (replaceScale)
            {
                replacement.transform.localScale = child.transform.localScale;
            }
            // Runs after the scale copy, so identity wins when both replaceScale and
            // setScaleToIdentity are set.
            if (setScaleToIdentity)
            {
                replacement.transform.localScale = Vector3.one;
            }
            // Likewise overrides the rotation chosen at Instantiate, even when replaceRotation was
            // set.
            if (setRotationToIdentity)
            {
                replacement.transform.localRotation = Quaternion.identity;
            }
            Destroy(child);
        }
    }

	public void saveGeneratedLevelToParse()
	{
		StartCoroutine (saveGeneratedLevelToParseRoutine ());
	}

	IEnumerator saveGeneratedLevelToParseRoutine()
	{
		if(generatedLevel == null)
		{
			saveToParseStatus = "Generate a level first!";
			yield break;
		}

		// The number is the lookup key on the server, so 0 is refused before any network call.
		if(generatedLevel.levelNumber == 0)
		{
			saveToParseStatus = "Level number can't be 0!";
			yield break;
		}
		
		DRANERIXLevel levelData = generatedLevel;
		
		saveToParseStatus = "Quering Parse for level with number " + levelData.levelNumber;
		ParseQuery<ParseObject> query = ParseObject.GetQuery("Level").WhereEqualTo("levelNumber", levelData.levelNumber);
		
		// The delegate stores each task it creates in inTask, so once the yielded coroutine
		// finishes, inTask holds the last query task and its result is read from there.
		Task inTask = null;
		yield return StartCoroutine( H.callParseFunction( delegate(System.Threading.CancellationToken tok) 
		                                                 {
			return inTask = query.FirstOrDefaultAsync(tok);
		}, 5, 20) );
		
		var pRes = (Task<ParseObject>) inTask;
		
		
		// A faulted or canceled query ends the routine, and nothing is written to the server.
		if (pRes.IsFaulted || pRes.IsCanceled) {
			saveToParseStatus = "Parse connection error.";
			yield break;
		}
		
		// FirstOrDefaultAsync gives null when no Level has this number, which picks the create
		// branch; otherwise the first match is updated in place.
		if (pRes.Result == null) {
			saveToParseStatus = "Creating new level on server.";
			// Level not found, create a new one.
			ParseObject newParseLevel = new ParseObject("Level");
			
			levelData.fillNewParseLevel(newParseLevel);
			
			// Reset so the success report below reads the save task, not the earlier query task.
			inTask = null;
			yield return StartCoroutine( H.callParseFunction( delegate(System.Threading.CancellationToken tok) 
			                                                 {
				return inTask = newParseLevel.SaveAsync(tok);
			}, 5, 20) );
			
			// The reported success is whatever H.isTaskCompleted returns for the save task.
			saveToParseStatus = "Saved new level. Success: " + H.isTaskCompleted(inTask);
		} else {
			saveToParseStatus = "Updating level on server.";
			// Update level
			ParseObject parseLevel = pRes.Result;
			
			levelData.fillExistingParseLevel(parseLevel);
			
			inTask = null;
			yield return StartCoroutine( H.callParseFunction( delegate(System.Threading.CancellationToken tok) 
			                                                 {
				return inTask = parseLevel.SaveAsync(tok);
			}, 5, 20) );
			
			saveToParseStatus = "Updated level. Success: " + H.isTaskCompleted(inTask);
		}
	}
}
