/*
 * Places and animates the map character next to level markers. It can jump straight to a level or
 * to the path point just before one, and it can walk a level's path points one by one before
 * stepping to its offset spot. Regular levels use the public x/y offsets, while special levels use
 * a fixed offset. Path points get +0.5 added to y, and the last step of animateToNextLevel takes
 * that 0.5 away again.
 */
using UnityEngine;
using System.Collections;

public class MapCharacaterController : MonoBehaviour {
	
	public float xOffsetRelativeToLevel = 1f;
	public float yOffsetRelativeToLevel = -1f;
	/// <summary>
	/// Seconds per path segment in animateToNextLevel. The closing step takes twice as long.
	/// </summary>
	public float timeToTraverseOnePoint = 0.5f;
	
	void Start () {
		
	}
	
	public void moveToBeforeEndOfLevel(Level level, Level beforeThisLevel) {
		// Example: with five path points, i is 3. With fewer than two points, i is below zero and
		// the else branch runs, which needs beforeThisLevel to have at least one point.
		int i = level.mnrLevel.pointsToThisGUILevel.Count - 2; // next to last
		
		if(i >= 0 && i < level.mnrLevel.pointsToThisGUILevel.Count) {
			transform.position = new Vector3(level.mnrLevel.pointsToThisGUILevel[i].x, level.mnrLevel.pointsToThisGUILevel[i].y + 0.5f, transform.position.z);
		}
		// Stand on the one before
		else {
			transform.position = new Vector3(
				beforeThisLevel.mnrLevel.pointsToThisGUILevel[beforeThisLevel.mnrLevel.pointsToThisGUILevel.Count-1].x + xOffsetRelativeToLevel,
			 	beforeThisLevel.mnrLevel.pointsToThisGUILevel[beforeThisLevel.mnrLevel.pointsToThisGUILevel.Count-1].y + yOffsetRelativeToLevel, 
				transform.position.z);
		}
	}
	
	public void moveToLevel(Level level) {
		if(level.mnrLevel.isSpecialLevel) {
			// Special levels use a fixed offset in place of the public ones, the same offset
			// animateToNextLevelEnding uses.
			transform.position = new Vector3(level.getXYLocation().x-0.126f, level.getXYLocation().y-0.674f, transform.position.z);
		}
		else {
			transform.position = new Vector3(level.getXYLocation().x + xOffsetRelativeToLevel, level.getXYLocation().y + yOffsetRelativeToLevel, transform.position.z);
		}
	}
	
	public IEnumerator animateToNextLevelEnding(Level level) {
		Vector3 endPos = new Vector3(level.getXYLocation().x + xOffsetRelativeToLevel, level.getXYLocation().y + yOffsetRelativeToLevel, transform.position.z);
		if(level.mnrLevel.isSpecialLevel) {
			endPos = new Vector3(level.getXYLocation().x-0.126f, level.getXYLocation().y-0.674f, transform.position.z);
		}
		yield return StartCoroutine(H.SmoothMoveToVectorRoutineNoZ(transform,endPos,1f));
	}
	
	public IEnumerator animateToNextLevel(Level level) {
		// move the character to every point first
		for(int i = 0;i<level.mnrLevel.pointsToThisGUILevel.Count;i++) {
			Vector3 startPos = transform.position;
			Vector3 endPos = new Vector3(level.mnrLevel.pointsToThisGUILevel[i].x, level.mnrLevel.pointsToThisGUILevel[i].y + 0.5f, transform.position.z);
			float time = 0f;
			
			// Time grows by deltaTime / timeToTraverseOnePoint each frame, so a segment takes
			// about that many seconds. Because Lerp usually stops short of 1, the position is
			// snapped to endPos after the loop.
			while(time < 1) {
				transform.position = Vector3.Lerp(startPos,endPos,time);
				time += Time.deltaTime / timeToTraverseOnePoint;
				yield return null;
			}
			transform.position = endPos;
		}
		
		// finally move the character towards the level	
		Vector3 startPosFinal = transform.position;
		// Steps from the last path point by the offsets, and the -0.5 takes back the lift that was
		// added to path points.
		Vector3 endPosFinal = new Vector3(
			transform.position.x + xOffsetRelativeToLevel,
			transform.position.y + yOffsetRelativeToLevel - 0.5f, 
			transform.position.z);
		float timeFinal = 0f;
			
		while(timeFinal < 1) {
			transform.position = Vector3.Lerp(startPosFinal,endPosFinal,timeFinal);
			timeFinal += Time.deltaTime / timeToTraverseOnePoint / 2;
			yield return null;
		}
		transform.position = endPosFinal;
		yield return null;
	}
}
