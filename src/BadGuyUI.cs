/*
 * Plays a timed villain cutscene: a sound, a window, a blinking overlay and then a fade-out. Each
 * of the three public entry coroutines is guarded by isAnimating, waits one frame and then starts
 * startAnimation as a separate coroutine. startAnimation is the only place that clears the flag,
 * after about 5.7 seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BadGuyUI : MonoBehaviour {

	public GameObject badguyWindow;
	public TweenAlpha blinkingTween;
	public TweenAlpha badeguyFadeoutTween;
	
	private bool isAnimating = false;

	/// <summary>
	/// Returns at once while a cutscene runs. Otherwise it sets the flag before yielding, so a
	/// second call in the same frame is refused. The Bottom and Right variants behave the same way.
	/// </summary>
	public IEnumerator startAnimationTop() {
		if (isAnimating) {
			yield break;
		}
		isAnimating = true;
		yield return null;
		StartCoroutine(startAnimation());
	} 
	public IEnumerator startAnimationBottom() {
		if (isAnimating) {
			yield break;
		}
		isAnimating = true;
		yield return null;
		StartCoroutine(startAnimation());
	} 
	public IEnumerator startAnimationRight() {
		if (isAnimating) {
			yield break;
		}
		isAnimating = true;
		yield return null;
		StartCoroutine(startAnimation());
	} 

	/// <summary>
	/// Calling this directly skips the isAnimating check, so a run can overlap one already playing.
	/// Timeline: 0.2 s, sound, 0.5 s, window and blink, 2 s, fade-out, 3 s, hide.
	/// </summary>
	public IEnumerator startAnimation() {
	
		H.FadeMusic(0.3f, 0.2f);
		yield return new WaitForSeconds(0.2f);

		PlaySoundResult psr = MasterAudio.PlaySound(GlobalStates.sound_evilVoice);

		yield return new WaitForSeconds(0.5f);
		badguyWindow.SetActive(true);
		blinkingTween.gameObject.SetActive(true);
		blinkingTween.PlayForward();
		yield return new WaitForSeconds(2f);
		blinkingTween.ResetToBeginning();
		blinkingTween.gameObject.SetActive(false);
		badeguyFadeoutTween.PlayForward();
		// PlaySound can return null when nothing played, so the fade is only requested on a real
		// result.
		if (psr != null) {
			psr.ActingVariation.FadeOutNow(3f);
		}
		H.FadeMusic(1f, 1f);

		yield return new WaitForSeconds(3f);
		badeguyFadeoutTween.ResetToBeginning();
		// The flag is cleared before the window is hidden, within the same frame.
		isAnimating = false;
	
		badguyWindow.SetActive(false);
	}
}
