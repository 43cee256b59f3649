/*
 * Moves and zooms an orthographic camera each frame in one of three modes: centring on the fluffy
 * transform, following the player, or holding the height that rests the view's bottom edge on
 * camBottomLimit. Start sizes the view so it spans camWidth world units across and derives the
 * zoom range. Player follow places the player a height-dependent fraction up the view, zooms out
 * in bands near the top and bottom edges, and smooth-damps toward the target. A target more than
 * 25 units away hands off to a timed coroutine. A named coroutine animates a caller-owned vertical
 * offset.
 */
using UnityEngine;
using System.Collections;

public class CameraController : MonoBehaviour {

	public float customTargetOrtho;
	public bool customOrthoSize;
	
	public Transform player;
	public Transform camBottomLimit;
	
	public bool followPlayer = false;
	
	public float cameraHeight;
	/// <summary>
	/// Set from the width calculation, but follow and level-ending code overwrite it with the
	/// current orthographicSize, so while zoomed it can differ from cameraHeight / 2.
	/// </summary>
	private float halfCamHeight;
	
	public bool centerOnPlayer;
	public bool centerOnFluffy;
	public Transform fluffy;
	
	public Transform playerCenterTransform;

	public CharacterBehaviour characterBehaviour;
	
	public float dampTime = 0.15f;
	/// <summary>
	/// Recomputed every follow frame from the vertical distance; dontFollowAnything reuses the last
	/// value.
	/// </summary>
	private float dampTimeY = 0.15f;
	public float dampYMin;
	public float dampYMax;
	public float dampYDistanceMax;
	
	private Vector3 velocity = Vector3.zero;
	
	public float playerYdirOffset = 6.0f;
	/// <summary>
	/// The target centre is playerX + width/2 - width * this, so the player sits this many view
	/// widths right of the left edge; with 0.3 the player is 30% across.
	/// </summary>
	public float playerXdirOffset = 12f;
	
	public float camBottomCoord = 5f;
	public float camWidth = 35.5f;
	
	/// <summary>
	/// SmoothDamp velocities are kept between frames so that motion stays continuous.
	/// </summary>
	private float velocityX = 0.0F;
    private float velocityY = 0.0F;
    private float velocityOrtho = 0.0F;
    public float dampTimeZoom = 0.30F;
    
    /// <summary>
    /// orthoSizeMin is the size at Start; orthoSizeMax is that size times zoomAmountMax.
    /// </summary>
    private float orthoSizeMin;
    private float orthoSizeMax;
    
    /// <summary>
    /// These are offsets from the current top and bottom edges. With the defaults, the top band
    /// spans from 5 units below the top edge up to the edge, and the bottom band spans from the
    /// bottom edge to 5 units above it.
    /// </summary>
    public float zoomTopUpperLimit = 0;
    public float zoomTopLowerLimit = -5;
    public float zoomBottomUpperLimit = 5;
    public float zoomBottomLowerLimit = 0;

	public float restartDamp = 0.15f;

	[HideInInspector]
	public float startDamp;

	public bool isSmoothLerpingToPlayer = false;

	public bool instantMoveAndScale = false;

	public float lastDist;

	[HideInInspector]
	public float useThisSmoothLerp = 0.0f;

	[Range(0,1)]
	public float percentFromBottomLowerLimit = 0.4f; //in percentage from 0 to 1
	[Range(0,1)]
	public float percentFromBottomUpperLimit = 0.8f;
	/// <summary>
	/// Player y is divided by the sum of these two limits. With a sum of 61.4, y = 30.7 gives 0.5,
	/// so the framing fraction is 0.4 + 0.4 * 0.5 = 0.6. The fraction is not clamped, so a player
	/// below 0 or above the sum lands outside 0.4–0.8.
	/// </summary>
	public float percentFromBottomMeterYLowerLimit = 1.4f;
	public float percentFromBottomMeterYUpperLimit = 60f;
	
	public float unityMetersFromGround = 2f;
	[Range(1,3)]
	public float zoomAmountMax = 1.5f;
	
	public float playerCenterYOffset = 0f;

	/// <summary>
	/// The offset coroutine is started and stopped by this name, so StopCoroutine(string) can find
	/// it.
	/// </summary>
	private string coroutineString = "smoothlyChangeYOffset";
	/// <summary>
	/// The ID of the caller that owns the current offset. 0 means no caller owns it.
	/// </summary>
	private int lastCaller = 0;
	/// <summary>
	/// A coroutine started by name takes no arguments, so its target and duration are passed
	/// through these fields.
	/// </summary>
	private float passedOffset;
	private float passedInTime;

    void Start() {
    	
    	// orthographicSize is half the view height. For example, 35.5 wide at a 16:9 aspect gives
    	// a height of about 19.97 and a size of about 9.98. The call also sets cameraHeight and
    	// halfCamHeight, which the next line relies on.
    	Camera.main.orthographicSize = calculateOrthographicSizeOfMetersX(camWidth);
    	orthoSizeMin = Camera.main.orthographicSize;
    	orthoSizeMax = Camera.main.orthographicSize * zoomAmountMax;
    	
		Vector3 newPos = new Vector3(transform.position.x, camBottomLimit.position.y + halfCamHeight, transform.position.z);
		transform.position = newPos;
		// Saved so that isRestarting(false) can restore the damp time.
		startDamp = dampTime;
		
	}
	
	public void isRestarting(bool restart) {
		if(restart) {
			dampTime = restartDamp;
		} else {
			dampTime = startDamp;
		}
		
	}
	
	/// <summary>
	/// Besides returning the half height, this updates cameraHeight and halfCamHeight, which the
	/// follow and lerp code read later.
	/// </summary>
	public float calculateOrthographicSizeOfMetersX(float metersX) {
		cameraHeight = metersX / Camera.main.aspect;
		
		halfCamHeight = cameraHeight / 2;
		
	
		return (cameraHeight / 2);
	}

	private float saneMin = -10000;
	private float saneMax = 10000;

	/// <summary>
	/// Fluffy has priority over the player, and anything else falls back to holding the bottom
	/// height.
	/// </summary>
	void Update() {
		
		if( centerOnFluffy && fluffy != null ) {
			followFluffy();
		} else if (followPlayer && (bool)player) {
			followPlayerMethod();
		} else {
			dontFollowAnything();
		}
	
	}

	public void followFluffy() {
		Vector3 fluffyPoint = camera.WorldToViewportPoint(fluffy.position);
        // The offset from the view centre to fluffy at fluffy's depth gives how far to shift the
        // camera. The y is then fixed to the bottom limit, and the x is pushed 2 units further
        // right.
        Vector3 delta = fluffy.position - camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, fluffyPoint.z));
        Vector3 destination = transform.position + delta;
		destination.y = camBottomLimit.position.y + halfCamHeight;
		destination.x += 2;
		transform.position = Vector3.SmoothDamp(transform.position, destination, ref velocity, dampTime);
	}

    /// <summary>
    /// The same target as followPlayerMethod, but 1 unit further left. It is recomputed on every
    /// call because the player keeps moving.
    /// </summary>
    private Vector3 smoothLerpMoveGetDestVector() {
    	float height = 2f * camera.orthographicSize;
    	float width = height * camera.aspect;
        
        
        float destXcam = 
        	( playerCenterTransform.position.x
        	+ width / 2f
    		+ (-1 * width * playerXdirOffset )
    		 - 1 );

        float heightFraction = (player.position.y ) /  (percentFromBottomMeterYUpperLimit + percentFromBottomMeterYLowerLimit);
        float desiredPercentFromBottom = percentFromBottomLowerLimit + 
        	( (percentFromBottomUpperLimit - percentFromBottomLowerLimit)
        	* heightFraction );

		// Frames the player as the follow does, so the follow takes over without another jump.
		float destYcam = player.position.y + playerCenterYOffset + halfCamHeight - cameraHeight * desiredPercentFromBottom;

        // The view is held above the floor only while the player is above y = 0 and the offset is
        // not negative.
        if( (destYcam - halfCamHeight) < camBottomLimit.position.y ) {
        	if(player.position.y > 0 && playerCenterYOffset >= 0) {
            	destYcam = camBottomLimit.position.y + halfCamHeight;
        	}
        }
        
        return new Vector3(destXcam, destYcam, transform.position.z);

    }

    /// <summary>
    /// While the flag is set, followPlayerMethod returns early, so this coroutine alone moves the
    /// camera. The saved damp velocities are put back afterwards.
    /// </summary>
    public IEnumerator smoothLerpToPlayer(float inTime = 1f) {
    	
    	if(useThisSmoothLerp != 0.0f) {
			inTime = useThisSmoothLerp;
		}
    	useThisSmoothLerp = 0.0f;

    	float velXtmp = velocityX;
    	float velYtmp = velocityY;
    	
        isSmoothLerpingToPlayer = true;

        float timePassed = 0f;
        while( timePassed < inTime ) {
        	Vector3 destVector = smoothLerpMoveGetDestVector();
            transform.position = H.SmoothMoveToVector(transform.position, destVector, (timePassed / inTime) );
            yield return null;
            // The time is advanced after the yield, so the first frame uses a fraction of 0.
            timePassed += Time.deltaTime;
        }

        velocityX = velXtmp;
        velocityY = velYtmp;
        // Snaps to the exact target so that no leftover gap remains when follow resumes.
        transform.position = smoothLerpMoveGetDestVector();
        isSmoothLerpingToPlayer = false;
    }

    /// <summary>
    /// Records ownership and cancels any running offset change. A positive inTime animates the
    /// change; zero or less applies it at once.
    /// </summary>
    public void newOffset(int callerID, float offset, float inTime) {
    	lastCaller = callerID;
    	base.StopCoroutine(coroutineString);
    	if(inTime > 0) {
    		passedOffset = offset;
    		passedInTime = inTime;
    		base.StartCoroutine(coroutineString);
    	} else {
    		playerCenterYOffset = offset;
    	}

    }

    /// <summary>
    /// Clears the offset no matter which caller owns it.
    /// </summary>
    public void clearOffsetInstantBecauseDeath() {
    	base.StopCoroutine(coroutineString);
    	playerCenterYOffset = 0;
    	lastCaller = 0;
    }

    /// <summary>
    /// Ignored while the component is disabled, and ignored unless callerID owns the current
    /// offset.
    /// </summary>
    public void clearOffset(int callerID, float inTime) {
    	if(!enabled) {
    		return;
    	}
    	if(lastCaller == callerID) {
    		base.StopCoroutine(coroutineString);
    		if(inTime > 0) {
    			passedOffset = 0f;
    			passedInTime = inTime;
    			base.StartCoroutine(coroutineString);
    		} else {
    			playerCenterYOffset = 0f;
    		}
    		lastCaller = 0;
    	}
    }

    /// <summary>
    /// Interpolates linearly from the offset at start to the target. For example, going from 0 to 4
    /// over 2 s gives an offset of 1 at 0.5 s.
    /// </summary>
    private IEnumerator smoothlyChangeYOffset() {
    	float offsetTarget = passedOffset;
    	float inTime = passedInTime;


    	float startOffset = playerCenterYOffset;
    	float timePassed = 0.0f;
        while( timePassed < inTime ) {
        	playerCenterYOffset = startOffset + ( (offsetTarget - startOffset) * (timePassed / inTime ) );
            timePassed += Time.deltaTime;
            yield return null;
        }
        playerCenterYOffset = offsetTarget;
    }

    public float getPlayerCenterY() {
    	return playerCenterTransform.position.y;
    }

	public void followPlayerMethod() {
		if(isSmoothLerpingToPlayer) {
			return;
		}
		// The half height follows the current zoom, but cameraHeight below keeps the unzoomed
		// value from the last width calculation.
		halfCamHeight = camera.orthographicSize;
		
		Vector3 destination;
		destination = new Vector3();
		destination.z = transform.position.z;
		
		//which percentFromBottom use depends on height of character
		
		float height = 2f * camera.orthographicSize;
        float width = height * camera.aspect;
        	
        float heightFraction = player.position.y  /  (percentFromBottomMeterYUpperLimit + percentFromBottomMeterYLowerLimit);
        float desiredPercentFromBottom = percentFromBottomLowerLimit + 
        	( (percentFromBottomUpperLimit - percentFromBottomLowerLimit)
        	* heightFraction );
        	

        // Puts the player the framing fraction of cameraHeight above the bottom edge. With a half
        // height of 10, a height of 20, a fraction of 0.4 and the player at y 5, the target is 7,
        // the bottom edge is at -3, and the player is 8 units above it.
        destination.y = player.position.y + playerCenterYOffset + (halfCamHeight);
        destination.y -= cameraHeight * (desiredPercentFromBottom) ;
        
        destination.x = 
        	( playerCenterTransform.position.x
        	+ width / 2f
    		+ (-1 * width * playerXdirOffset ) );
		
		Vector3 dest = new Vector3(destination.x, destination.y, 0);
		Vector3 cur = new Vector3(transform.position.x, transform.position.y, 0);
		float dist = Vector3.Distance(dest, cur);
		lastDist = dist;

		// This frame still damps normally; the coroutine takes over from the next frame.
		if(Mathf.Abs(dist) > 25f && !isSmoothLerpingToPlayer && !instantMoveAndScale) {
			base.StartCoroutine( smoothLerpToPlayer(1f) );
		}
		
		bool destOutOfCameraBounds = false;
		
        // Clamping to the floor also flags the zoom to return to its minimum.
        if( (destination.y - halfCamHeight) < camBottomLimit.position.y ) {
        	if(player.position.y > 0 && playerCenterYOffset >= 0) {
            	destination.y = camBottomLimit.position.y + halfCamHeight;
            	destOutOfCameraBounds = true;
        	}
        }
        
        //  enables us to have a DampY that's variable for our needs, for example, we don't want to wait for a second if the
        //  player stands still and is 20m into the level.
        //  we want to recenter the camera so we can see ongoing action
        
       	float distY = Mathf.Abs(destination.y - transform.position.y);
        
        // Damp grows linearly with vertical distance. With min 0.1, max 0.5, dampYDistanceMax 10
        // and distY 5, the result is 0.3.
        float distanceFraction = distY / (dampYDistanceMax);
        
        float dampYForDistance = dampYMin + 
        	( (dampYMax - dampYMin)
        	* distanceFraction );
        
        
        // Kept between the two, whichever of them is smaller.
        dampYForDistance = Mathf.Clamp(dampYForDistance, Mathf.Min(dampYMin, dampYMax), Mathf.Max(dampYMin, dampYMax));
        
        dampTimeY = dampYForDistance;
        
       	float orthoDestination = 0;
        
        // A custom size wins over everything else, then the floor clamp, then the edge bands.
        if( customOrthoSize ) {
        	orthoDestination = customTargetOrtho;
        } else if(destOutOfCameraBounds) {
        	orthoDestination = orthoSizeMin;
        } else {
	        float cameraTopY = getCameraTopSideCoord();
	        float cameraBottomY = getCameraBottomSideCoord();
	        
	        // In the top band, t runs from 0 at the band's low end to 1 at its top. With limits of
	        // -5 and 0, a player centre 2.5 units below the top edge gives t 0.5, half way to
	        // maximum zoom. The edges move with the zoom.
	        if(getPlayerCenterY() > (cameraTopY + zoomTopLowerLimit)) {
	        
	        	float playerY = getPlayerCenterY();
	        	float bandLowY = (cameraTopY + zoomTopLowerLimit);
	        	float bandHighY = cameraTopY + zoomTopUpperLimit;
	        	playerY = Mathf.Clamp(playerY, bandLowY, bandHighY);
	        	float t = (playerY - bandLowY) / (bandHighY - bandLowY);
	        	float zoomedOrthoSize = orthoSizeMin + ( (orthoSizeMax - orthoSizeMin) * t);
	        	
	        	orthoDestination = Mathf.Clamp(zoomedOrthoSize, orthoSizeMin, orthoSizeMax);
	        	
	        } else if(getPlayerCenterY() < (cameraBottomY + zoomBottomUpperLimit)) {
	        	float playerY = getPlayerCenterY();
	        	float bandLowY = (cameraBottomY + zoomBottomLowerLimit);
	        	float bandHighY = (cameraBottomY + zoomBottomUpperLimit);
	        	playerY = Mathf.Clamp(playerY, bandLowY, bandHighY);
	        	float t = (playerY - bandLowY) / (bandHighY - bandLowY);
	        	// The bottom band is inverted, so the zoom is largest at the band's low end,
	        	// nearest the bottom edge.
	        	t = 1f - t;
	        	float zoomedOrthoSize = orthoSizeMin + ( (orthoSizeMax - orthoSizeMin) * t);
	        	
	        	orthoDestination = Mathf.Clamp(zoomedOrthoSize, orthoSizeMin, orthoSizeMax);
	        	
	        } else {
	        	orthoDestination = orthoSizeMin;
	        }
        }

        
        // Snaps position and size at once; sane bounds the position in both branches.
        if(instantMoveAndScale) {
        	transform.position = sane(H.putInVectorAtX(destination.x, transform.position));
        	transform.position = sane(H.putInVectorAtY(destination.y, transform.position));
        	camera.orthographicSize = orthoDestination;


        } else {
        	// X, y and zoom each damp with their own time, so they settle at different rates.
        	transform.position = sane(H.putInVectorAtX(
        		Mathf.SmoothDamp(transform.position.x, destination.x, 
        			ref velocityX, dampTime), transform.position));
			transform.position = sane(H.putInVectorAtY(
        		Mathf.SmoothDamp(transform.position.y, destination.y, 
        			ref velocityY, dampTimeY), transform.position));
        	camera.orthographicSize = Mathf.SmoothDamp(camera.orthographicSize,
             orthoDestination, 
             ref velocityOrtho, 
             dampTimeZoom );
        }
	}

    /// <summary>
    /// Clamps each axis to ±10000.
    /// </summary>
    private Vector3 sane(Vector3 vec) {
    	vec.x = Mathf.Clamp(vec.x, saneMin, saneMax);
    	vec.y = Mathf.Clamp(vec.y, saneMin, saneMax);
    	vec.z = Mathf.Clamp(vec.z, saneMin, saneMax);
    	return vec;
    }

	/// <summary>
	/// Does nothing while the level-ending coroutine runs. Otherwise it only eases y toward the
	/// height that rests the bottom edge on camBottomLimit, and x stays where it is.
	/// </summary>
	public void dontFollowAnything() {
		if(isAtLevelEnding) {
			return;
		}
		Vector3 destination = transform.position;
		// Without a player (e.g. destroyed) only the height below is kept.
		if(player != null) {
			Vector3 playerViewportPoint = camera.WorldToViewportPoint(player.position);
			Vector3 delta = player.position - camera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, playerViewportPoint.z));
			destination += delta;
		}
        destination.x = transform.position.x; 
		destination.y = camBottomLimit.position.y + halfCamHeight;
		
		transform.position = H.putInVectorAtY(
        		Mathf.SmoothDamp(transform.position.y, destination.y, 
        			ref velocityY, dampTimeY), transform.position);
	}

	public float getCameraRightSideCoord() {
		return camera.ViewportToWorldPoint(new Vector3(1,0.5f,0)).x;
	}
	
	public float getCameraLeftSideCoord() {
		return camera.ViewportToWorldPoint(new Vector3(0,0.5f,0)).x; 
	}
	
	
	/// <summary>
	/// World y of the top edge; the next method gives the bottom edge in the same way.
	/// </summary>
	public float getCameraTopSideCoord() {
		return camera.ViewportToWorldPoint(new Vector3(1,1,0)).y;
	}
	
	public float getCameraBottomSideCoord() {
		return camera.ViewportToWorldPoint(new Vector3(1,0,0)).y;
	}
	
	/// <summary>
	/// Changes the size linearly over 1.7 s (progress 0.5 at 0.85 s), then sets it exactly. The
	/// first call also updates cameraHeight and halfCamHeight to the new width.
	/// </summary>
	public IEnumerator lerpToNewSize(float sizeInMeters ) {
		
		float currentSize = camera.orthographicSize;
		float newSize = calculateOrthographicSizeOfMetersX(sizeInMeters);
		
		float lerpProgress = 0;
		float lerpForSeconds = 1.7f;
        while (lerpProgress < 1) {
        	camera.orthographicSize = Mathf.Lerp(currentSize, newSize, lerpProgress );
            yield return null;
            lerpProgress += Time.deltaTime / lerpForSeconds;
        }
        camera.orthographicSize = newSize;
        
        
	}

	/// <summary>
	/// Sets the start width at once, with no lerp.
	/// </summary>
	public void resetCameraHeight() {
		
		Camera.main.orthographicSize = calculateOrthographicSizeOfMetersX(camWidth);
		
	}

	/// <summary>
	/// These damp times are used only by lerpToLevelEnding.
	/// </summary>
	public float endingDampX;
	public float endingDampY;
	public float endingDampZoom;

	public bool isAtLevelEnding;

	/// <summary>
	/// The target keeps the player 0.7 of the half height below the view centre, placed
	/// horizontally as in follow. The target is recomputed every frame from the current zoom while
	/// the size damps toward the new width.
	/// </summary>
	public IEnumerator lerpToLevelEnding(float sizeInMeters ) {
		isAtLevelEnding = true;
		float newSize = calculateOrthographicSizeOfMetersX(sizeInMeters);
		halfCamHeight = camera.orthographicSize;
		
		Vector3 targetPosition;
		targetPosition = new Vector3();
		targetPosition.z = transform.position.z;
		targetPosition.y = player.position.y + (halfCamHeight * 0.7f);
		float height = 2f * camera.orthographicSize;
        float width = height * camera.aspect;
        targetPosition.x = 
        ( playerCenterTransform.position.x
        	+ width / 2f
    		+ (-1 * width * playerXdirOffset ) );

        // The loop ends only when x is within 0.05, so y and zoom may still be settling when it
        // finishes.
        while( Mathf.Abs(targetPosition.x - transform.position.x) > 0.05f ) {
        	height = 2f * camera.orthographicSize;
		halfCamHeight = camera.orthographicSize;
		
		targetPosition = new Vector3();
		targetPosition.z = transform.position.z;
		targetPosition.y = player.position.y + (halfCamHeight * 0.7f);
		
        width = height * camera.aspect;
        targetPosition.x = 
        ( playerCenterTransform.position.x
        	+ width / 2f
    		+ (-1 * width * playerXdirOffset ) );
			transform.position = H.putInVectorAtX(Mathf.SmoothDamp(transform.position.x, targetPosition.x, ref velocityX, endingDampX), transform.position);
			transform.position = H.putInVectorAtY(Mathf.SmoothDamp(transform.position.y, targetPosition.y, ref velocityY, endingDampY), transform.position);
			
			camera.orthographicSize = Mathf.SmoothDamp(camera.orthographicSize,
             newSize, 
             ref velocityOrtho, 
             endingDampZoom );	
            yield return null;
            
        }
        
	}
	
}
