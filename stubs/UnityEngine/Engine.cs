// Stand-in for the Unity engine's player loop: lifecycle messages by reflection, coroutines, invokes, Instantiate/Destroy and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }
	public class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
	public class AsyncOperation : YieldInstruction { public bool isDone { get; internal set; } }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal object waitFor;
		internal float resumeAt;
		internal int lastFrame = -1;
	}

	internal class PendingInvoke { public MonoBehaviour owner; public string method; public float at, repeat; }

	internal static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
		static readonly List<(Object obj, float at)> toDestroy = new List<(Object, float)>();
		static readonly List<Behaviour> toStart = new List<Behaviour>();
		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		internal static bool makingTemplate, building;
		static readonly List<GameObject> built = new List<GameObject>();
		internal static int frame;

		internal static void Register(GameObject go) { objects.Add(go); if (building) built.Add(go); }

		internal static MethodInfo FindMethod(Type t, string name)
		{
			if (methods.TryGetValue((t, name), out var m)) return m;
			for (var k = t; k != null && m == null; k = k.BaseType)
				m = k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
			return methods[(t, name)] = m;
		}

		/// <summary>Calls a message on a script; an exception is printed and the frame goes on, as in the engine.</summary>
		internal static bool Call(Behaviour b, string name, object arg = null, bool withArg = false)
		{
			var m = FindMethod(b.GetType(), name);
			if (m == null) return false;
			try
			{
				var ps = m.GetParameters();
				var result = m.Invoke(b, ps.Length == 0 ? null : new[] { withArg || arg != null ? arg : (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
				if (result is IEnumerator e && b is MonoBehaviour mb) StartCoroutine(mb, e, null);
			}
			catch (TargetInvocationException ex) { Report(ex.InnerException); }
			return true;
		}
		internal static void Report(Exception ex) { EngineHost.exceptions.Add(ex); Debug.LogError(ex.GetType().Name + ": " + ex.Message + "\n" + ex.StackTrace); }

		static IEnumerable<Behaviour> Behaviours(GameObject go) => go.transform.Self().SelectMany(t => t.gameObject.components.OfType<Behaviour>()).ToList();

		internal static void ComponentAdded(Component c)
		{
			if (c.gameObject.template || building || !(c is Behaviour b) || !c.gameObject.activeInHierarchy) return;
			Wake(b);
		}
		static void Wake(Behaviour b)
		{
			if (b.destroyed) return;
			if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
			if (b.enabled && !b.enabledCalled && b.gameObject.activeInHierarchy) { b.enabledCalled = true; Call(b, "OnEnable"); }
			if (!b.started && !toStart.Contains(b)) toStart.Add(b);
		}
		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			if (go.template || building) return;
			foreach (var b in Behaviours(go))
			{
				if (!b.gameObject.activeInHierarchy && nowActive) continue;
				if (nowActive) Wake(b);
				else
				{
					if (b.enabledCalled) { b.enabledCalled = false; Call(b, "OnDisable"); }
					if (b is MonoBehaviour mb) StopCoroutines(mb, c => true);
				}
			}
		}
		internal static void EnabledChanged(Behaviour b)
		{
			if (b.gameObject.template || building || !b.gameObject.activeInHierarchy) return;
			if (b.enabled) Wake(b);
			else if (b.enabledCalled) { b.enabledCalled = false; Call(b, "OnDisable"); }
		}

		// ---- coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			var c = new Coroutine { owner = owner, methodName = name };
			if (routine == null) { c.done = true; return c; }
			if (!owner.gameObject.activeInHierarchy) { Debug.LogWarning("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!"); c.done = true; return c; }
			c.stack.Push(routine);
			coroutines.Add(c);
			Step(c);
			return c;
		}
		internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
		{
			foreach (var c in coroutines.Where(c => c.owner == owner && which(c)).ToList()) { c.done = true; coroutines.Remove(c); }
		}
		static void Step(Coroutine c)
		{
			c.lastFrame = frame;
			c.waitFor = null;
			while (!c.done)
			{
				var top = c.stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch (Exception ex) { Report(ex); c.done = true; break; }
				if (c.done) break;
				if (!moved) { c.stack.Pop(); if (c.stack.Count == 0) c.done = true; continue; }
				var y = top.Current;
				if (y is IEnumerator inner) { c.stack.Push(inner); continue; }
				if (y is Coroutine other && other.done) continue;
				if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
				c.waitFor = y ?? "frame";
				break;
			}
			if (c.done) coroutines.Remove(c);
		}
		static bool Ready(Coroutine c)
		{
			switch (c.waitFor)
			{
				case WaitForSeconds _: return Time.time >= c.resumeAt - 1e-5f;
				case Coroutine o: return o.done;
				case AsyncOperation op: return op.isDone;
				default: return true;
			}
		}
		static void RunCoroutines()
		{
			foreach (var c in coroutines.ToList())
			{
				if (c.done || c.lastFrame == frame) continue;
				if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; coroutines.Remove(c); continue; }
				if (Ready(c)) Step(c);
			}
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat) => invokes.Add(new PendingInvoke { owner = owner, method = method, at = Time.time + time, repeat = repeat });
		static void RunInvokes()
		{
			foreach (var i in invokes.Where(i => Time.time >= i.at - 1e-5f).ToList())
			{
				if (i.owner.destroyed) { invokes.Remove(i); continue; }
				if (i.repeat > 0) i.at += i.repeat; else invokes.Remove(i);
				if (i.owner.gameObject.activeInHierarchy || i.repeat <= 0) Call(i.owner, i.method);
			}
		}

		// ---- Instantiate / Destroy
		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
		{
			var srcGo = original is Component oc ? oc.gameObject : (GameObject)original;
			var map = new Dictionary<Object, Object>();
			var copy = CopyTree(srcGo.transform, map);
			copy.name = srcGo.name + "(Clone)";
			foreach (var pair in map.ToList()) if (pair.Key is Component src && !(src is Transform)) Remap(src, (Component)pair.Value, map);
			if (position.HasValue) copy.transform.position = position.Value;
			if (rotation.HasValue) copy.transform.rotation = rotation.Value;
			if (!makingTemplate)
			{
				foreach (var t in copy.transform.Self()) { t.gameObject.template = false; Register(t.gameObject); }
				if (!building && copy.activeInHierarchy) foreach (var b in Behaviours(copy)) if (b.gameObject.activeInHierarchy) Wake(b);
			}
			return original is Component ? map[original] : copy;
		}
		static GameObject CopyTree(Transform src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(true) { name = src.name, layer = src.gameObject.layer, tag = src.gameObject.tag, activeSelfFlag = src.gameObject.activeSelf, template = true };
			map[src.gameObject] = go;
			foreach (var c in src.gameObject.components)
			{
				Component copy;
				if (c is Transform) { var t = new Transform { localPosition = c.transform.localPosition, localRotation = c.transform.localRotation, localScale = c.transform.localScale }; t.gameObject = go; go.transform = t; copy = t; }
				else
				{
					if (IsEngineType(c.GetType())) copy = c.CloneFor(go);
					else { copy = (Component)Activator.CreateInstance(c.GetType(), true); copy.gameObject = go; }
					if (copy is Behaviour b) { b.awoken = b.started = b.enabledCalled = false; b.enabledRaw = ((Behaviour)c).enabled; }
				}
				go.components.Add(copy);
				map[c] = copy;
			}
			foreach (var child in src.children) CopyTree(child, map).transform.SetParent(go.transform, false);
			return go;
		}
		/// <summary>
		/// As the engine's serializer leaves a script: its serialized strings, lists, arrays and [Serializable] objects
		/// are never null, but empty or default.
		/// </summary>
		internal static void FillSerializedDefaults(object obj, int depth)
		{
			// Objects nested deeper than depth 3 keep null fields. That is a shallower limit than
			// the serialization depth of 10 that Unity applies.
			if (IsEngineType(obj.GetType()) || depth > 3) return;
			foreach (var f in obj.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				if (f.IsInitOnly || f.IsNotSerialized || !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null || f.GetValue(obj) != null) continue;
				var t = f.FieldType;
				if (t == typeof(string)) f.SetValue(obj, "");
				else if (t.IsArray && Serializable(t.GetElementType())) f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
				else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0])) f.SetValue(obj, Activator.CreateInstance(t));
				else if (t.IsClass && !t.IsAbstract && !t.IsGenericType && t.IsSerializable && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
				{
					var v = Activator.CreateInstance(t);
					FillSerializedDefaults(v, depth + 1);
					f.SetValue(obj, v);
				}
			}
		}
		static bool IsEngineType(Type t) => t.Assembly == typeof(Engine).Assembly;
		/// <summary>Copies the fields the engine would serialize, pointing references inside the copied tree at the copies.</summary>
		static void Remap(Component src, Component copy, Dictionary<Object, Object> map)
		{
			bool engineType = IsEngineType(src.GetType());
			for (var t = src.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized && !engineType) continue;
					if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					if (!engineType && !Serializable(f.FieldType)) continue;
					f.SetValue(copy, CloneValue(f.GetValue(src), map));
				}
		}
		static bool Serializable(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)
			|| (t.IsArray && Serializable(t.GetElementType())) || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0])) || t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericType;
		static object CloneValue(object v, Dictionary<Object, Object> map)
		{
			switch (v)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out var m) ? m : o;
				case string _: return v;
				case Array a:
					var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) arr.SetValue(CloneValue(a.GetValue(i), map), i);
					return arr;
				case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
					var list = (IList)Activator.CreateInstance(v.GetType());
					foreach (var e in l) list.Add(CloneValue(e, map));
					return list;
			}
			var type = v.GetType();
			if (type.IsValueType || !type.IsSerializable || typeof(Delegate).IsAssignableFrom(type) || type.IsGenericType) return v;
			var copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
			for (var t = type; t != null; t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) f.SetValue(copy, CloneValue(f.GetValue(v), map));
			return copy;
		}

		internal static void Destroy(Object obj, float t)
		{
			if (obj is null) return;
			toDestroy.Add((obj, Time.time + t));
		}
		internal static void DestroyNow(Object obj)
		{
			if (obj is null || obj.destroyed) return;
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy && !go.template) ActiveChanged(go, false);
				foreach (var t in go.transform.Self().Reverse().ToList())
				{
					foreach (var c in t.gameObject.components.ToList()) { if (c is Behaviour b && b.awoken) Call(b, "OnDestroy"); c.destroyed = true; }
					t.gameObject.destroyed = true;
					objects.Remove(t.gameObject);
					invokes.RemoveAll(i => i.owner.gameObject == t.gameObject);
				}
				go.transform.parent?.children.Remove(go.transform);
			}
			else if (obj is Component c)
			{
				// A Transform is skipped silently, unlike Unity, which refuses with an error
				// message.
				if (c is Transform) return;
				if (c is Behaviour b && b.enabledCalled) { b.enabledCalled = false; Call(b, "OnDisable"); }
				if (c is Behaviour b2 && b2.awoken) Call(b2, "OnDestroy");
				c.destroyed = true;
				c.gameObject.components.Remove(c);
				if (c is MonoBehaviour mb) { StopCoroutines(mb, x => true); invokes.RemoveAll(i => i.owner == mb); }
			}
			else obj.destroyed = true;
		}

		// ---- frames
		internal static void Frame()
		{
			frame++;
			// Every frame lasts exactly EngineHost.frameTime, and realtimeSinceStartup advances by
			// the same amount. Unity instead measures each frame's real duration.
			float dt = EngineHost.frameTime;
			Time.unscaledDeltaTime = dt;
			Time.realtimeSinceStartup += dt;
			Time.unscaledTime += dt;
			Time.deltaTime = dt * Time.timeScale;
			Time.time += Time.deltaTime;
			Time.frameCount = frame;

			foreach (var b in toStart.OrderBy(Order).ToList())
			{
				if (b.destroyed) { toStart.Remove(b); continue; }
				if (!b.isActiveAndEnabled) continue;
				toStart.Remove(b);
				b.started = true;
				Call(b, "Start");
			}

			// No cap bounds this loop. Unity limits deltaTime, and so the fixed steps in one
			// frame, by Time.maximumDeltaTime. Here a large frameTime or timeScale runs many
			// FixedUpdate calls in a single frame.
			fixedAccumulator += Time.deltaTime;
			while (fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
			{
				fixedAccumulator -= Time.fixedDeltaTime;
				float keep = Time.deltaTime;
				Time.deltaTime = Time.fixedDeltaTime;
				Message("FixedUpdate");
				Physics2D.Simulate(Time.fixedDeltaTime);
				Time.deltaTime = keep;
			}
			EngineHost.beforeUpdate?.Invoke();
			Message("Update");
			RunCoroutines();
			RunInvokes();
			Message("LateUpdate");
			foreach (var d in toDestroy.Where(d => Time.time >= d.at - 1e-5f).ToList()) { toDestroy.Remove(d); DestroyNow(d.obj); }
			if (pendingScene != null) { var s = pendingScene; pendingScene = null; LoadNow(s); }
		}
		static float fixedAccumulator;
		/// <summary>
		/// Scripts get the message in the order of objects and then of components, ignoring
		/// executionOrder. In Unity, script execution order also sorts FixedUpdate, Update and
		/// LateUpdate.
		/// </summary>
		internal static void Message(string name)
		{
			foreach (var go in objects.ToList())
			{
				if (go.destroyed || !go.activeInHierarchy) continue;
				foreach (var c in go.components.ToList())
					if (c is Behaviour b && b.started && b.isActiveAndEnabled && FindMethod(b.GetType(), name) != null) Call(b, name);
			}
		}
		internal static void Broadcast(string name, object arg)
		{
			foreach (var go in objects.ToList())
				if (!go.destroyed && go.activeInHierarchy)
					foreach (var c in go.components.OfType<MonoBehaviour>().ToList()) Call(c, name, arg, true);
		}

		// ---- scenes
		internal static string pendingScene;
		internal static AsyncOperation pendingOperation;
		internal static void LoadNow(string name)
		{
			int index = EngineHost.sceneNames.IndexOf(name);
			// The current scene is torn down before the name is checked, so an unknown scene
			// leaves nothing loaded and stops the run. Unity logs an error and keeps the current
			// scene.
			foreach (var go in objects.Where(g => g.transform.parent == null && !g.keepOnLoad).ToList()) DestroyNow(go);
			toDestroy.Clear();
			if (index < 0)
			{
				EngineHost.Stop("Scene '" + name + "' is not available in this build.");
				return;
			}
			Application.loadedLevel = index;
			Application.loadedLevelName = name;
			Time.levelLoadedAt = Time.time;
			building = true;
			built.Clear();
			try { EngineHost.sceneBuilders[index](); }
			finally { building = false; }
			foreach (var b in built.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Behaviour>()).OrderBy(Order).ToList()) Wake(b);
			Broadcast("OnLevelWasLoaded", index);
			if (pendingOperation != null) { pendingOperation.isDone = true; pendingOperation = null; }
			EngineHost.sceneLoaded?.Invoke(name);
		}

		static int Order(Behaviour b) => EngineHost.executionOrder.TryGetValue(b.GetType(), out int o) ? o : 0;

		internal static void Reset()
		{
			foreach (var go in objects.ToList()) { go.destroyed = true; foreach (var c in go.components) c.destroyed = true; }
			objects.Clear(); coroutines.Clear(); invokes.Clear(); toDestroy.Clear(); toStart.Clear(); built.Clear();
			pendingScene = null; pendingOperation = null; fixedAccumulator = 0; frame = 0;
		}
	}

	/// <summary>
	/// The host-facing side of the engine stand-in: the example program and the tests register scenes and prefabs
	/// and step frames through it. It has no counterpart in the real engine.
	/// </summary>
	public static class EngineHost
	{
		internal static readonly List<string> sceneNames = new List<string>();
		internal static readonly List<Action> sceneBuilders = new List<Action>();
		internal static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
		public static readonly List<Exception> exceptions = new List<Exception>();
		public static float frameTime = 0.02f;
		/// <summary>The project's script execution order: scripts with a higher number wake and start later.</summary>
		public static readonly Dictionary<Type, int> executionOrder = new Dictionary<Type, int>();
		public static Action beforeUpdate;
		public static Action<string> sceneLoaded;
		/// <summary>Why the run stopped (Application.Quit or a scene that is not built); null while it runs.</summary>
		public static string stopped;
		public static Action<string> onStop;

		/// <summary>Registers a scene; its build index is the order of registration.</summary>
		public static void RegisterScene(string name, Action build) { sceneNames.Add(name); sceneBuilders.Add(build); }
		/// <summary>Builds a prefab: objects made inside are templates, outside every scene, and get no messages.</summary>
		public static GameObject Prefab(string resourcePath, Action<GameObject> build)
		{
			bool was = Engine.makingTemplate;
			Engine.makingTemplate = true;
			try
			{
				var go = new GameObject(resourcePath.Substring(resourcePath.LastIndexOf('/') + 1));
				build(go);
				if (resourcePath.Length > 0) resources[resourcePath] = go;
				return go;
			}
			finally { Engine.makingTemplate = was; }
		}
		public static IEnumerable<GameObject> SceneObjects => Engine.objects.Where(g => !g.destroyed);

		/// <summary>Starts the game at a build index, as the player does with scene 0.</summary>
		public static void Start(int index = 0) { stopped = null; Engine.LoadNow(sceneNames[index]); }
		public static void Step() { if (stopped == null) Engine.Frame(); }
		public static void Frames(int n) { for (int i = 0; i < n && stopped == null; i++) Engine.Frame(); }
		public static void Seconds(float s) => Frames(Mathf.CeilToInt(s / frameTime - 1e-4f));
		/// <summary>Runs frames until the condition holds or the time (unscaled seconds) runs out.</summary>
		public static bool RunUntil(Func<bool> condition, float maxSeconds)
		{
			for (int i = 0; i < maxSeconds / frameTime && stopped == null; i++) { if (condition()) return true; Engine.Frame(); }
			return condition();
		}
		public static void Stop(string why) { stopped = why; Debug.Log(why); onStop?.Invoke(why); }

		/// <summary>Forgets every object, scene, prefab and pending call (tests start from a clean engine).</summary>
		public static void Reset()
		{
			Engine.Reset();
			sceneNames.Clear(); sceneBuilders.Clear(); resources.Clear(); exceptions.Clear(); executionOrder.Clear();
			stopped = null; beforeUpdate = null; sceneLoaded = null; onStop = null;
			Time.ResetClock();
			Random.InitState(Environment.TickCount);
			PlayerPrefs.Reload();
			Input.Reset();
			Physics2D.Reset();
		}
	}
}
