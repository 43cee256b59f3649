/*
 * Adds no members, so it acts exactly like CollectableBehaviour as a separate component type.
 */
using UnityEngine;

public class PotionBehaviour : CollectableBehaviour {

}
