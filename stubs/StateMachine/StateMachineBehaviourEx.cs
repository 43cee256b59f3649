// Stand-in for SBS's StateMachineBehaviourEx: an enum state whose change calls <Old>_ExitState and <New>_EnterState, and per-frame <State>_Update/_FixedUpdate/_LateUpdate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace SBS
{
	public class StateMachineBehaviourEx : MonoBehaviour
	{
		Enum state;
		float stateChangedAt;
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>
		/// Every assignment is a transition, the same state too: <Old>_ExitState, then <New>_EnterState
		/// (one returning IEnumerator runs as a coroutine), and timeInCurrentState starts again at 0.
		/// </summary>
		public Enum currentState
		{
			get => state;
			set
			{
				Enum old = state;
				if (old != null) CallState(old, "ExitState");
				state = value;
				stateChangedAt = Time.time;
				if (value != null) CallState(value, "EnterState");
			}
		}

		/// <summary>Seconds of game time since currentState was last set.</summary>
		public float timeInCurrentState => Time.time - stateChangedAt;

		// The engine calls these by name when the subclass has none of its own; a subclass that declares its own calls base.Update() etc.
		protected virtual void Update() { if (state != null) CallState(state, "Update"); }
		protected virtual void FixedUpdate() { if (state != null) CallState(state, "FixedUpdate"); }
		protected virtual void LateUpdate() { if (state != null) CallState(state, "LateUpdate"); }

		void CallState(Enum s, string suffix)
		{
			var m = Find(GetType(), s + "_" + suffix);
			if (m == null) return;
			var result = m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
			if (result is IEnumerator routine) StartCoroutine(routine);
		}

		static MethodInfo Find(Type type, string name)
		{
			if (methods.TryGetValue((type, name), out var m)) return m;
			for (var t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			return methods[(type, name)] = m;
		}
	}
}
