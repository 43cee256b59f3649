/*
 * Cuts a rectangular hole into ground colliders. On its second enable the hole finds box colliders
 * on the super-ground layer that overlap its own box and works out, in world space, which
 * horizontal pieces of each one remain. Each piece is converted back into a local centre and size
 * and handed to the LevelController's GroundBlock under this hole's instance ID, and the original
 * box is marked as used. Later enables ask the GroundBlock to re-enable the colliders recorded for
 * this ID.
 */
using UnityEngine;

public class HoleBehaviour : MonoBehaviour {

	/// <summary>
	/// A mask with a single bit set for the super-ground layer, built in Awake, so the overlap
	/// query in doCutting sees only that layer.
	/// </summary>
	LayerMask superGroundLayerMask;
	
	public bool debugHole;

	public class BoxCoords
	{
		/// <summary>
		/// World-space corners of an axis-aligned box. Rotation is never taken into account, and
		/// scaled boxes use localScale only.
		/// </summary>
		public Vector2 leftTop;
		public Vector2 rightBottom;
		public Vector2 leftBottom;
		public Vector2 rightTop;

		public BoxCoords(Transform boxTransform,BoxCollider2D myBox,bool withRespectToScale=false)
		{
			// The box centre in world space.
			Vector2 boxCenter = new Vector2(boxTransform.position.x+myBox.center.x,boxTransform.position.y+myBox.center.y);
			Vector2 offsetForCoordinates;

			if(withRespectToScale)
			{
				// Example: size 2 with localScale.x 0.5 gives a width of 1; the centre offset is scaled too.
				boxCenter = new Vector2(boxTransform.position.x+myBox.center.x*boxTransform.localScale.x,boxTransform.position.y+myBox.center.y*boxTransform.localScale.y);
				offsetForCoordinates = new Vector2(myBox.size.x*boxTransform.localScale.x,myBox.size.y*boxTransform.localScale.y);
			}
			else
			{
				offsetForCoordinates = myBox.size;
			}
			this.leftTop = new Vector2(boxCenter.x -offsetForCoordinates.x/2,boxCenter.y + offsetForCoordinates.y/2);
			this.rightBottom = new Vector2(boxCenter.x + offsetForCoordinates.x/2,boxCenter.y - offsetForCoordinates.y/2);
			this.leftBottom = new Vector2(boxCenter.x -offsetForCoordinates.x/2,boxCenter.y - offsetForCoordinates.y/2);
			this.rightTop = new Vector2(boxCenter.x + offsetForCoordinates.x/2,boxCenter.y + offsetForCoordinates.y/2);
		}

		//copy contructor

		public BoxCoords(BoxCoords copyThis)
		{
			this.leftTop = copyThis.leftTop;
			this.rightBottom = copyThis.rightBottom;
			this.leftBottom = copyThis.leftBottom;
			this.rightTop = copyThis.rightTop;
		}

		/// <summary>
		/// Inverse of the scaled constructor. For example, corners from x 8 to 12 with a
		/// destination at x 10 and scale 2 give size 4 and centre (8+2-10)/2 = 0, then size 4/2 = 2
		/// in local units.
		/// </summary>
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
		superGroundLayerMask = (1 << LayerMask.NameToLayer(GlobalStates.SuperGroundString));
		groundBlock = GameObject.Find("Controller").GetComponent<LevelController>().groundBlock;
	}

	int enableCounter = 0;
	private GroundBlock groundBlock;
	void OnEnable()
	{
		// The first enable only counts; the cut happens on the second enable and never again.
		if(enableCounter == 1)
		{
			doCutting();
		}
		// Runs from the second enable on, right after the cut on that call, using this hole's
		// instance ID as key.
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

		BoxCoords holeCoords = new BoxCoords(transform,GetComponent<BoxCollider2D>(),true);
		BoxCollider2DParams boxParams;
		// Only the hole's left-top and right-bottom corners are used, so the query covers its full
		// scaled box.
		Collider2D[] intersects = Physics2D.OverlapAreaAll(holeCoords.leftTop, holeCoords.rightBottom, superGroundLayerMask);
		for (int i = 0; i < intersects.Length; i++) {
			//if animated triggers coz of spriterenderer
			if(intersects[i].gameObject.GetComponent<SpriteRenderer>() != null || !intersects[i].enabled)
				continue;
			BoxCollider2D groundBox = null;
			// The cast throws for non-box colliders; the empty catch leaves groundBox null so they
			// are skipped.
			try	{
				groundBox = (BoxCollider2D)intersects[i];
			} catch {
				
			}
			if(groundBox == null)
				continue;
			
			BoxCoords groundCoords = new BoxCoords(groundBox.transform,groundBox,true);
			drawDiagonal(holeCoords,Color.yellow);drawDiagonal(groundCoords,Color.blue);
			// Only x is compared; every piece keeps the ground box's full height. Here the hole
			// lies strictly inside: ground -2 to 2 and hole -0.5 to 0.5 leave pieces -2 to -0.5
			// and 0.5 to 2.
			if(holeCoords.leftTop.x > groundCoords.leftTop.x && holeCoords.rightTop.x < groundCoords.rightTop.x)
			{
				// BoxCoords is a class, so the right piece needs its own copy before groundCoords
				// is changed for the left piece.
				BoxCoords rightPieceCoords = new BoxCoords(groundCoords);
				groundCoords.rightTop.x = holeCoords.leftTop.x;
				groundCoords.rightBottom.x = holeCoords.leftBottom.x;
				boxParams = groundCoords.getBoxParamsForTransform(groundBox.transform);
				addBoxColliderToGroundBlock(groundBox.transform,boxParams);
				rightPieceCoords.leftTop.x = holeCoords.rightTop.x;
				rightPieceCoords.leftBottom.x = holeCoords.rightBottom.x;
				boxParams = rightPieceCoords.getBoxParamsForTransform(groundBox.transform);
				addBoxColliderToGroundBlock(groundBox.transform,boxParams);
				markThisAsUsed(groundBox);
				
			}
			else if(holeCoords.leftTop.x < groundCoords.leftTop.x && holeCoords.rightTop.x > groundCoords.rightTop.x)
			{
				drawDiagonal(groundCoords,Color.yellow);
				groundBox.enabled = false;
				markThisAsUsed(groundBox);
			}
			else if(holeCoords.leftTop.x < groundCoords.leftTop.x)
			{
				drawDiagonal(groundCoords,Color.yellow);
				groundCoords.leftTop.x = holeCoords.rightTop.x;
				groundCoords.leftBottom.x = holeCoords.rightBottom.x;
				drawDiagonal(groundCoords,Color.blue);
				boxParams = groundCoords.getBoxParamsForTransform(groundBox.transform);
				addBoxColliderToGroundBlock(groundBox.transform,boxParams);
				markThisAsUsed(groundBox);
				//cut left hard
			}
			else if(holeCoords.rightTop.x > groundCoords.rightTop.x)
			{
				drawDiagonal(groundCoords,Color.yellow);
				groundCoords.rightTop.x = holeCoords.leftTop.x;
				groundCoords.rightBottom.x = holeCoords.leftBottom.x;
				drawDiagonal(groundCoords,Color.blue);
				boxParams = groundCoords.getBoxParamsForTransform(groundBox.transform);
				addBoxColliderToGroundBlock(groundBox.transform,boxParams);
				markThisAsUsed(groundBox);
				//cut right hard
			}
		}
	}
	
	private void markThisAsUsed(BoxCollider2D groundBox)
	{
		groundBlock.markThisAsUsed (GetInstanceID (), groundBox);
	}
	
	public void addBoxColliderToGroundBlock(Transform groundBlockTransform,HoleBehaviour.BoxCollider2DParams boxParams)
	{
		if(groundBlock != null)
			groundBlock.addBoxColliderForHole(GetInstanceID(),boxParams);
	}
	
	private void drawDiagonal(BoxCoords coords,Color whatcolor)
	{
		// Lines appear only with debugHole set and stay for 10 seconds.
		if(debugHole)
		Debug.DrawLine(coords.leftTop,coords.rightBottom,whatcolor,10.0f);
	}
}
