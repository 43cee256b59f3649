/// <summary>
/// A world object that a ClickTouchDetector on it tells about the taps and clicks on its collider.
/// </summary>
public interface ClickTouchRecieverInterface {

	void touchOrClickDown();
	void touchOrClickUpInside();
	void touchOrClickUpOutside();
	void touchOrClickHold();
	void touchOrClickHoldOutside();
}
