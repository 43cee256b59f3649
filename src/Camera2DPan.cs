/*
 * Moves and zooms a 2D camera from the shared Gesture events and from mouse clicks, then keeps its
 * view inside four edge transforms. Drag events move the camera at once and store the last
 * world-space drag step in _velocity. Releasing sets _underInertia, so Update keeps applying that
 * step and shrinks it until _time passes SmoothTime. Update follows the player instead when
 * followPlayer is set, and on every frame it then pushes the camera back so its viewport sides
 * stay within the edges. Pinches change orthographicSize within minZoom and maxZoom, and
 * smoothDampOverTime is a coroutine that glides the camera onto a target.
 */
using UnityEngine;
using System.Collections;

public class Camera2DPan : MonoBehaviour {
	
	/// <summary>
	/// World-space step added to the position each inertia frame; set by each drag event and shrunk
	/// in Update.
	/// </summary>
	private Vector3 _velocity;
	private bool _underInertia;
	/// <summary>
	/// Seconds of inertia so far, which is also used as the lerp factor that shrinks _velocity.
	/// </summary>
	private float _time;
	private Vector3 _screenPoint;
	private Vector3 _offset;
	private Vector3 _curScreenPoint;
	private Vector3 _curPosition;
	
	public bool resizeThisCam;
	/// <summary>
	/// Horizontal world width the camera should show at start when resizeThisCam is set; see
	/// calculateOrthographicSizeOfMetersX.
	/// </summary>
	public float metersToSeeX;
	
	/// <summary>
	/// Boundary markers: Update reads only x from leftEdge and rightEdge and only y from topEdge
	/// and bottomEdge.
	/// </summary>
	public Transform leftEdge;
	public Transform rightEdge;
	public Transform topEdge;
	public Transform bottomEdge;
	
	public bool followPlayer;
	public Transform player;
	
	// Camera to pan
	private Camera cam;
	
	// Variable for lerping something
	public float SmoothTime = 0.5f;
	public float speed = 0.01f;
	public float zoomSpeed = 0.01f;

	public float minZoom = 4.5f;
	public float maxZoom = 8f;
	
	/// <summary>
	/// SmoothDamp's running velocity, kept across the frames of smoothDampOverTime and also across
	/// separate calls of it.
	/// </summary>
	Vector3 lerpVelocity = Vector3.zero;
	
	void Start() {
		cam = GetComponent<Camera>();
		if (resizeThisCam) {
			cam.orthographicSize = calculateOrthographicSizeOfMetersX(metersToSeeX);
		}
	}
	
	public static float lastSetOrtoSize = 0;
	
	/// <summary>
	/// Orthographic size is half the visible height, and the visible width is twice the size times
	/// the aspect, so size = metersX / aspect / 2. Example: 16 m at aspect 16/9 gives 16 / 1.778 =
	/// 9, halved to 4.5. This uses Camera.main's aspect, not this camera's.
	/// </summary>
	public float calculateOrthographicSizeOfMetersX(float metersX) {
		
		float orthoSize = metersX / Camera.main.aspect;
		orthoSize = orthoSize / 2;
		
		return orthoSize;
	}
	
	
	void Update() {
		if (followPlayer) {
			transform.position = new Vector3(player.position.x, player.position.y, transform.position.z);
		}
		else if (_underInertia == true && _time <= SmoothTime) {
			transform.position += _velocity;
			_velocity = Vector3.Lerp(_velocity, Vector3.zero, _time);
			_time += Time.smoothDeltaTime;
		}
		else {
			_underInertia = false;
			_time = 0;
		}
		
		// Edge clamp after moving. The horizontal checks are exclusive, so right wins if both are
		// crossed; both vertical checks run, so bottom wins if both are crossed. Example: right
		// side at 12 with rightEdge at 10 gives x = -2.
		Vector3 translateThisFrame = Vector3.zero;
		if (getCameraRightSideCoord() > rightEdge.position.x) {
			translateThisFrame.x = rightEdge.position.x - getCameraRightSideCoord();
		}
		else if (getCameraLeftSideCoord() < leftEdge.position.x) {
			translateThisFrame.x = leftEdge.position.x - getCameraLeftSideCoord();
		}
		
		if (getCameraTopSideCoord() > topEdge.position.y) {
			translateThisFrame.y = topEdge.position.y - getCameraTopSideCoord();
		}
		if (getCameraBottomSideCoord() < bottomEdge.position.y) {
			translateThisFrame.y = bottomEdge.position.y - getCameraBottomSideCoord();
		}
		// Translate moves along the camera's own axes, which match the world axes while the camera
		// is unrotated.
		transform.Translate(translateThisFrame);
		
	}
	
	/// <summary>
	/// Subscribing here and unsubscribing in OnDisable stops the static Gesture events from calling
	/// this component while it is disabled.
	/// </summary>
	void OnEnable() {
		Gesture.onDraggingE += onDragging;
		Gesture.onTouchDownE += onTouchDown;
		Gesture.onTouchUpE += onTouchUp;
		Gesture.onPinchE += onPinch;
	}
	
	void onTouchDown(Vector2 pos) {
		// Flip it to fix direction
		pos = pos*-1;
		
		// Records where the camera sits relative to the touch and stops any running inertia, so a
		// new touch halts the glide.
		_screenPoint = Camera.main.WorldToScreenPoint(gameObject.transform.position);
		_offset = gameObject.transform.position - Camera.main.ScreenToWorldPoint(new Vector3(pos.x, pos.y, _screenPoint.z));
		Screen.showCursor = false;
		_underInertia = false;
	}
	
	void onTouchUp(Vector2 pos) {
		// Flip it to fix direction
		pos = pos*-1;
		
		// Starts inertia with the _velocity left by the last onDragging call.
		_underInertia = true;
		Screen.showCursor = true;
	}
	
	void OnDisable() {
		Gesture.onDraggingE -= onDragging;
		Gesture.onTouchDownE -= onTouchDown;
		Gesture.onTouchUpE -= onTouchUp;
		Gesture.onPinchE -= onPinch;
	}
	
	
	/// <summary>
	/// Mouse counterparts of the touch handlers, called by Unity when a press lands on this
	/// object's collider.
	/// </summary>
	void OnMouseDown() {
		_screenPoint = Camera.main.WorldToScreenPoint(gameObject.transform.position);
		_offset = gameObject.transform.position - 	Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, _screenPoint.z));
		Screen.showCursor = false;
		_underInertia = false;
	}
	
	void OnMouseUp() {
		_underInertia = true;
		Screen.showCursor = true;
	}

	public void onPinch(PinchInfo pi) //PinchInfo object: f (magnitude), position
	{
		if (MapController.inputDisabled) {
			return;
		}
        // Pinch magnitude is negated, so spreading the fingers (positive) zooms in.
        pi.magnitude *= -1;
        zoom(pi.magnitude);
	}
	
	
	/// <summary>
	/// Example: size 5, amount 10 and zoomSpeed 0.01 give 5.1; the result is held between minZoom
	/// and maxZoom, which default to 4.5 and 8.
	/// </summary>
	void zoom(float amount) {
		cam.orthographicSize = Mathf.Clamp(cam.orthographicSize + amount * zoomSpeed, minZoom, maxZoom);
	}

	/// <summary>
	/// Ignored while map input is disabled or this camera is switched off.
	/// </summary>
	public void onDragging(DragInfo di) {
		if (MapController.inputDisabled || !cam.enabled) {
			return;
		}

		// Flip it to fix direction
		di.delta *= -1;
		
		// Converting both ends of the drag to world space turns the screen delta into a world
		// distance that matches the current zoom. That distance is applied now and kept for
		// inertia.
		Vector3 currStartWorldPos   =Camera.main.ScreenToWorldPoint(new Vector3(di.pos.x, di.pos.y, 0));
		Vector3 currEndScreenPos  =new Vector3(di.pos.x+di.delta.x, di.pos.y+di.delta.y, 0);
		Vector3 currEndWorldPos     =Camera.main.ScreenToWorldPoint(currEndScreenPos);
		_velocity = currEndWorldPos - currStartWorldPos; // world velocity
		transform.Translate(_velocity);
	}
	
	/// <summary>
	/// Each side is read as the world point at that viewport edge, with a depth of 0.
	/// </summary>
	public float getCameraRightSideCoord() {
		return camera.ViewportToWorldPoint(new Vector3(1.0f, 0.5f, 0)).x;
	}
	
	public float getCameraLeftSideCoord() {
		return camera.ViewportToWorldPoint(new Vector3(0.0f, 0.5f, 0)).x;
	}
	
	public float getCameraTopSideCoord() {
		return camera.ViewportToWorldPoint(new Vector3(1.0f, 1.0f, 0)).y;
	}
	
	public float getCameraBottomSideCoord() {
		return camera.ViewportToWorldPoint(new Vector3(1.0f, 0.0f, 0)).y;
	}

    public void mapPartAdded(MapPart mp)
    {
    }

	/// <summary>
	/// Eases the camera toward target's x and y each frame, keeping its own z, until both are
	/// within 0.005, then snaps to them exactly. With a moving target, the loop ends only once the
	/// camera catches up.
	/// </summary>
	public IEnumerator smoothDampOverTime(Transform target, float smoothTime) {

		while (!(	this.transform.position.x > target.position.x - 0.005f &&
				this.transform.position.x < target.position.x + 0.005f &&
				this.transform.position.y > target.position.y - 0.005f &&
				this.transform.position.y < target.position.y + 0.005f		)) {

			Vector3 targetPositionWithoutZ = new Vector3(target.position.x, target.position.y, this.transform.position.z);
			this.transform.position = Vector3.SmoothDamp(this.transform.position, targetPositionWithoutZ, ref lerpVelocity, smoothTime);
			yield return null;
		}
		this.transform.position = new Vector3(target.position.x, target.position.y, this.transform.position.z);
	}
}
