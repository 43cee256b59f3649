/*
 * Shows its render object on spawn and hides it when touched, then runs the base collectable
 * behaviour.
 */
using UnityEngine;

public class NinjaCoinBehaviour : CollectableBehaviour {

	public GameObject CoinThatRenders;
	
	public override void spawn() {
		if (CoinThatRenders != null) {
			CoinThatRenders.SetActive(true);
		}
		base.spawn();
	}

	public override void playerTouched() {
		if (CoinThatRenders != null) {
			CoinThatRenders.SetActive(false);
		}
		base.playerTouched();
	}
}
