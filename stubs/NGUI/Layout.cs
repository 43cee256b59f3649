// Stand-in for NGUI's layout and scrolling: UIGrid, UIScrollView, SpringPanel.
using System;
using UnityEngine;

/// <summary>Lays its children out in cells, left to right and downwards (or downwards then right), on Start and on Reposition.</summary>
public class UIGrid : MonoBehaviour
{
	public enum Arrangement { Horizontal, Vertical }

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	/// <summary>Kept; children are placed at once either way.</summary>
	public bool animateSmoothly;
	public bool hideInactive = true;

	void Start() => Reposition();

	/// <summary>The children in order, leaving out inactive ones when hideInactive is set.</summary>
	public BetterList<Transform> GetChildList()
	{
		var list = new BetterList<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			var t = transform.GetChild(i);
			if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
		}
		return list;
	}

	public void Reposition()
	{
		var list = GetChildList();
		int x = 0, y = 0;
		for (int i = 0; i < list.size; i++)
		{
			var t = list[i];
			t.localPosition = new Vector3(cellWidth * x, -cellHeight * y, t.localPosition.z);
			if (arrangement == Arrangement.Horizontal) { if (++x >= maxPerLine && maxPerLine > 0) { x = 0; y++; } }
			else if (++y >= maxPerLine && maxPerLine > 0) { y = 0; x++; }
		}
	}
}

/// <summary>Scrolls by moving its panel (on the same object) and moving the clip offset the other way.</summary>
public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical, Unrestricted }

	public Movement movement = Movement.Horizontal;
	Vector3 startPosition;
	Vector2 startOffset;
	bool startKept;

	public UIPanel panel => GetComponent<UIPanel>();
	public bool canMoveHorizontally => movement == Movement.Horizontal || movement == Movement.Unrestricted;
	public bool canMoveVertically => movement == Movement.Vertical || movement == Movement.Unrestricted;

	void Awake()
	{
		startPosition = transform.localPosition;
		startOffset = panel != null ? panel.clipOffset : Vector2.zero;
		startKept = true;
	}

	/// <summary>Stops any spring and goes back to where the view started (the top of its list).</summary>
	public void ResetPosition()
	{
		var sp = GetComponent<SpringPanel>();
		if (sp != null) sp.enabled = false;
		if (!startKept) return;
		transform.localPosition = startPosition;
		var p = panel;
		if (p != null) p.clipOffset = startOffset;
	}
}

/// <summary>Moves a panel's object toward a local position, faster the larger the strength, then disables itself.</summary>
public class SpringPanel : MonoBehaviour
{
	public Vector3 target;
	public float strength = 10f;

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		var sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}

	void Update()
	{
		var before = transform.localPosition;
		var after = Vector3.Lerp(before, target, 1f - (float)Math.Exp(-strength * Time.unscaledDeltaTime));
		if ((after - target).magnitude < 0.01f) { after = target; enabled = false; }
		transform.localPosition = after;
		var p = GetComponent<UIPanel>();
		if (p != null) p.clipOffset -= new Vector2(after.x - before.x, after.y - before.y);
	}
}
