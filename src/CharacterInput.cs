/*
 * Turns taps and mouse presses from Gesture into level actions: a press on the left half of the
 * screen triggers a hit, and one on the right half triggers a jump. Charge start and end events
 * switch the charging-jump state on and off. The handlers are attached while the component is
 * enabled.
 */
using UnityEngine;

public class CharacterInput : MonoBehaviour {

    public LevelController ch;

    private float centerOfCameraPX;

	// Use this for initialization
	void Start () {
        // For example, a camera 1920 pixels wide gives 960, so pressing at x = 960 counts as the
        // right half and jumps.
        centerOfCameraPX = Camera.main.pixelWidth / 2.0f;
    }

    void OnEnable()
    {
        Gesture.onTouchDownE += onTouchDown;
        Gesture.onMouse1DownE += onMouse1Down;
        Gesture.onChargeStartE += chargeStart;
        Gesture.onChargeEndE += chargeEnd;
    }

    public void chargeEnd(ChargedInfo ci)
    {
        ch.chargingJumpChanged(false);
    }

    public void chargeStart(ChargedInfo ci)
    {
        ch.chargingJumpChanged(true);

    }

    void OnDisable()
    {
        Gesture.onTouchDownE -= onTouchDown;
        Gesture.onMouse1DownE -= onMouse1Down;
        Gesture.onChargeStartE -= chargeStart;
        Gesture.onChargeEndE -= chargeEnd;
    }
    
	public void onTouchDown (Vector2 pos) {
		handleTouchOrMouse (pos);
	}
	
	public void onMouse1Down (Vector2 pos) {
		handleTouchOrMouse (pos);
	}

    private void handleTouchOrMouse (Vector2 pos) {
		 // Presses over a UI object are ignored, so tapping a widget doesn't also hit or jump.
		 if (UICamera.hoveredObject == null) {
            if (pos.x < centerOfCameraPX)
            {
                ch.hitButtonPressed();
            }
            else
            {
                ch.jumpButtonPressed();
            }
		}
	}
}
