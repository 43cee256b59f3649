using UnityEngine;

/// <summary>
/// One level's progress; isDirty tells the saver whether this record needs storing.
/// </summary>
[System.Serializable]
public class LevelResult {
	public string objectID;
	private int _levelScore;//current score since starting the level
	private int _levelStars;//current stars gained in this level
	private int _levelFluffiesSaved;//current fluffies saved by this character
	private int _levelNumber;//level identifier
	private bool _completed = false;//is this level completed or not

	/* Flag that tells us whether this level result has changed since it was created
	 * */
	public bool isDirty;

	/* Default constructor needed for de-serialisation */
	public LevelResult()
	{

	}

	/* Create a result manually */
	public LevelResult(int number, int score, int stars, int fluffiesSaved, bool isCompleted, string id)
	{
		_levelNumber = number;
		_levelScore = score;
		_levelStars = stars;
		_levelFluffiesSaved = fluffiesSaved;
		_completed = isCompleted;
		objectID = id;

		// Clearing the flag last overrides nothing here since fields are set directly, so a
		// freshly built result counts as unchanged.
		isDirty = false;
	}

	/* Current score getter/setter */
	public int levelScore 
	{ 
		get{
			return _levelScore;
		} 
		set{
			_levelScore = value;
			// Any assignment marks the record dirty, even when the value is unchanged.
			isDirty = true;
		}
	}
	/* Current stars getter/setter */
	public int levelStars 
	{ 
		get{
			return _levelStars;
		} 
		set{
			_levelStars = value;
			isDirty = true;
		}
	}
	/* Current fluffied saved getter/setter */
	public int levelFluffiesSaved 
	{ 
		get{
			return _levelFluffiesSaved;
		} 
		set{
			_levelFluffiesSaved = value;
			isDirty = true;
		}
	}
	/* Level number getter/setter */
	public int levelNumber 
	{ 
		get{
			return _levelNumber;
		} 
		set{
			_levelNumber = value;
			isDirty = true;
		}
	}
	/* Completed getter/setter */
	public bool completed 
	{ 
		get{
			return _completed;
		} 
		set{
			_completed = value;
			isDirty = true;
		}
	}

	/* Create a new LevelResult object */
	public static LevelResult createNew(int number, int score, int stars, int fluffiesSaved, bool isCompleted)
	{
		// Goes through the property setters, so unlike the constructor the new result starts dirty
		// and will be stored.
		return new LevelResult {
			levelNumber = number,
			levelScore = score,
			levelStars = stars,
			levelFluffiesSaved = fluffiesSaved,
			completed = isCompleted
		};
	}
}
