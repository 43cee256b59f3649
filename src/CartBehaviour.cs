/*
 * Drives a cart's rigidbody while go is set. FixedUpdate pushes it with forceToAdd, at a tenth of
 * that force above maxSpeed, and always caps x velocity at maxSpeedStrict. Engines start in Start
 * or on entry, depending on the flags. Enabling, character death and portal reset stop them and
 * zero the velocity, while leaving the cart only pauses them, so speed is kept.
 */
using UnityEngine;

public class CartBehaviour : StandStillHere
{
	public SameSpeedAsCart speedAsCart;
	
	//	Parameter for controlling the scale
	public float minAngle;
	public float maxAngle;
	
	public bool enginesOn; //Are we pedaling?
	public bool enginesOnOnlyWhenInside;
	public bool turnOfEngineWhenLeaving;
	
	public float maxSpeed; //The 'target' velocity we want to hit in the X direction
	WheelJoint2D backWheel;
	WheelJoint2D frontWheel;
	public float maxSpeedStrict = 5000f;
	public Vector2  forceToAdd;
	
	bool go;
	void Start(){
		characterBehaviour = CharacterBehaviour.instance;
		if(enginesOn){
			startEngines();
		}
	}

	public void resetCartFromPortal(){
		stopEngines();
		characterBehaviour.exitedCart();
		speedAsCart.reset();
		// Both this cart and the matching speed follower are switched off five seconds later,
		// through Invoke with the method name held in GlobalStates.
		Invoke(GlobalStates.method_diableThisCartLevelPart,5f);
	}
	void diableThisCartLevelPart(){
		gameObject.SetActive(false);
		speedAsCart.gameObject.SetActive(false);
	}
	void OnEnable(){
		stopEngines();
	}
	void Update(){
		// Snaps the tilt back inside the range. With minAngle -30 and z at -33, DeltaAngle gives
		// 3, so z becomes -28. maxAngle is mirrored below.
		if(Mathf.DeltaAngle(transform.eulerAngles.z,minAngle)>1){
			transform.eulerAngles = new Vector3(transform.rotation.eulerAngles.x,transform.rotation.eulerAngles.y,minAngle+2f);
		}
		if(Mathf.DeltaAngle(transform.eulerAngles.z,maxAngle)<-1){
			transform.eulerAngles = new Vector3(transform.rotation.eulerAngles.x,transform.rotation.eulerAngles.y,maxAngle-2f);
		}
		if(characterBehaviour.isDeadOrLostLife() && go){
			stopEngines();
		}
	}
	
	void FixedUpdate(){
		
		//If the velocity is greater then the MaximumVelocity
		if(go && rigidbody2D.velocity.x > maxSpeed){
			
			rigidbody2D.AddForce(forceToAdd * 0.1f);
			
		}else{
			if(go){
				rigidbody2D.AddForce(forceToAdd);
			}
		}
		if(rigidbody2D.velocity.x > maxSpeedStrict){
			rigidbody2D.velocity = new Vector2(maxSpeedStrict,rigidbody2D.velocity.y);
		}
	}

	public override void enterCart(){
		characterBehaviour.lastCart = this;
		if(enginesOnOnlyWhenInside){
			startEngines();
		}
	}
	public override void exitCart(){
		if(turnOfEngineWhenLeaving){
			pauseEngines();
		}
	}
	
	void startEngines(){
		go = true;
	}
	
	void stopEngines(){
		go = false;
		rigidbody2D.velocity = new Vector2(0,0);
	}
	
	void pauseEngines(){
		go = false;
	}
	
}
