// Stand-in for NGUI's widgets and panels: UIRect, UIWidget, UILabel, UISprite, UI2DSprite, UITexture, UI2DSpriteAnimation, UIPanel. They keep what is set on them; nothing is drawn.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
	public GameObject cachedGameObject => gameObject;
	public Transform cachedTransform => transform;
}

public class UIWidget : UIRect
{
	public Color color = Color.white;
	public override float alpha { get => color.a; set => color.a = Mathf.Clamp01(value); }
}

public class UILabel : UIWidget
{
	public string text = "";
}

public class UISprite : UIWidget
{
	public string spriteName;
}

public class UI2DSprite : UIWidget
{
	public Sprite sprite2D;
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

/// <summary>Flips no frames.</summary>
public class UI2DSpriteAnimation : MonoBehaviour { }

/// <summary>
/// The clip region is baseClipRegion (centre x, y and size z, w in the panel's local space; zero size means the screen)
/// moved by clipOffset, which scrolling changes opposite to the panel's position so the region stays put.
/// </summary>
public class UIPanel : UIRect
{
	float panelAlpha = 1f;
	public Vector2 clipOffset;
	public Vector4 baseClipRegion;
	public override float alpha { get => panelAlpha; set => panelAlpha = Mathf.Clamp01(value); }

	/// <summary>Bottom-left, top-left, top-right, bottom-right corners of the clip region in world space.</summary>
	public Vector3[] worldCorners
	{
		get
		{
			float w = baseClipRegion.z > 0 ? baseClipRegion.z : Screen.width, h = baseClipRegion.w > 0 ? baseClipRegion.w : Screen.height;
			float cx = baseClipRegion.x + clipOffset.x, cy = baseClipRegion.y + clipOffset.y;
			float x0 = cx - w / 2f, x1 = cx + w / 2f, y0 = cy - h / 2f, y1 = cy + h / 2f;
			return new[] { transform.TransformPoint(x0, y0, 0), transform.TransformPoint(x0, y1, 0), transform.TransformPoint(x1, y1, 0), transform.TransformPoint(x1, y0, 0) };
		}
	}
}
