// Stand-in for the Unity engine's built-in components and assets: camera, renderers, sprites, textures, animators, particles, text mesh, light, 3D collider.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser { }
}

namespace UnityEngine
{
	/// <summary>Orthographic only: the view is orthographicSize*2 world units high, centred on the transform.</summary>
	public class Camera : Behaviour
	{
		public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefaultTagged();
		public float orthographicSize = 5f;
		public Color backgroundColor;
		public float aspect => (float)pixelWidth / pixelHeight;
		public int pixelWidth => Screen.width;
		public int pixelHeight => Screen.height;
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float unit = orthographicSize * 2f / pixelHeight;
			var c = transform.position;
			return new Vector3(c.x + (p.x - pixelWidth / 2f) * unit, c.y + (p.y - pixelHeight / 2f) * unit, p.z + c.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			float unit = orthographicSize * 2f / pixelHeight;
			var c = transform.position;
			return new Vector3((p.x - c.x) / unit + pixelWidth / 2f, (p.y - c.y) / unit + pixelHeight / 2f, p.z - c.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 p) => ScreenToWorldPoint(new Vector3(p.x * pixelWidth, p.y * pixelHeight, p.z));
		public Vector3 WorldToViewportPoint(Vector3 p) { var s = WorldToScreenPoint(p); return new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z); }
	}

	static class CameraPick
	{
		internal static Camera FirstOrDefaultTagged(this Camera[] cams) { foreach (var c in cams) if (c.enabled && c.tag == "MainCamera") return c; return null; }
	}

	public class Material : Object
	{
		public Color color = Color.white;
		public Texture mainTexture;
		public Material() { }
		/// <summary>
		/// Copies only the colour, not mainTexture, unlike Unity's copy constructor, which copies
		/// every property of the source.
		/// </summary>
		public Material(Material m) { color = m.color; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material = new Material();
		public int sortingOrder;
		internal override Component CloneFor(GameObject owner) { var r = (Renderer)base.CloneFor(owner); r.material = new Material(material); return r; }
	}
	public class SpriteRenderer : Renderer { public Color color = Color.white; }
	public class MeshRenderer : Renderer { }

	public class Texture : Object { public int width, height; }
	/// <summary>A blank placeholder: no pixels are kept.</summary>
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}
	public struct Bounds
	{
		public Vector3 center, size;
		public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
		public Vector3 extents => size * 0.5f;
		public Vector3 min => center - extents;
		public Vector3 max => center + extents;
		/// <summary>
		/// Tests x and y only, so any z passes, unlike Unity, which also checks z.
		/// </summary>
		public bool Contains(Vector3 p) => p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y;
	}
	public class Sprite : Object { public Bounds bounds = new Bounds(Vector3.zero, Vector3.one); }

	public struct AnimatorStateInfo
	{
		internal string state;
		public float length;
		public int nameHash => state?.GetHashCode() ?? 0;
	}

	/// <summary>
	/// Keeps the parameters that scripts set and the state they asked to play. Clips' animation events are what the
	/// host declares with HostEvent: setting a bool true (or a trigger) sends the event's message to this object after
	/// the clip's time, as the clip reaching that frame would.
	/// </summary>
	public class Animator : Behaviour
	{
		public readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
		public readonly List<string> triggers = new List<string>();
		public string currentState = "";
		public float speed = 1f;
		public bool applyRootMotion;
		readonly List<(string parameter, float delay, string message, Func<Animator, bool> when)> events = new List<(string, float, string, Func<Animator, bool>)>();
		readonly List<(float at, string message)> pending = new List<(float, string)>();
		public void HostEvent(string parameter, float delay, string message, Func<Animator, bool> when = null) => events.Add((parameter, delay, message, when));
		void Raise(string parameter)
		{
			foreach (var e in events) if (e.parameter == parameter && (e.when == null || e.when(this))) pending.Add((Time.time + e.delay, e.message));
		}
		void Update()
		{
			foreach (var p in pending.Where(p => Time.time >= p.at).ToList()) { pending.Remove(p); gameObject.SendMessage(p.message, SendMessageOptions.DontRequireReceiver); }
		}
		public void SetBool(string n, bool v) { bool was = GetBool(n); parameters[n] = v; if (v && !was) Raise(n); }
		public bool GetBool(string n) => parameters.TryGetValue(n, out var v) && v is bool b && b;
		public void SetFloat(string n, float v) => parameters[n] = v;
		public void SetInteger(string n, int v) => parameters[n] = v;
		public int GetInteger(string n) => parameters.TryGetValue(n, out var v) && v is int i ? i : 0;
		public void SetTrigger(string n) { triggers.Add(n); Raise(n); }
		public static int StringToHash(string name) => name.GetHashCode();
		public void Play(string state, int layer = -1, float normalizedTime = 0f) => currentState = state;
		/// <summary>
		/// Does nothing, unlike Unity, which plays the state with that hash.
		/// </summary>
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) { }
		/// <summary>
		/// The length is always 1 second, not the clip's real length as in Unity; nameHash and
		/// StringToHash both use .NET's string hash, so they match each other but not Unity's hash
		/// values.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { state = currentState, length = 1f };
		internal override Component CloneFor(GameObject owner) { var a = new Animator { speed = speed, currentState = currentState, applyRootMotion = applyRootMotion }; a.events.AddRange(events); a.gameObject = owner; return a; }
	}

	public class AnimationEvent { public float time; public string functionName; }
	/// <summary>Its events call their function on the playing Animation's object when the clip reaches their time.</summary>
	public class AnimationClip : Object
	{
		internal readonly List<AnimationEvent> events = new List<AnimationEvent>();
		public void AddEvent(AnimationEvent e) { events.Add(e); events.Sort((a, b) => a.time.CompareTo(b.time)); }
	}
	/// <summary>Legacy animation: remembers the clip asked to play, which plays for one second (the stand-in's clip length).</summary>
	public class Animation : Behaviour
	{
		public AnimationClip clip;
		public string playing;
		float endsAt, startedAt;
		int eventsSent;
		public bool isPlaying => playing != null && Time.time < endsAt;
		public bool Play() => Play(clip?.name ?? "default");
		/// <summary>
		/// Always returns true, whatever the name, unlike Unity, which returns false when there is
		/// no clip of that name.
		/// </summary>
		public bool Play(string name) { playing = name; startedAt = Time.time; eventsSent = 0; endsAt = Time.time + 1f; return true; }
		void Update()
		{
			if (clip == null || playing != clip.name) return;
			while (eventsSent < clip.events.Count && Time.time >= startedAt + clip.events[eventsSent].time)
				gameObject.SendMessage(clip.events[eventsSent++].functionName, SendMessageOptions.DontRequireReceiver);
		}
		public void Stop() => playing = null;
	}

	/// <summary>Emits nothing; keeps what scripts set.</summary>
	public class ParticleSystem : Component
	{
		public bool enableEmission = true;
		public float emissionRate = 10f;
	}

	public class TextMesh : Component { public string text = ""; public Color color = Color.white; }
	public class Light : Behaviour { public Color color = Color.white; public float intensity = 1f; }

	/// <summary>3D collider: only its enabled state matters here (NGUI's input blockers).</summary>
	public class Collider : Component
	{
		public bool enabled = true;
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
	}
	public class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one, center;
		/// <summary>
		/// Scales the size by lossyScale but ignores rotation, unlike Unity, which gives the
		/// world-axis box around the rotated collider.
		/// </summary>
		public override Bounds bounds { get { var s = transform.lossyScale; return new Bounds(transform.TransformPoint(center), new Vector3(System.Math.Abs(size.x * s.x), System.Math.Abs(size.y * s.y), System.Math.Abs(size.z * s.z))); } }
	}
	public static class Shader { public static void WarmupAllShaders() { } }
	/// <summary>Counts the vibrations asked for.</summary>
	public static class Handheld { public static int vibrations; public static void Vibrate() => vibrations++; }
}
