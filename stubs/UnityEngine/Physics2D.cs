// Stand-in for Unity's 2D physics: colliders as shapes (Box, Circle, Polygon by its bounds; position and
// lossy scale, rotation ignored), overlap queries and casts along a line, Rigidbody2D integration of
// velocity, and the trigger and collision messages for pairs in which one side has a Rigidbody2D (sent to the
// scripts of the objects, disabled ones too, as Unity does).
// Bodies are not pushed apart: there is no collision response.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum RigidbodyType2D
	{
		Dynamic,
		Kinematic,
		Static
	}

	public enum ForceMode2D
	{
		Force,
		Impulse
	}

	public struct ContactFilter2D
	{
		public bool useTriggers;
	}

	/// <summary>
	/// There is no normal, fraction or implicit bool conversion, all of which Unity's RaycastHit2D
	/// has, so a miss cannot be tested as false here.
	/// </summary>
	public struct RaycastHit2D
	{
		public Collider2D collider { get; internal set; }
		public Vector2 point { get; internal set; }
		public float distance { get; internal set; }
	}

	public struct ContactPoint2D
	{
		public Vector2 point { get; internal set; }
	}

	public class Collision2D
	{
		public Collider2D collider { get; internal set; }
		public Collider2D otherCollider { get; internal set; }
		public Vector2 relativeVelocity { get; internal set; }
		public ContactPoint2D[] contacts { get; internal set; }
		public GameObject gameObject => collider.gameObject;
		public ContactPoint2D GetContact(int index) => contacts[index];
	}

	public abstract class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Vector2 offset;

		public Rigidbody2D attachedRigidbody => gameObject.GetComponentInParent<Rigidbody2D>(true);

		internal bool IsLive => IsAlive(this) && isActiveAndEnabled;

		/// <summary>World centre of the shape.</summary>
		internal Vector2 Center => transform.TransformPoint(offset);

		/// <summary>World half-extents of the shape's box (a circle's radius on both axes).</summary>
		internal abstract Vector2 HalfExtents { get; }

		internal virtual bool IsCircle => false;

		public Bounds bounds => new Bounds(Center, (Vector3)(HalfExtents * 2f));

		public bool OverlapPoint(Vector2 point) => Physics2D.Contains(this, Center, point);

		public Vector2 ClosestPoint(Vector2 position) => Physics2D.ClosestPoint(this, position);

		internal override void OnAttached() => Physics2D.s_Colliders.Add(this);
		internal override void OnDetached() => Physics2D.s_Colliders.Remove(this);

		/// <summary>Sweeps this shape along <paramref name="direction"/>; colliders of its own body are skipped.</summary>
		public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance)
		{
			Rigidbody2D body = attachedRigidbody;
			return Physics2D.Sweep(new[] { this }, c => c == this || body != null && c.attachedRigidbody == body, direction, contactFilter, results, distance);
		}

		/// <summary>
		/// useBodyRotation is ignored. With useBodyPosition the whole transform, rotation and scale
		/// included, is applied, and without it none is, whereas Unity takes the two flags
		/// separately.
		/// </summary>
		public Mesh CreateMesh(bool useBodyPosition, bool useBodyRotation)
		{
			Vector2[] outline = Outline();
			var vertices = new Vector3[outline.Length];
			for (int i = 0; i < outline.Length; i++)
				vertices[i] = useBodyPosition ? transform.TransformPoint(outline[i]) : (Vector3)outline[i];
			var triangles = new List<int>();
			for (int i = 1; i + 1 < outline.Length; i++)
				triangles.AddRange(new[] { 0, i, i + 1 });
			return new Mesh { vertices = vertices, triangles = triangles.ToArray() };
		}

		/// <summary>The shape's outline in local space.</summary>
		internal abstract Vector2[] Outline();
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;

		internal override Vector2 HalfExtents
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return new Vector2(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y)) * 0.5f;
			}
		}

		internal override Vector2[] Outline()
		{
			Vector2 h = size * 0.5f;
			return new[] { offset + new Vector2(-h.x, -h.y), offset + new Vector2(h.x, -h.y), offset + new Vector2(h.x, h.y), offset + new Vector2(-h.x, h.y) };
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;

		internal override bool IsCircle => true;

		internal override Vector2 HalfExtents
		{
			get
			{
				Vector3 s = transform.lossyScale;
				float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
				return new Vector2(r, r);
			}
		}

		internal override Vector2[] Outline()
		{
			var points = new Vector2[16];
			for (int i = 0; i < points.Length; i++)
			{
				float a = i * 2f * Mathf.PI / points.Length;
				points[i] = offset + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * radius;
			}
			return points;
		}
	}

	public class PolygonCollider2D : Collider2D
	{
		public Vector2[] points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };

		private Bounds LocalBounds()
		{
			var b = new Bounds(points[0], Vector3.zero);
			foreach (Vector2 p in points)
				b.Encapsulate(p);
			return b;
		}

		internal override Vector2 HalfExtents
		{
			get
			{
				Vector3 s = transform.lossyScale;
				Vector3 e = LocalBounds().extents;
				return new Vector2(Mathf.Abs(e.x * s.x), Mathf.Abs(e.y * s.y));
			}
		}

		internal override Vector2[] Outline() => points.Select(p => p + offset).ToArray();
	}

	public class Rigidbody2D : Component
	{
		public Vector2 velocity;
		public float angularVelocity;
		public float drag;
		public float angularDrag = 0.05f;
		public float mass = 1f;
		public bool simulated = true;
		public RigidbodyType2D bodyType;
		[NonSerialized] private Vector2? m_MoveTarget;

		public bool isKinematic
		{
			get => bodyType == RigidbodyType2D.Kinematic;
			set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
		}

		public Vector2 position
		{
			get => transform.position;
			set => transform.position = new Vector3(value.x, value.y, transform.position.z);
		}

		/// <summary>Rotation about z in degrees.</summary>
		public float rotation
		{
			get => transform.eulerAngles.z;
			set => SetRotation(value);
		}

		public void SetRotation(float angle)
		{
			Vector3 e = transform.eulerAngles;
			transform.eulerAngles = new Vector3(e.x, e.y, angle);
		}

		/// <summary>Moves the body to <paramref name="target"/> in the next physics step.</summary>
		public void MovePosition(Vector2 target) => m_MoveTarget = target;

		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
		{
			if (bodyType != RigidbodyType2D.Dynamic)
				return;
			velocity += mode == ForceMode2D.Impulse ? force / mass : force / mass * Time.fixedDeltaTime;
		}

		internal Collider2D[] Colliders => Physics2D.s_Colliders.Where(c => c.IsLive && c.attachedRigidbody == this).ToArray();

		public bool OverlapPoint(Vector2 point) => Colliders.Any(c => c.OverlapPoint(point));

		public int Cast(Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance)
		{
			return Physics2D.Sweep(Colliders, c => c.attachedRigidbody == this, direction, contactFilter, results, distance);
		}

		/// <summary>The colliders touching this body's colliders now.</summary>
		public int GetContacts(List<Collider2D> colliders)
		{
			colliders.Clear();
			foreach (Collider2D own in Colliders)
				foreach (Collider2D other in Physics2D.s_Colliders)
					if (other.IsLive && other.attachedRigidbody != this && !colliders.Contains(other) && Physics2D.Overlaps(own, own.Center, other))
						colliders.Add(other);
			return colliders.Count;
		}

		internal void Step(float dt)
		{
			if (m_MoveTarget.HasValue)
			{
				position = m_MoveTarget.Value;
				m_MoveTarget = null;
			}
			// Kinematic bodies stop here, so velocity never moves them. In Unity a Kinematic body
			// is moved by its velocity, and only a Static one stays put.
			if (bodyType != RigidbodyType2D.Dynamic)
				return;
			// No gravity acts on Dynamic bodies and angularDrag is never applied to
			// angularVelocity, unlike Unity, where both act.
			velocity *= 1f / (1f + drag * dt);
			position += velocity * dt;
			if (angularVelocity != 0f)
				rotation += angularVelocity * dt;
		}
	}

	public static class Physics2D
	{
		internal static readonly List<Collider2D> s_Colliders = new List<Collider2D>();
		private static readonly HashSet<(Collider2D, Collider2D)> s_Ignored = new HashSet<(Collider2D, Collider2D)>();
		private static Dictionary<(Collider2D, Collider2D), bool> s_Contacts = new Dictionary<(Collider2D, Collider2D), bool>();

		public static bool queriesHitTriggers { get; set; } = true;

		public static void IgnoreCollision(Collider2D a, Collider2D b, bool ignore = true)
		{
			if (ignore)
				s_Ignored.Add((a, b));
			else
				s_Ignored.Remove((a, b));
		}

		private static bool Ignored(Collider2D a, Collider2D b) => s_Ignored.Contains((a, b)) || s_Ignored.Contains((b, a));

		private static IEnumerable<Collider2D> Queryable(bool triggers) => s_Colliders.ToArray().Where(c => c.IsLive && (triggers || !c.isTrigger));

		public static Collider2D OverlapCircle(Vector2 point, float radius)
		{
			return Queryable(queriesHitTriggers).FirstOrDefault(c => CircleOverlaps(point, radius, c));
		}

		public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) => Queryable(queriesHitTriggers).Where(c => CircleOverlaps(point, radius, c)).ToArray();

		/// <summary>The first collider overlapping the box (its angle is ignored).</summary>
		public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle)
		{
			return Queryable(queriesHitTriggers).FirstOrDefault(c =>
			{
				Vector2 d = c.Center - point, h = c.HalfExtents;
				return Mathf.Abs(d.x) <= size.x / 2f + h.x && Mathf.Abs(d.y) <= size.y / 2f + h.y;
			});
		}

		public static Collider2D[] OverlapPointAll(Vector2 point) => Queryable(queriesHitTriggers).Where(c => c.OverlapPoint(point)).ToArray();

		/// <summary>Colliders overlapping <paramref name="collider"/>, itself and its own body's left out.</summary>
		public static int OverlapCollider(Collider2D collider, ContactFilter2D contactFilter, Collider2D[] results)
		{
			Rigidbody2D body = collider.attachedRigidbody;
			int n = 0;
			foreach (Collider2D c in Queryable(contactFilter.useTriggers))
			{
				if (n >= results.Length)
					break;
				if (c != collider && (body == null || c.attachedRigidbody != body) && Overlaps(collider, collider.Center, c))
					results[n++] = c;
			}
			return n;
		}

		internal static bool Contains(Collider2D c, Vector2 center, Vector2 point)
		{
			Vector2 h = c.HalfExtents;
			if (c.IsCircle)
				return (point - center).sqrMagnitude <= h.x * h.x;
			return Mathf.Abs(point.x - center.x) <= h.x && Mathf.Abs(point.y - center.y) <= h.y;
		}

		private static bool CircleOverlaps(Vector2 center, float radius, Collider2D c)
		{
			Vector2 oc = c.Center, h = c.HalfExtents;
			if (c.IsCircle)
				return (center - oc).sqrMagnitude <= (radius + h.x) * (radius + h.x);
			Vector2 closest = new Vector2(Mathf.Clamp(center.x, oc.x - h.x, oc.x + h.x), Mathf.Clamp(center.y, oc.y - h.y, oc.y + h.y));
			return (center - closest).sqrMagnitude <= radius * radius;
		}

		/// <summary>Whether <paramref name="a"/>, placed at <paramref name="aCenter"/>, overlaps <paramref name="b"/>.</summary>
		internal static bool Overlaps(Collider2D a, Vector2 aCenter, Collider2D b)
		{
			Vector2 ha = a.HalfExtents;
			if (a.IsCircle)
				return CircleOverlaps(aCenter, ha.x, b);
			if (b.IsCircle)
			{
				Vector2 bc = b.Center;
				Vector2 closest = new Vector2(Mathf.Clamp(bc.x, aCenter.x - ha.x, aCenter.x + ha.x), Mathf.Clamp(bc.y, aCenter.y - ha.y, aCenter.y + ha.y));
				return (bc - closest).sqrMagnitude <= b.HalfExtents.x * b.HalfExtents.x;
			}
			Vector2 d = b.Center - aCenter, hb = b.HalfExtents;
			return Mathf.Abs(d.x) <= ha.x + hb.x && Mathf.Abs(d.y) <= ha.y + hb.y;
		}

		/// <summary>Moves the shapes along the line in small steps; each collider met is a hit at the first distance it overlaps.</summary>
		internal static int Sweep(Collider2D[] shapes, Func<Collider2D, bool> own, Vector2 direction, ContactFilter2D filter, RaycastHit2D[] results, float distance)
		{
			Vector2 dir = direction.normalized;
			float smallest = shapes.Length == 0 ? 1f : shapes.Min(s => Mathf.Min(s.HalfExtents.x, s.HalfExtents.y));
			float step = Mathf.Max(0.01f, smallest * 0.5f);
			int steps = dir == Vector2.zero ? 0 : Mathf.CeilToInt(distance / step);
			var found = new List<RaycastHit2D>();
			Collider2D[] candidates = Queryable(filter.useTriggers).Where(c => !own(c)).ToArray();
			for (int i = 0; i <= steps; i++)
			{
				float travelled = steps == 0 ? 0f : distance * i / steps;
				foreach (Collider2D shape in shapes)
					foreach (Collider2D c in candidates)
						if (found.All(f => f.collider != c) && Overlaps(shape, shape.Center + dir * travelled, c))
							found.Add(new RaycastHit2D { collider = c, distance = travelled, point = ClosestPoint(c, shape.Center + dir * travelled) });
			}
			int n = Mathf.Min(found.Count, results.Length);
			for (int i = 0; i < n; i++)
				results[i] = found[i];
			return n;
		}

		internal static Vector2 ClosestPoint(Collider2D c, Vector2 p)
		{
			Vector2 oc = c.Center, h = c.HalfExtents;
			if (c.IsCircle)
				return (p - oc).sqrMagnitude <= h.x * h.x ? p : oc + (p - oc).normalized * h.x;
			return new Vector2(Mathf.Clamp(p.x, oc.x - h.x, oc.x + h.x), Mathf.Clamp(p.y, oc.y - h.y, oc.y + h.y));
		}

		/// <summary>One physics step: bodies move, then contacts are compared with the last step's.</summary>
		internal static void Step(float dt)
		{
			foreach (Rigidbody2D body in s_Colliders.Select(c => c.attachedRigidbody).Where(b => b != null && b.simulated).Distinct().ToArray())
				body.Step(dt);

			var now = new Dictionary<(Collider2D, Collider2D), bool>();
			Collider2D[] live = s_Colliders.Where(c => c.IsLive).ToArray();
			// A collider whose body has simulated off counts here as having no body, so it still
			// meets other bodies as a static collider. Unity leaves such colliders out of
			// contacts.
			Rigidbody2D[] bodies = live.Select(c => c.attachedRigidbody).Select(r => r != null && r.simulated ? r : null).ToArray();
			for (int i = 0; i < live.Length; i++)
				for (int j = i + 1; j < live.Length; j++)
				{
					Collider2D a = live[i], b = live[j];
					Rigidbody2D ra = bodies[i], rb = bodies[j];
					if (ra == null && rb == null || ra == rb || Ignored(a, b) || !Overlaps(a, a.Center, b))
						continue;
					bool trigger = a.isTrigger || b.isTrigger;
					bool dynamic = ra != null && ra.bodyType == RigidbodyType2D.Dynamic || rb != null && rb.bodyType == RigidbodyType2D.Dynamic;
					if (trigger || dynamic)
						now[(a, b)] = trigger;
				}

			foreach (var pair in now)
			{
				bool had = s_Contacts.ContainsKey(pair.Key);
				// OnCollisionStay2D is never sent, unlike Unity, which sends it on each step while
				// two colliders keep touching.
				if (pair.Value)
					SendTrigger(pair.Key, had ? "OnTriggerStay2D" : "OnTriggerEnter2D");
				else if (!had)
					SendCollision(pair.Key, "OnCollisionEnter2D");
			}
			foreach (var pair in s_Contacts)
				if (!now.ContainsKey(pair.Key))
				{
					if (pair.Value)
						SendTrigger(pair.Key, "OnTriggerExit2D");
					else
						SendCollision(pair.Key, "OnCollisionExit2D");
				}
			s_Contacts = now;
		}

		private static IEnumerable<MonoBehaviour> Receivers(Collider2D c)
		{
			if (!IsAliveObject(c.gameObject))
				return Enumerable.Empty<MonoBehaviour>();
			IEnumerable<MonoBehaviour> scripts = c.gameObject.GetComponents<MonoBehaviour>();
			Rigidbody2D body = c.attachedRigidbody;
			if (body != null && body.gameObject != c.gameObject)
				scripts = scripts.Concat(body.gameObject.GetComponents<MonoBehaviour>());
			return scripts.Where(s => s.gameObject.activeInHierarchy).ToArray();
		}

		private static bool IsAliveObject(Object o) => o;

		private static void SendTrigger((Collider2D a, Collider2D b) pair, string message)
		{
			foreach (MonoBehaviour s in Receivers(pair.a))
				Messages.Send(s, message, pair.b);
			foreach (MonoBehaviour s in Receivers(pair.b))
				Messages.Send(s, message, pair.a);
		}

		private static void SendCollision((Collider2D a, Collider2D b) pair, string message)
		{
			Vector2 va = pair.a.attachedRigidbody?.velocity ?? Vector2.zero, vb = pair.b.attachedRigidbody?.velocity ?? Vector2.zero;
			Vector2 point = ClosestPoint(pair.b, pair.a.Center);
			var contacts = new[] { new ContactPoint2D { point = point } };
			foreach (MonoBehaviour s in Receivers(pair.a))
				Messages.Send(s, message, new Collision2D { collider = pair.b, otherCollider = pair.a, relativeVelocity = vb - va, contacts = contacts });
			foreach (MonoBehaviour s in Receivers(pair.b))
				Messages.Send(s, message, new Collision2D { collider = pair.a, otherCollider = pair.b, relativeVelocity = va - vb, contacts = contacts });
		}
	}
}
