// Stand-in for the Unity engine's 2D physics: boxes and circles as axis-aligned shapes, bodies moved by velocity and gravity, trigger and collision messages, ray and overlap queries.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct LayerMask
	{
		internal static readonly string[] names = new string[32];
		static LayerMask() { names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI"; }
		public int value;
		public static implicit operator int(LayerMask m) => m.value;
		public static implicit operator LayerMask(int v) => new LayerMask { value = v };
		public static int NameToLayer(string name) => Array.IndexOf(names, name);
		public static int GetMask(params string[] layerNames) => layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (m, l) => m | 1 << l);
		/// <summary>Host side: names a layer, as the project's settings do.</summary>
		public static void Define(int layer, string name) => names[layer] = name;
	}

	public class PhysicsMaterial2D : Object { public float friction = 0.4f, bounciness; }

	public class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Vector2 offset;
		public Vector2 center { get => offset; set => offset = value; }
		public PhysicsMaterial2D sharedMaterial;
		public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
		internal virtual Vector2 LocalSize => Vector2.one;
		public Bounds bounds
		{
			get
			{
				var s = transform.lossyScale;
				// Bounds ignore the transform's rotation, so a turned box keeps its unturned
				// extent. Unity's bounds enclose the rotated shape.
				var size = new Vector3(Math.Abs(LocalSize.x * s.x), Math.Abs(LocalSize.y * s.y), 0);
				return new Bounds(transform.TransformPoint(offset), size);
			}
		}
		public bool OverlapPoint(Vector2 p) => bounds.Contains(p);
		internal bool Live => enabled && gameObject.activeInHierarchy && !destroyed;
	}
	public class BoxCollider2D : Collider2D { public Vector2 size = Vector2.one; internal override Vector2 LocalSize => size; }
	/// <summary>
	/// A circle uses the square box of its diameter for bounds, contacts and queries, unlike Unity,
	/// which uses the round shape.
	/// </summary>
	public class CircleCollider2D : Collider2D { public float radius = 0.5f; internal override Vector2 LocalSize => new Vector2(radius * 2, radius * 2); }

	public enum ForceMode2D { Force, Impulse }
	public enum RigidbodyInterpolation2D { None, Interpolate, Extrapolate }

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float angularVelocity, gravityScale = 1f, mass = 1f, drag, angularDrag;
		public bool isKinematic, fixedAngle;
		public RigidbodyInterpolation2D interpolation;
		bool sleeping;
		public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
		public float rotation { get => transform.eulerAngles.z; set => transform.eulerAngles = new Vector3(0, 0, value); }
		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) { if (!isKinematic) velocity += mode == ForceMode2D.Impulse ? force / mass : force / mass * Time.fixedDeltaTime; }
		/// <summary>
		/// Ignores mode and divides by mass. Unity divides by the body's rotational inertia and,
		/// for Force, scales by the step time.
		/// </summary>
		public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force) { if (!isKinematic) angularVelocity += torque / mass; }
		public void MovePosition(Vector2 p) => position = p;
		public void MoveRotation(float angle) => rotation = angle;
		/// <summary>
		/// Simulate skips a sleeping body until WakeUp, and nothing else here wakes it. Unity wakes
		/// a body when a force or contact reaches it.
		/// </summary>
		public void Sleep() => sleeping = true;
		public void WakeUp() => sleeping = false;
		public bool IsSleeping() => sleeping;
		public bool IsAwake() => !sleeping;
	}

	public struct ContactPoint2D { public Vector2 point; public Collider2D collider, otherCollider; }
	public class Collision2D
	{
		public Collider2D collider;
		public GameObject gameObject => collider?.gameObject;
		public Vector2 relativeVelocity;
		public ContactPoint2D[] contacts = new ContactPoint2D[0];
	}

	public struct RaycastHit2D
	{
		public Collider2D collider;
		public Vector2 point, normal;
		public float distance, fraction;
		public static implicit operator bool(RaycastHit2D h) => h.collider != null;
	}

	public class Joint2D : Behaviour { }
	public class HingeJoint2D : Joint2D { }
	public class WheelJoint2D : Joint2D { }

	public static class Physics2D
	{
		public static Vector2 gravity = new Vector2(0, -9.81f);
		public const int DefaultRaycastLayers = ~(1 << 2);
		public static bool queriesHitTriggers = true;
		static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
		static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>(), met = new HashSet<(Collider2D, Collider2D)>();

		public static void IgnoreLayerCollision(int a, int b, bool ignore = true) { if (ignore) { ignored.Add((a, b)); ignored.Add((b, a)); } else { ignored.Remove((a, b)); ignored.Remove((b, a)); } }
		public static bool GetIgnoreLayerCollision(int a, int b) => ignored.Contains((a, b));

		static List<Collider2D> Colliders() => Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Collider2D>()).Where(c => c.Live).ToList();
		static bool InMask(Collider2D c, int mask) => (mask & (1 << c.gameObject.layer)) != 0 && (queriesHitTriggers || !c.isTrigger);
		static bool Overlap(Bounds a, Bounds b, float eps = 0f) => a.min.x < b.max.x + eps && a.max.x > b.min.x - eps && a.min.y < b.max.y + eps && a.max.y > b.min.y - eps;

		/// <summary>One fixed step: moves the bodies, stops them on solid colliders, then sends trigger and collision messages.</summary>
		internal static void Simulate(float dt)
		{
			var all = Colliders();
			var bodies = Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody2D>()).Where(b => !b.destroyed).ToList();
			foreach (var body in bodies)
			{
				if (body.isKinematic || body.IsSleeping()) continue;
				body.velocity += gravity * body.gravityScale * dt;
				if (body.drag > 0) body.velocity *= Mathf.Clamp01(1f - body.drag * dt);
				var own = body.GetComponentsInChildren<Collider2D>().Where(c => c.Live && !c.isTrigger).ToList();
				var solids = all.Where(c => !c.isTrigger && c.attachedRigidbody != body && own.All(o => !GetIgnoreLayerCollision(o.gameObject.layer, c.gameObject.layer))).ToList();
				MoveAxis(body, own, solids, new Vector2(body.velocity.x * dt, 0));
				var ground = MoveAxis(body, own, solids, new Vector2(0, body.velocity.y * dt));
				// Friction with what the body rests on slows it along that surface (materials' frictions combined as the engine does).
				if (ground.Item1 != null)
				{
					float slow = (float)Math.Sqrt(Friction(ground.Item1) * Friction(ground.Item2)) * -gravity.y * body.gravityScale * dt;
					float surface = ground.Item2.attachedRigidbody != null ? ground.Item2.attachedRigidbody.velocity.x : 0f, along = body.velocity.x - surface;
					body.velocity.x = surface + Math.Sign(along) * Math.Max(0f, Math.Abs(along) - slow);
				}
				// angularDrag is never applied, so a spin keeps its speed, unlike in Unity.
				if (!body.fixedAngle && body.angularVelocity != 0) body.transform.Rotate(0, 0, body.angularVelocity * dt);
			}
			SendContacts(all);
		}
		static float Friction(Collider2D c) => c.sharedMaterial != null ? c.sharedMaterial.friction : 0.4f;
		/// <summary>Moves the body and stops it on the solids it meets; each stop is a contact of this step. Returns the pair it landed on, if any.</summary>
		static (Collider2D, Collider2D) MoveAxis(Rigidbody2D body, List<Collider2D> own, List<Collider2D> solids, Vector2 delta)
		{
			(Collider2D, Collider2D) landed = default;
			if (delta.x == 0 && delta.y == 0) return landed;
			body.transform.position += (Vector3)delta;
			foreach (var mine in own)
				foreach (var s in solids)
				{
					Bounds a = mine.bounds, b = s.bounds;
					if (!Overlap(a, b)) continue;
					if (delta.y < 0 && a.min.y - delta.y >= b.max.y - 1e-4f) { body.transform.position += new Vector3(0, b.max.y - a.min.y, 0); body.velocity.y = 0; landed = (mine, s); }
					else if (delta.y > 0 && a.max.y - delta.y <= b.min.y + 1e-4f) { body.transform.position += new Vector3(0, b.min.y - a.max.y, 0); body.velocity.y = 0; }
					else if (delta.x > 0 && a.max.x - delta.x <= b.min.x + 1e-4f) { body.transform.position += new Vector3(b.min.x - a.max.x, 0, 0); body.velocity.x = 0; }
					else if (delta.x < 0 && a.min.x - delta.x >= b.max.x - 1e-4f) { body.transform.position += new Vector3(b.max.x - a.min.x, 0, 0); body.velocity.x = 0; }
					else continue;
					met.Add((mine, s));
				}
			return landed;
		}
		static void SendContacts(List<Collider2D> all)
		{
			// Contacts of the bodies' moves count even where a later move parted them again.
			var now = new HashSet<(Collider2D, Collider2D)>(met.Where(p => p.Item1.Live && p.Item2.Live));
			met.Clear();
			var moving = all.Where(c => c.attachedRigidbody != null).ToList();
			foreach (var a in moving)
				foreach (var b in all)
				{
					if (a == b || a.attachedRigidbody == b.attachedRigidbody || now.Contains((b, a))) continue;
					if (GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer)) continue;
					if (Overlap(a.bounds, b.bounds, a.isTrigger || b.isTrigger ? 0f : 0.01f)) now.Add((a, b));
				}
			foreach (var p in now.Where(p => !touching.Contains(p) && !touching.Contains((p.Item2, p.Item1))).ToList()) Contact(p.Item1, p.Item2, "Enter");
			foreach (var p in now.Where(p => touching.Contains(p) || touching.Contains((p.Item2, p.Item1))).ToList()) Contact(p.Item1, p.Item2, "Stay");
			foreach (var p in touching.Where(p => !now.Contains(p) && !now.Contains((p.Item2, p.Item1))).ToList()) Contact(p.Item1, p.Item2, "Exit");
			touching.Clear();
			foreach (var p in now) touching.Add(p);
		}
		static void Contact(Collider2D a, Collider2D b, string phase)
		{
			if (phase != "Exit" && (!a.Live || !b.Live)) return;
			bool trigger = a.isTrigger || b.isTrigger;
			Send(a, b, trigger, phase);
			Send(b, a, trigger, phase);
		}
		static void Send(Collider2D self, Collider2D other, bool trigger, string phase)
		{
			if (self.destroyed || other.destroyed) return;
			var rb = self.attachedRigidbody;
			// A trigger message goes to the trigger's object and its body; the side that touches it hears it once, on its body where it has one.
			var targets = new List<GameObject> { trigger && !self.isTrigger && rb != null ? rb.gameObject : self.gameObject };
			if (rb != null && !targets.Contains(rb.gameObject)) targets.Add(rb.gameObject);
			// The one contact point is the other collider's bounds center, not the touching point
			// Unity reports.
			object arg = trigger ? other : (object)new Collision2D { collider = other, relativeVelocity = (other.attachedRigidbody?.velocity ?? Vector2.zero) - (rb?.velocity ?? Vector2.zero), contacts = new[] { new ContactPoint2D { point = other.bounds.center, collider = other, otherCollider = self } } };
			string message = (trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
			foreach (var go in targets)
				if (go.activeInHierarchy)
					foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
						if (mb.enabled || phase == "Exit") Engine.Call(mb, message, arg, true);
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			var dir = direction.normalized;
			RaycastHit2D best = default;
			float bestT = float.PositiveInfinity;
			foreach (var c in Colliders())
			{
				if (!InMask(c, layerMask)) continue;
				var b = c.bounds;
				float tmin = 0f, tmax = distance;
				if (!Slab(origin.x, dir.x, b.min.x, b.max.x, ref tmin, ref tmax) || !Slab(origin.y, dir.y, b.min.y, b.max.y, ref tmin, ref tmax)) continue;
				// normal is the reversed ray direction, while Unity gives the normal of the
				// surface that was hit.
				if (tmin < bestT) { bestT = tmin; best = new RaycastHit2D { collider = c, point = origin + dir * tmin, distance = tmin, fraction = float.IsInfinity(distance) ? 0 : tmin / distance, normal = -dir }; }
			}
			return best;
		}
		static bool Slab(float o, float d, float min, float max, ref float tmin, ref float tmax)
		{
			if (Math.Abs(d) < 1e-8f) return o >= min && o <= max;
			float t1 = (min - o) / d, t2 = (max - o) / d;
			if (t1 > t2) (t1, t2) = (t2, t1);
			tmin = Math.Max(tmin, t1); tmax = Math.Min(tmax, t2);
			return tmin <= tmax;
		}
		public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers) => Raycast(start, end - start, (end - start).magnitude, layerMask);
		/// <summary>
		/// The circle is tested as its enclosing square, so the square's corners beyond radius
		/// count as hits, unlike in Unity.
		/// </summary>
		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
			=> Colliders().Where(c => InMask(c, layerMask) && Overlap(c.bounds, new Bounds(point, new Vector3(radius * 2, radius * 2, 0)))).ToArray();
		public static Collider2D[] OverlapAreaAll(Vector2 a, Vector2 b, int layerMask = DefaultRaycastLayers)
			=> Colliders().Where(c => InMask(c, layerMask) && Overlap(c.bounds, new Bounds((a + b) / 2, new Vector3(Math.Abs(a.x - b.x), Math.Abs(a.y - b.y), 0)))).ToArray();
		internal static void Reset() { touching.Clear(); met.Clear(); ignored.Clear(); gravity = new Vector2(0, -9.81f); }
	}
}
