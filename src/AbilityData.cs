using UnityEngine;

// Should be attached to an empty gameobject
public class AbilityData : MonoBehaviour {
	public static Ability[] abilities;

	public Ability[] _abilities;
	
	public void saveAbilitiesToStaticVariable() {
		abilities = _abilities;
	}
}
