// Stand-in for NGUI's UIInput: a text field whose value shows in its label; the host types into it.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public static UIInput current;
	public static UIInput selection;

	public UILabel label;
	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	string text = "";

	public string value
	{
		get => text;
		set
		{
			value = value ?? "";
			if (value == text) return;
			text = value;
			if (label != null) label.text = value;
			Fire(onChange);
		}
	}

	public bool isSelected
	{
		get => selection == this;
		set { if (value) selection = this; else if (selection == this) selection = null; }
	}

	void Fire(List<EventDelegate> list)
	{
		var before = current;
		current = this;
		try { EventDelegate.Execute(list); }
		finally { current = before; }
	}

	void OnClick() { if (enabled) isSelected = true; }

	/// <summary>The selected input if it is active and enabled, else the first active and enabled one.</summary>
	public static UIInput Active
	{
		get
		{
			if (selection != null && selection.isActiveAndEnabled) return selection;
			foreach (var i in FindObjectsOfType<UIInput>()) if (i.isActiveAndEnabled) return i;
			return null;
		}
	}

	/// <summary>Host side: selects the active input and replaces its value with the text. False when no input is on screen.</summary>
	public static bool HostType(string text)
	{
		var input = Active;
		if (input == null) return false;
		input.isSelected = true;
		input.value = text;
		return true;
	}
}
