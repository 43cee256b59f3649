/*
 * Casts a line from this object to its first child to test for ground on the given layers, and can
 * draw that line each frame.
 */
using UnityEngine;

public class GroundCheck : MonoBehaviour
{
	public bool drawDebugLine;
	public Color debugLineColor;

	[HideInInspector]
	public Transform lineEnding;
	
	void Start()
	{
		lineEnding = transform.GetChild(0);
	}

	void LateUpdate()
	{
		if(drawDebugLine)
		{
			Debug.DrawLine(transform.position, lineEnding.position, debugLineColor );
		}
	}

	public bool isTouchingGround(LayerMask lm)
	{
		return Physics2D.Linecast(transform.position, lineEnding.position, lm);
	}

	/// <summary>
	/// Throws when nothing is hit, because the cast's collider is then null; call isTouchingGround
	/// first.
	/// </summary>
	public GameObject getWhatIAmTouching(LayerMask lm)
	{
		return Physics2D.Linecast(transform.position, lineEnding.position, lm).collider.gameObject;
	}
}
