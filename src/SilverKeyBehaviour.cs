/*
 * Adds nothing to CollectableBehaviour; a silver key behaves as its base class does.
 */
using UnityEngine;

public class SilverKeyBehaviour : CollectableBehaviour {

}
