// Stand-in for NGUI's EventDelegate: a script and method name (or a C# callback) to call, kept in lists that widgets fire.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	public MonoBehaviour target;
	public string methodName;
	public bool oneShot;
	Callback callback;

	public EventDelegate(Callback call) { callback = call; }
	public EventDelegate(MonoBehaviour target, string methodName) { this.target = target; this.methodName = methodName; }

	/// <summary>Calls the callback, or the target's method by name; an exception is printed and the caller goes on, as in the engine.</summary>
	public bool Execute()
	{
		try
		{
			if (callback != null) { callback(); return true; }
			if (target == null || string.IsNullOrEmpty(methodName)) return false;
			for (var t = target.GetType(); t != null; t = t.BaseType)
			{
				var m = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m == null) continue;
				m.Invoke(target, null);
				return true;
			}
			Debug.LogError("EventDelegate: " + target.GetType().Name + " has no method " + methodName + "()");
		}
		catch (TargetInvocationException ex) { Report(ex.InnerException); }
		catch (Exception ex) { Report(ex); }
		return false;
	}
	static void Report(Exception ex) { EngineHost.exceptions.Add(ex); Debug.LogError(ex.GetType().Name + ": " + ex.Message + "\n" + ex.StackTrace); }

	bool Matches(EventDelegate other) => other != null && (callback != null ? callback == other.callback : other.callback == null && target == other.target && methodName == other.methodName);

	/// <summary>Runs every delegate of the list (a change to the list during the run takes effect next time); one-shot ones are removed.</summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (var ed in list.ToArray())
		{
			if (ed == null) continue;
			ed.Execute();
			if (ed.oneShot) list.Remove(ed);
		}
	}

	public static EventDelegate Add(List<EventDelegate> list, Callback call, bool oneShot = false) => Add(list, new EventDelegate(call), oneShot);
	public static EventDelegate Add(List<EventDelegate> list, EventDelegate ed, bool oneShot = false)
	{
		var same = list.Find(e => e != null && e.Matches(ed));
		if (same != null) return same;
		ed.oneShot = oneShot;
		list.Add(ed);
		return ed;
	}
	public static void Set(List<EventDelegate> list, Callback call) { list.Clear(); Add(list, call); }
}
