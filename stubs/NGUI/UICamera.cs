// Stand-in for NGUI's UICamera: the object under the pointer, and the host's clicks on UI objects.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	/// <summary>The UI object under the current tap; null when the tap is over the game. Set by the host and during HostClick.</summary>
	public static GameObject hoveredObject;

	/// <summary>
	/// Host side: a tap on a UI object. When the object is active and its collider (if any) is enabled, sends it the
	/// OnClick message (to every script on it, as NGUI does), with hoveredObject set to it meanwhile. Returns whether it was sent.
	/// </summary>
	public static bool HostClick(GameObject go)
	{
		if (go == null || !go.activeInHierarchy) return false;
		var col = go.GetComponent<Collider>();
		if (col != null && !col.enabled) return false;
		var before = hoveredObject;
		hoveredObject = go;
		try { go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver); }
		finally { hoveredObject = before; }
		return true;
	}

	/// <summary>Host side: a press (true) or release (false) on a UI object: the OnPress message, under the same conditions as HostClick.</summary>
	public static bool HostPress(GameObject go, bool pressed)
	{
		if (go == null || !go.activeInHierarchy) return false;
		var col = go.GetComponent<Collider>();
		if (col != null && !col.enabled) return false;
		go.SendMessage("OnPress", pressed, SendMessageOptions.DontRequireReceiver);
		return true;
	}
}
