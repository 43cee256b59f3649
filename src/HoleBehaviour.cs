using UnityEngine;

/// <summary>
/// Cuts a gap the width of this hole's box collider into every overlapping box collider on the
/// SuperGround layer, giving the pieces to the GroundBlock.
/// </summary>
public class HoleBehaviour : MonoBehaviour {

	LayerMask superGroundLayerMask;
	
	public bool debugHole;

	/// <summary>
	/// World-space corners of an axis-aligned box; rotation is ignored.
	/// </summary>
	public class BoxCoords
	{
		public Vector2 leftTop;
		public Vector2 rightBottom;
		public Vector2 leftBottom;
		public Vector2 rightTop;

		public BoxCoords(Transform boxTransform,BoxCollider2D myBox,bool withRespectToScale=false)
		{
			// The name notwithstanding, this holds the box centre in world space.
			Vector2 bottomLeftRelativeToRotationCenter = new Vector2(boxTransform.position.x+myBox.center.x,boxTransform.position.y+myBox.center.y);
			Vector2 offsetForCoordinates;

			if(withRespectToScale)
			{
				// Example: size 2 with localScale.x 0.5 gives a width of 1; the centre offset is scaled too.
				bottomLeftRelativeToRotationCenter = new Vector2(boxTransform.position.x+myBox.center.x*boxTransform.localScale.x,boxTransform.position.y+myBox.center.y*boxTransform.localScale.y);
				offsetForCoordinates = new Vector2(myBox.size.x*boxTransform.localScale.x,myBox.size.y*boxTransform.localScale.y);
			}
			else
			{
				offsetForCoordinates = myBox.size;
			}
			this.leftTop = new Vector2(bottomLeftRelativeToRotationCenter.x -offsetForCoordinates.x/2,bottomLeftRelativeToRotationCenter.y + offsetForCoordinates.y/2);
			this.rightBottom = new Vector2(bottomLeftRelativeToRotationCenter.x + offsetForCoordinates.x/2,bottomLeftRelativeToRotationCenter.y - offsetForCoordinates.y/2);
			this.leftBottom = new Vector2(bottomLeftRelativeToRotationCenter.x -offsetForCoordinates.x/2,bottomLeftRelativeToRotationCenter.y - offsetForCoordinates.y/2);
			this.rightTop = new Vector2(bottomLeftRelativeToRotationCenter.x + offsetForCoordinates.x/2,bottomLeftRelativeToRotationCenter.y + offsetForCoordinates.y/2);
		}

		//copy contructor

		public BoxCoords(BoxCoords copyThis)
		{
			this.leftTop = copyThis.leftTop;
			this.rightBottom = copyThis.rightBottom;
			this.leftBottom = copyThis.leftBottom;
			this.rightTop = copyThis.rightTop;
		}

		public BoxCollider2DParams getBoxParamsForTransform(Transform boxTransformDest)
		{
			BoxCollider2DParams boxParams = new BoxCollider2DParams();
			boxParams.size = new Vector2();
			boxParams.center = new Vector2();
			boxParams.size.x = Mathf.Abs(rightTop.x - leftTop.x);
			boxParams.size.y = Mathf.Abs(leftTop.y - leftBottom.y);
			// The centre is turned back into an offset relative to the destination transform's
			// position, and centre and size into its local units by dividing by its scale.
			boxParams.center.x = (leftTop.x+boxParams.size.x/2 - boxTransformDest.position.x)/boxTransformDest.localScale.x;
			boxParams.center.y = (leftBottom.y+boxParams.size.y/2 - boxTransformDest.position.y)/boxTransformDest.localScale.y;
			boxParams.size.x /= Mathf.Abs(boxTransformDest.localScale.x);
			boxParams.size.y /= Mathf.Abs(boxTransformDest.localScale.y);
			return boxParams;
		}
	}
	
	public struct BoxCollider2DParams
	{
		public Vector2 center;
		public Vector2 size;
	}
	
	void Awake()
	{
		// A one-bit mask built from the layer index.
		superGroundLayerMask = (1 << LayerMask.NameToLayer(GlobalStates.SuperGroundString));
		groundBlock = GameObject.Find("Controller").GetComponent<LevelController>().groundBlock;
	}

	int enableCounter = 0;
	private GroundBlock groundBlock;
	void OnEnable()
	{
		// The first OnEnable, which happens before anything else, only counts. Cutting runs on the
		// second enable, and later enables re-apply the modified colliders stored under this
		// instance's ID.
		if(enableCounter == 1)
		{
			doCutting();
		}
		if(groundBlock != null && enableCounter > 0)
		{
			groundBlock.enableModifiedColliders(GetInstanceID());
		}
		enableCounter++;
	}
	
	void OnDisable()
	{
	}

	public void doCutting()
	{
		if(GetComponent<BoxCollider2D>() == null)
			return;

		BoxCoords thisCoordsLocal = new BoxCoords(transform,GetComponent<BoxCollider2D>(),true);
		BoxCollider2DParams boxParams;
		Collider2D[] intersects = Physics2D.OverlapAreaAll(thisCoordsLocal.leftTop, thisCoordsLocal.rightBottom, superGroundLayerMask);
		for (int i = 0; i < intersects.Length; i++) {
			//if animated triggers coz of spriterenderer
			if(intersects[i].gameObject.GetComponent<SpriteRenderer>() != null || !intersects[i].enabled)
				continue;
			BoxCollider2D colBox2 = null;
			// The cast throws for non-box colliders; the empty catch leaves colBox2 null so they
			// are skipped.
			try	{
				colBox2 = (BoxCollider2D)intersects[i];
			} catch {
				
			}
			if(colBox2 == null)
				continue;
			
			BoxCoords someCoordsLocal = new BoxCoords(colBox2.transform,colBox2,true);
			drawDiagonal(thisCoordsLocal,Color.yellow);drawDiagonal(someCoordsLocal,Color.blue);
			// The hole lies inside the ground box, so the ground is split into a left piece and a
			// right piece.
			if(thisCoordsLocal.leftTop.x > someCoordsLocal.leftTop.x && thisCoordsLocal.rightTop.x < someCoordsLocal.rightTop.x)
			{
				BoxCoords sandwichLocalCoords = new BoxCoords(someCoordsLocal);
				someCoordsLocal.rightTop.x = thisCoordsLocal.leftTop.x;
				someCoordsLocal.rightBottom.x = thisCoordsLocal.leftBottom.x;
				boxParams = someCoordsLocal.getBoxParamsForTransform(colBox2.transform);
				addBoxColliderToGroundBlock(colBox2.transform,boxParams);
				sandwichLocalCoords.leftTop.x = thisCoordsLocal.rightTop.x;
				sandwichLocalCoords.leftBottom.x = thisCoordsLocal.rightBottom.x;
				boxParams = sandwichLocalCoords.getBoxParamsForTransform(colBox2.transform);
				addBoxColliderToGroundBlock(colBox2.transform,boxParams);
				markThisAsUsed(colBox2);
				
			}
			else if(thisCoordsLocal.leftTop.x < someCoordsLocal.leftTop.x && thisCoordsLocal.rightTop.x > someCoordsLocal.rightTop.x)
			{
				drawDiagonal(someCoordsLocal,Color.yellow);
				colBox2.enabled = false;
				markThisAsUsed(colBox2);
			}
			else if(thisCoordsLocal.leftTop.x < someCoordsLocal.leftTop.x)
			{
				drawDiagonal(someCoordsLocal,Color.yellow);
				someCoordsLocal.leftTop.x = thisCoordsLocal.rightTop.x;
				someCoordsLocal.leftBottom.x = thisCoordsLocal.rightBottom.x;
				drawDiagonal(someCoordsLocal,Color.blue);
				boxParams = someCoordsLocal.getBoxParamsForTransform(colBox2.transform);
				addBoxColliderToGroundBlock(colBox2.transform,boxParams);
				markThisAsUsed(colBox2);
				//cut left hard
			}
			else if(thisCoordsLocal.rightTop.x > someCoordsLocal.rightTop.x)
			{
				drawDiagonal(someCoordsLocal,Color.yellow);
				someCoordsLocal.rightTop.x = thisCoordsLocal.leftTop.x;
				someCoordsLocal.rightBottom.x = thisCoordsLocal.leftBottom.x;
				drawDiagonal(someCoordsLocal,Color.blue);
				boxParams = someCoordsLocal.getBoxParamsForTransform(colBox2.transform);
				addBoxColliderToGroundBlock(colBox2.transform,boxParams);
				markThisAsUsed(colBox2);
				//cut right hard
			}
		}
	}
	
	private void markThisAsUsed(BoxCollider2D bc2)
	{
		groundBlock.markThisAsUsed (GetInstanceID (), bc2);
	}
	
	public void addBoxColliderToGroundBlock(Transform groundBlockTransform,HoleBehaviour.BoxCollider2DParams boxParams)
	{
		if(groundBlock != null)
			groundBlock.addBoxColliderForHole(GetInstanceID(),boxParams);
	}
	
	private void drawDiagonal(BoxCoords coords,Color whatcolor)
	{
		if(debugHole)
		Debug.DrawLine(coords.leftTop,coords.rightBottom,whatcolor,10.0f);
	}
}
