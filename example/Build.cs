using System;
using UnityEngine;

namespace Example
{
	/// <summary>Small helpers for building scene objects in code: one object for each field and name the scripts look up.</summary>
	static class Build
	{
		public static GameObject Obj(string name, Transform parent = null, bool active = true)
		{
			var go = new GameObject(name);
			if (parent != null) go.transform.SetParent(parent, false);
			if (!active) go.SetActive(false);
			return go;
		}

		public static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component => Obj(name, parent, active).AddComponent<T>();

		public static UILabel Label(string name, Transform parent, string text = "", bool active = true)
		{
			var l = Add<UILabel>(name, parent, active);
			l.text = text;
			return l;
		}

		/// <summary>A button whose click calls the named method on the target, as an NGUI onClick entry does.</summary>
		public static UIButton Button(string name, Transform parent, MonoBehaviour target, string method, bool active = true)
		{
			var go = Obj(name, parent, active);
			go.AddComponent<BoxCollider>();
			var b = go.AddComponent<UIButton>();
			if (target != null) b.onClick.Add(new EventDelegate(target, method));
			return b;
		}
	}
}
