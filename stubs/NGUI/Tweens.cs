// Stand-in for NGUI's tweens: UITweener, TweenAlpha, TweenScale, TweenPosition. They run in Update over time and call onFinished.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An enabled tween moves its factor from 0 to 1 (forward) or 1 to 0 (reverse) over duration seconds of unscaled time,
/// applying the eased value each frame; at the end it disables itself and runs onFinished.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut }

	public Method method = Method.Linear;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	float factor;
	int direction = 1;

	public void PlayForward() => Play(true);
	public void PlayReverse() => Play(false);
	public void Play(bool forward)
	{
		direction = forward ? 1 : -1;
		enabled = true;
	}

	/// <summary>Back to the start of the current direction, applied at once.</summary>
	public void ResetToBeginning()
	{
		factor = direction < 0 ? 1f : 0f;
		Sample(factor, false);
	}

	/// <summary>Jumps to the end value (factor 1) and stops, without running onFinished.</summary>
	public void AssumeEndValue()
	{
		factor = 1f;
		Sample(1f, true);
		enabled = false;
	}

	public void SetOnFinished(EventDelegate.Callback del) => EventDelegate.Set(onFinished, del);

	void Update()
	{
		factor += duration > 0f ? direction * Time.unscaledDeltaTime / duration : direction;
		if (factor >= 1f && direction > 0 || factor <= 0f && direction < 0)
		{
			factor = Mathf.Clamp01(factor);
			Sample(factor, true);
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
		else Sample(factor, false);
	}

	public void Sample(float f, bool isFinished)
	{
		float v = Mathf.Clamp01(f);
		switch (method)
		{
			case Method.EaseIn: v = 1f - Mathf.Cos(v * Mathf.PI * 0.5f); break;
			case Method.EaseOut: v = Mathf.Sin(v * Mathf.PI * 0.5f); break;
			case Method.EaseInOut: v = v - Mathf.Sin(v * Mathf.PI * 2f) / (Mathf.PI * 2f); break;
		}
		OnUpdate(v, isFinished);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);
}

/// <summary>Tweens the alpha of the widget or panel on its object.</summary>
public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;
	float ownAlpha = 1f;

	public float value
	{
		get { var r = GetComponent<UIRect>(); return r != null ? r.alpha : ownAlpha; }
		set { var r = GetComponent<UIRect>(); if (r != null) r.alpha = value; else ownAlpha = value; }
	}
	protected override void OnUpdate(float f, bool isFinished) => value = from + (to - from) * f;
}

/// <summary>Tweens transform.localScale.</summary>
public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value { get => transform.localScale; set => transform.localScale = value; }
	protected override void OnUpdate(float f, bool isFinished) => value = from + (to - from) * f;
}

/// <summary>Tweens transform.localPosition.</summary>
public class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public Vector3 value { get => transform.localPosition; set => transform.localPosition = value; }
	protected override void OnUpdate(float f, bool isFinished) => value = from + (to - from) * f;
}
