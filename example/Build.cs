using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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
			var label = Add<UILabel>(name, parent, active);
			label.text = text;
			return label;
		}

		/// <summary>A button whose click calls the named method on the target, as an NGUI onClick entry does.</summary>
		public static UIButton Button(string name, Transform parent, MonoBehaviour target, string method, bool active = true)
		{
			var go = Obj(name, parent, active);
			go.AddComponent<BoxCollider>();
			var button = go.AddComponent<UIButton>();
			if (target != null) button.onClick.Add(new EventDelegate(target, method));
			return button;
		}
	

		/// <summary>
		/// Fills a script's unset inspector fields as a scene would: a script of the game that the scene already holds
		/// is shared; any other component, game object or transform gets a child object named after the field. The
		/// scripts of the game made this way are filled in turn.
		/// </summary>
		public static void Wire(Component c, HashSet<Component> done = null)
		{
			done ??= new HashSet<Component>();
			if (!done.Add(c)) return;
			var game = typeof(Tools).Assembly;
			foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				if (f.GetCustomAttribute<HideInInspector>() != null || f.IsInitOnly || f.GetValue(c) is object v && !(v is UnityEngine.Object o && o == null)) continue;
				var t = f.FieldType;
				if (RuntimeOnly.Contains(f.Name)) continue;
				if (t == typeof(GameObject)) f.SetValue(c, Obj(f.Name, c.transform));
				else if (t == typeof(Transform)) f.SetValue(c, Obj(f.Name, c.transform).transform);
				else if (t == typeof(Camera)) f.SetValue(c, Camera.main);
				else if (typeof(Component).IsAssignableFrom(t))
				{
					var existing = t.Assembly == game ? EngineHost.SceneObjects.SelectMany(g => g.GetComponents<Component>()).FirstOrDefault(x => t.IsInstanceOfType(x)) : null;
					if (existing == null && (t == typeof(CartBehaviour) || t == typeof(Powerup))) continue;
					if (existing == null)
					{
						var type = t == typeof(Collider) ? typeof(BoxCollider) : t == typeof(UITweener) ? typeof(TweenScale) : t;
						if (type.IsAbstract || type.IsInterface) continue;
						var go = Obj(f.Name, c.transform);
						if (type == typeof(UIButton)) go.AddComponent<BoxCollider>();
						existing = go.AddComponent(type);
						if (existing is UITweener tween) tween.enabled = false;
					}
					f.SetValue(c, existing);
					if (t.Assembly == game) Wire(existing, done);
				}
			}
		}

		/// <summary>Fields that the scripts set while they run and that a scene leaves empty.</summary>
		static readonly HashSet<string> RuntimeOnly = new HashSet<string> { "lastCheckpoint", "fluffy", "parallaxFront", "purchasedPowerUpDropped", "activePowerup" };

		/// <summary>Wires every script of the game in the scene.</summary>
		public static void WireAll()
		{
			var done = new HashSet<Component>();
			foreach (var c in EngineHost.SceneObjects.SelectMany(g => g.GetComponents<MonoBehaviour>()).Where(c => c.GetType().Assembly == typeof(Tools).Assembly).ToList()) Wire(c, done);
		}

		/// <summary>Calls the target's method when the object is clicked (an NGUI onClick entry set in the editor).</summary>
		public static void OnClick(GameObject go, MonoBehaviour target, string method)
		{
			var button = go.GetComponent<UIButton>() ?? go.AddComponent<UIButton>();
			if (go.GetComponent<Collider>() == null) go.AddComponent<BoxCollider>();
			button.onClick.Add(new EventDelegate(target, method));
		}

		public static T With<T>(this GameObject go, Action<T> set = null) where T : Component
		{
			var c = go.GetComponent<T>() ?? go.AddComponent<T>();
			set?.Invoke(c);
			return c;
		}

		public static GameObject Layer(this GameObject go, string layer) { go.layer = LayerMask.NameToLayer(layer); return go; }

		public static GameObject At(this GameObject go, float x, float y, float z = 0) { go.transform.localPosition = new Vector3(x, y, z); return go; }

		public static BoxCollider2D Box(this GameObject go, float w, float h, bool trigger = false, float ox = 0, float oy = 0)
			=> go.With<BoxCollider2D>(b => { b.size = new Vector2(w, h); b.isTrigger = trigger; b.offset = new Vector2(ox, oy); });

		public static SimpleDialogsController Dialog(string name, Transform parent)
		{
			var dialog = Add<SimpleDialogsController>(name, parent);
			dialog.window = Obj(name + "Window", dialog.transform, false);
			dialog.messageLabel = Label(name + "Message", dialog.window.transform);
			Button(name + "Ok", dialog.window.transform, dialog, "okButtonClicked");
			dialog.noButton = Button(name + "No", dialog.window.transform, dialog, "noButtonClicked").gameObject;
			return dialog;
		}

		/// <summary>Puts the objects that Wire made for a script under its window, which starts hidden.</summary>
		public static void UnderWindow(Component script, GameObject window)
		{
			foreach (Transform t in script.transform) if (t.gameObject != window) t.SetParent(window.transform, false);
			window.SetActive(false);
		}

		public static UIToggle Toggle(string name, Transform parent, MonoBehaviour target, string method)
		{
			var toggle = Button(name, parent, null, null).gameObject.AddComponent<UIToggle>();
			toggle.onChange.Add(new EventDelegate(target, method));
			return toggle;
		}

		public static T Tween<T>(Component on, float duration = 0.3f) where T : UITweener
		{
			var tween = on.gameObject.AddComponent<T>();
			tween.duration = duration;
			tween.enabled = false;
			return tween;
		}
	}
}
