// Stand-in for NGUI's buttons and toggles: UIButtonColor, UIButton, UIToggle. A click is the OnClick message that UICamera.HostClick sends.
using System.Collections.Generic;
using UnityEngine;

/// <summary>Shows its state by the colour of the tween target's widget.</summary>
public class UIButtonColor : MonoBehaviour
{
	public enum State { Normal, Hover, Pressed, Disabled }

	public GameObject tweenTarget;
	public Color defaultColor = Color.white;
	public Color hover = new Color(0.9f, 0.9f, 0.9f);
	public Color pressed = new Color(0.7f, 0.7f, 0.7f);
	public Color disabledColor = new Color(0.5f, 0.5f, 0.5f);
	bool colorRead;

	public State state { get; private set; }

	void Init()
	{
		if (colorRead) return;
		colorRead = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		var w = tweenTarget.GetComponent<UIWidget>();
		if (w != null) defaultColor = w.color;
	}

	protected virtual void Awake() => Init();

	public void SetState(State s, bool instant)
	{
		Init();
		state = s;
		var w = tweenTarget != null ? tweenTarget.GetComponent<UIWidget>() : null;
		if (w == null) return;
		switch (s)
		{
			case State.Hover: w.color = hover; break;
			case State.Pressed: w.color = pressed; break;
			case State.Disabled: w.color = disabledColor; break;
			default: w.color = defaultColor; break;
		}
	}
}

/// <summary>Runs onClick on the OnClick message while it is enabled and its collider is enabled.</summary>
public class UIButton : UIButtonColor
{
	public List<EventDelegate> onClick = new List<EventDelegate>();

	/// <summary>The component is enabled and its collider (if any) too. Setting it switches the collider, adding a BoxCollider if there is none.</summary>
	public bool isEnabled
	{
		get { var col = GetComponent<Collider>(); return enabled && (col == null || col.enabled); }
		set
		{
			if (isEnabled == value) return;
			var col = GetComponent<Collider>();
			if (col == null) col = gameObject.AddComponent<BoxCollider>();
			col.enabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	void OnEnable() => SetState(isEnabled ? State.Normal : State.Disabled, true);

	void OnClick() { if (isEnabled) EventDelegate.Execute(onClick); }

	/// <summary>Host side: clicks this button as a tap on it would (see UICamera.HostClick).</summary>
	public bool HostClick() => UICamera.HostClick(gameObject);
}

/// <summary>A click flips it; toggles sharing a non-zero group are radio buttons. Before Start, setting value sets startsActive; Start applies startsActive and fires onChange once.</summary>
public class UIToggle : MonoBehaviour
{
	public static UIToggle current;
	static readonly List<UIToggle> live = new List<UIToggle>();

	public int group;
	public bool startsActive;
	public bool optionCanBeNone;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	bool isActive, begun;

	public bool value
	{
		get => begun ? isActive : startsActive;
		set
		{
			if (!begun) { startsActive = value; return; }
			if (value == isActive) return;
			if (!value && group != 0 && !optionCanBeNone && !live.Exists(t => t != null && t != this && t.group == group && t.isActive)) return;
			Apply(value);
		}
	}

	void Apply(bool state)
	{
		if (state && group != 0)
			foreach (var t in live.ToArray()) if (t != null && t != this && t.group == group && t.isActive) t.Apply(false);
		isActive = state;
		var before = current;
		current = this;
		try { EventDelegate.Execute(onChange); }
		finally { current = before; }
	}

	void Awake() => begun = false;
	void OnEnable() { if (!live.Contains(this)) live.Add(this); }
	void OnDisable() => live.Remove(this);
	void Start() { begun = true; Apply(startsActive); }
	void OnClick() { if (enabled) value = !value; }
}

/// <summary>Runs its lists on the press and release messages that the host sends.</summary>
public class UIEventTrigger : MonoBehaviour
{
	public List<EventDelegate> onPress = new List<EventDelegate>();
	public List<EventDelegate> onRelease = new List<EventDelegate>();

	void OnPress(bool pressed)
	{
		if (enabled) EventDelegate.Execute(pressed ? onPress : onRelease);
	}
}
