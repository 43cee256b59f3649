// Stand-in for the Input.Touches plug-in's Gesture events; the host fires them for the player's taps, holds, drags, pinches and charges.
using System;
using UnityEngine;

public static class Gesture
{
	public static event Action<Vector2> onTouchDownE, onTouchE, onTouchUpE;
	public static event Action<Vector2> onMouse1DownE, onMouse1E, onMouse1UpE;
	public static event Action<DragInfo> onDraggingE;
	public static event Action<PinchInfo> onPinchE;
	public static event Action<ChargedInfo> onChargeStartE, onChargingE, onChargeEndE;

	// Host side: each fires one event; a subscriber's exception is reported as the engine does and the rest still run.
	public static void HostTouchDown(Vector2 pos) => Fire(onTouchDownE, pos);
	public static void HostTouch(Vector2 pos) => Fire(onTouchE, pos);
	public static void HostTouchUp(Vector2 pos) => Fire(onTouchUpE, pos);
	public static void HostDragging(DragInfo info) => Fire(onDraggingE, info);
	public static void HostPinch(PinchInfo info) => Fire(onPinchE, info);
	public static void HostChargeStart(ChargedInfo info) => Fire(onChargeStartE, info);
	public static void HostCharging(ChargedInfo info) => Fire(onChargingE, info);
	public static void HostChargeEnd(ChargedInfo info) => Fire(onChargeEndE, info);

	/// <summary>Drops every subscriber (tests start clean).</summary>
	public static void HostReset()
	{
		onTouchDownE = onTouchE = onTouchUpE = onMouse1DownE = onMouse1E = onMouse1UpE = null;
		onDraggingE = null; onPinchE = null; onChargeStartE = onChargingE = onChargeEndE = null;
	}

	/// <summary>Each subscriber gets its own copy of the info, so one that changes it does not change it for the next.</summary>
	static void Fire(Delegate handlers, object arg)
	{
		if (handlers == null) return;
		foreach (var h in handlers.GetInvocationList())
		{
			object a = arg is ICloneable c ? c.Clone() : arg;
			try { h.DynamicInvoke(a); }
			catch (System.Reflection.TargetInvocationException ex) { Engine.Report(ex.InnerException); }
		}
	}
}

public class DragInfo : ICloneable
{
	public Vector2 pos, delta;
	public int fingerCount = 1;
	public bool isMouse;
	public DragInfo(Vector2 pos, Vector2 delta, int fingerCount = 1, bool isMouse = false) { this.pos = pos; this.delta = delta; this.fingerCount = fingerCount; this.isMouse = isMouse; }
	public object Clone() => MemberwiseClone();
}

public class PinchInfo : ICloneable
{
	public float magnitude;
	public Vector2 pos;
	public PinchInfo(float magnitude, Vector2 pos) { this.magnitude = magnitude; this.pos = pos; }
	public object Clone() => MemberwiseClone();
}

public class ChargedInfo : ICloneable
{
	public Vector2 pos;
	public float percent;
	public object Clone() => MemberwiseClone();
}
