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
		public bool orthographic = true;
		public float depth;
		public int cullingMask = -1;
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
		public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z);
	}

	static class CameraPick
	{
		internal static Camera FirstOrDefaultTagged(this Camera[] cams) { foreach (var c in cams) if (c.enabled && c.tag == "MainCamera") return c; return null; }
	}

	public class Material : Object
	{
		public Color color = Color.white;
		public Texture mainTexture;
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		public Material() { }
		public Material(Material m) { color = m.color; }
		public void SetFloat(string n, float v) => props[n] = v;
		public float GetFloat(string n) => props.TryGetValue(n, out var v) ? (float)v : 0f;
		public void SetColor(string n, Color c) => props[n] = c;
		public Color GetColor(string n) => props.TryGetValue(n, out var v) ? (Color)v : Color.white;
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material = new Material();
		public Material sharedMaterial { get => material; set => material = value; }
		public int sortingOrder;
		public string sortingLayerName = "Default";
		public bool isVisible => enabled && gameObject.activeInHierarchy;
		internal override Component CloneFor(GameObject owner) { var r = (Renderer)base.CloneFor(owner); r.material = new Material(material); return r; }
	}
	public class SpriteRenderer : Renderer { public Sprite sprite; public Color color = Color.white; public bool flipX; }
	public class MeshRenderer : Renderer { }
	public class LineRenderer : Renderer { }
	public class TrailRenderer : Renderer { public float time; }
	public class ParticleSystemRenderer : Renderer { }

	public class Texture : Object { public int width, height; public FilterMode filterMode; public TextureWrapMode wrapMode; }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum TextureFormat { RGB24, RGBA32, ARGB32 }
	/// <summary>A blank placeholder: no pixels are kept.</summary>
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
		public bool LoadImage(byte[] data) => true;
		public void Apply() { }
	}
	public struct Bounds
	{
		public Vector3 center, size;
		public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
		public Vector3 extents => size * 0.5f;
		public Vector3 min => center - extents;
		public Vector3 max => center + extents;
		public bool Contains(Vector3 p) => p.x >= min.x && p.x <= max.x && p.y >= min.y && p.y <= max.y;
		public bool Intersects(Bounds b) => min.x <= b.max.x && max.x >= b.min.x && min.y <= b.max.y && max.y >= b.min.y;
	}
	public class Sprite : Object { public Bounds bounds = new Bounds(Vector3.zero, Vector3.one); public Rect rect = new Rect(0, 0, 1, 1); public Texture2D texture; }

	public struct AnimatorStateInfo
	{
		internal string state;
		public float normalizedTime;
		public float length;
		public bool IsName(string name) => state == name;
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
		public float GetFloat(string n) => parameters.TryGetValue(n, out var v) && v is float f ? f : 0f;
		public void SetInteger(string n, int v) => parameters[n] = v;
		public int GetInteger(string n) => parameters.TryGetValue(n, out var v) && v is int i ? i : 0;
		public void SetTrigger(string n) { triggers.Add(n); Raise(n); }
		public void ResetTrigger(string n) => triggers.Remove(n);
		public static int StringToHash(string name) => name.GetHashCode();
		public void Play(string state, int layer = -1, float normalizedTime = 0f) => currentState = state;
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) { }
		public void CrossFade(string state, float t, int layer = -1) => currentState = state;
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { state = currentState, length = 1f };
		internal override Component CloneFor(GameObject owner) { var a = new Animator { speed = speed, currentState = currentState, applyRootMotion = applyRootMotion }; a.events.AddRange(events); a.gameObject = owner; return a; }
	}

	public class AnimationEvent { public float time; public string functionName; }
	/// <summary>Its events call their function on the playing Animation's object when the clip reaches their time.</summary>
	public class AnimationClip : Object
	{
		public float length = 1f;
		internal readonly List<AnimationEvent> events = new List<AnimationEvent>();
		public void AddEvent(AnimationEvent e) { events.Add(e); events.Sort((a, b) => a.time.CompareTo(b.time)); }
	}
	public class AnimationState { public float speed = 1f, time, normalizedTime, length = 1f; public string name; }
	public enum WrapMode { Default, Once, Loop, PingPong, ClampForever }
	/// <summary>Legacy animation: remembers the clip asked to play, which plays for one second (the stand-in's clip length).</summary>
	public class Animation : Behaviour
	{
		public AnimationClip clip;
		public string playing;
		public bool playAutomatically = true;
		public WrapMode wrapMode;
		float endsAt, startedAt;
		int eventsSent;
		public bool isPlaying => playing != null && Time.time < endsAt;
		public bool Play() => Play(clip?.name ?? "default");
		public bool Play(string name) { playing = name; startedAt = Time.time; eventsSent = 0; endsAt = Time.time + 1f; return true; }
		void Update()
		{
			if (clip == null || playing != clip.name) return;
			while (eventsSent < clip.events.Count && Time.time >= startedAt + clip.events[eventsSent].time)
				gameObject.SendMessage(clip.events[eventsSent++].functionName, SendMessageOptions.DontRequireReceiver);
		}
		public void CrossFade(string name) => playing = name;
		public void Stop() => playing = null;
		public void Stop(string name) => playing = null;
		public bool IsPlaying(string name) => playing == name;
		public AnimationState this[string name] => new AnimationState { name = name };
	}

	/// <summary>Emits nothing; keeps what scripts set.</summary>
	public class ParticleSystem : Component
	{
		public bool enableEmission = true;
		public float emissionRate = 10f;
		public bool loop = true;
		public float startSpeed, startSize = 1f, startLifetime = 1f, duration = 1f, playbackSpeed = 1f;
		public Color startColor = Color.white;
		public bool playOnAwake = true;
		public bool isPlaying { get; private set; }
		public bool isStopped => !isPlaying;
		public int particleCount => 0;
		public void Play(bool withChildren = true) => isPlaying = true;
		public void Stop(bool withChildren = true) => isPlaying = false;
		public void Pause(bool withChildren = true) => isPlaying = false;
		public void Clear(bool withChildren = true) { }
		public void Emit(int count) { }
		public void Simulate(float t) { }
	}

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public class TextMesh : Component { public string text = ""; public Color color = Color.white; public float characterSize = 1f; public int fontSize; public TextAnchor anchor; }
	public class Light : Behaviour { public Color color = Color.white; public float intensity = 1f; public float range = 10f; }
	public class AudioSource : Behaviour { public bool mute, loop; public float volume = 1f, pitch = 1f; public void Play() { } public void Stop() { } }

	/// <summary>3D collider: only its enabled state matters here (NGUI's input blockers).</summary>
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
	}
	public class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one, center;
		public override Bounds bounds { get { var s = transform.lossyScale; return new Bounds(transform.TransformPoint(center), new Vector3(System.Math.Abs(size.x * s.x), System.Math.Abs(size.y * s.y), System.Math.Abs(size.z * s.z))); } }
	}
	public static class Shader { public static void WarmupAllShaders() { } }
	/// <summary>Counts the vibrations asked for.</summary>
	public static class Handheld { public static int vibrations; public static void Vibrate() => vibrations++; }
	public class Rigidbody : Component { public bool isKinematic; public Vector3 velocity; }
}
