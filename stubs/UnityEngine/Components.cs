// Stand-in for the engine's (UnityEngine) rendering, particle and 2D physics components. Renderers
// and particles keep the fields the game sets and reads; nothing is drawn. The 2D physics is plain,
// stepped each frame before the Updates (Physics2D.Step): a non-kinematic Rigidbody2D falls by
// Physics2D.gravity x gravityScale, forces change its velocity (mass 1), its velocity moves it. Each
// moving body's colliders are tested against the other colliders (circles, with the object's scale,
// and boxes); when two start to overlap, a trigger sends OnTriggerEnter2D to both objects, otherwise
// the body is pushed out, its velocity reflected on the contact normal, and both objects get
// OnCollisionEnter2D. Raycast finds the nearest collider on a ray. Nothing beyond that: no joints, no
// spin, no friction or drag, no box-to-box contacts, no stay or exit messages.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
	public abstract class Renderer : Component {
		public string sortingLayerName = "Default";
		public int sortingLayerID;
		public int sortingOrder;
		public bool enabled = true;
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer {
		public Sprite sprite;
		public Color color = Color.white;
	}

	public class LineRenderer : Renderer { }

	public class Material : Object { }

	public class Texture : Object {
		public virtual int width { get { return 0; } }
		public virtual int height { get { return 0; } }
	}

	// A blank texture has no pixels (GetPixel gives white); Resources fills one from an image the
	// game ships. Pixels are kept top row first, as image files keep them; GetPixel counts rows from
	// the bottom, as the engine does.
	public class Texture2D : Texture {
		internal int w, h;
		internal Color[] pixels;
		public override int width { get { return w; } }
		public override int height { get { return h; } }
		public Color GetPixel(int x, int y) { return x < w && y < h ? pixels[(h - 1 - y) * w + x] : Color.white; }
	}

	public class Sprite : Object {
		public Texture2D texture { get; private set; }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return new Sprite { texture = texture }; }
	}

	public class Camera : Behaviour {
		static Camera mainCamera;

		// The scene's main camera, made up when the scene has none.
		public static Camera main {
			get {
				if (mainCamera == null) {
					GameObject go = GameObject.Find("Main Camera");
					go.tag = "MainCamera";
					mainCamera = go.GetComponent<Camera>();
				}
				return mainCamera;
			}
		}

		// The screen (pixels, origin bottom-left) spans the tk2d camera's native 6.4 x 11.36 units.
		public Vector3 ScreenToWorldPoint(Vector3 p) {
			return new Vector3((p.x / Screen.width - 0.5f) * 6.4f, (p.y / Screen.height - 0.5f) * 11.36f, p.z) + transform.position;
		}
	}

	public class Canvas : Behaviour {
		public int sortingLayerID;
		public int sortingOrder;
	}

	public class ParticleSystem : Component {
		public float duration = 1;
		public float startDelay;
		public Color startColor = Color.white;
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class PhysicsMaterial2D : Object { }

	public class Rigidbody2D : Component {
		public Vector2 velocity;
		public bool isKinematic;
		public float gravityScale = 1;
		internal Vector2 force;
		public Rigidbody2D() { Physics2D.bodies.Add(this); }
		public Vector2 position { get { return transform.position; } }
		public void AddForce(Vector2 force) { this.force += force; }
		public void AddRelativeForce(Vector2 force) { this.force += (Vector2)(transform.rotation * (Vector3)force); }
	}

	public abstract class Collider2D : Behaviour {
		public PhysicsMaterial2D sharedMaterial;
		public bool isTrigger;
		protected Collider2D() { Physics2D.colliders.Add(this); }
		public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }
		internal bool live { get { return !destroyed && isActiveAndEnabled; } }
	}

	public class CircleCollider2D : Collider2D {
		public float radius = 0.5f;
		internal float scaledRadius { get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); } }
	}

	public class BoxCollider2D : Collider2D {
		public Vector2 size = new Vector2(1, 1);
		internal Vector2 halfSize { get { Vector3 s = transform.lossyScale; return new Vector2(size.x * Mathf.Abs(s.x), size.y * Mathf.Abs(s.y)) * 0.5f; } }
	}

	public abstract class Collider : Component {
		public bool enabled = true;
	}

	public class BoxCollider : Collider {
		public Vector3 size = Vector3.one;
	}

	public class Collision2D {
		public Collider2D collider;
		public GameObject gameObject { get { return collider == null ? null : collider.gameObject; } }
		public Vector2 relativeVelocity;
	}

	public struct RaycastHit2D {
		public Collider2D collider;
		public float distance;
	}

	public static class Physics2D {
		public static Vector2 gravity = new Vector2(0, -9.81f);
		// A body moves at most this far between two contact tests.
		const float MaxMove = 0.05f;
		internal static List<Rigidbody2D> bodies = new List<Rigidbody2D>();
		internal static List<Collider2D> colliders = new List<Collider2D>();
		static HashSet<KeyValuePair<Collider2D, Collider2D>> touching = new HashSet<KeyValuePair<Collider2D, Collider2D>>();

		static Physics2D() {
			Engine.Cleared += () => { bodies.Clear(); colliders.Clear(); touching.Clear(); };
		}

		internal static void Step(float dt) {
			bodies.RemoveAll(b => b.destroyed);
			colliders.RemoveAll(c => c.destroyed);
			touching.RemoveWhere(p => p.Key.destroyed || p.Value.destroyed);
			List<Rigidbody2D> moving = bodies.Where(b => !b.isKinematic && b.gameObject.activeInHierarchy).ToList();
			foreach (Rigidbody2D b in moving) b.velocity += (gravity * b.gravityScale + b.force) * dt;
			foreach (Rigidbody2D b in bodies) b.force = Vector2.zero;
			float fastest = moving.Select(b => b.velocity.magnitude).DefaultIfEmpty(0).Max();
			int steps = Mathf.Max(1, Mathf.CeilToInt(fastest * dt / MaxMove));
			// Who is attached to which body is looked up once a step; a collider switched off during
			// the step drops out at once.
			List<Collider2D> live = colliders.Where(c => c.live).ToList();
			var own = moving.ToDictionary(b => b, b => live.Where(c => c.attachedRigidbody == b).ToList());
			for (int i = 0; i < steps; i++) {
				foreach (Rigidbody2D b in moving) {
					if (b.destroyed || b.isKinematic || !b.gameObject.activeInHierarchy) continue;
					b.transform.position += (Vector3)(b.velocity * (dt / steps));
					foreach (Collider2D mine in own[b]) {
						foreach (Collider2D other in live.Except(own[b]).ToList()) {
							if (mine.live && other.live) Touch(b, mine, other);
						}
					}
				}
			}
		}

		// Only the start of an overlap counts; a contact pushes the body out and bounces it.
		static void Touch(Rigidbody2D body, Collider2D mine, Collider2D other) {
			Vector2 normal;
			float depth;
			var pair = new KeyValuePair<Collider2D, Collider2D>(mine, other);
			if (!Overlap(mine, other, out normal, out depth)) {
				touching.Remove(pair);
				return;
			}
			if (!touching.Add(pair)) return;
			if (mine.isTrigger || other.isTrigger) {
				other.gameObject.SendMessage("OnTriggerEnter2D", mine);
				mine.gameObject.SendMessage("OnTriggerEnter2D", other);
				return;
			}
			Vector2 before = body.velocity;
			Rigidbody2D otherBody = other.attachedRigidbody;
			Vector2 otherVelocity = otherBody == null ? Vector2.zero : otherBody.velocity;
			body.transform.position += (Vector3)(normal * depth);
			float into = Dot(body.velocity, normal);
			if (into < 0) body.velocity -= normal * (2 * into);
			other.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D { collider = mine, relativeVelocity = before - otherVelocity });
			mine.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D { collider = other, relativeVelocity = otherVelocity - before });
		}

		static float Dot(Vector2 a, Vector2 b) { return a.x * b.x + a.y * b.y; }

		// Whether the two overlap, with the normal that pushes a out of b and how deep a is in.
		static bool Overlap(Collider2D a, Collider2D b, out Vector2 normal, out float depth) {
			normal = Vector2.up;
			depth = 0;
			CircleCollider2D circle = a as CircleCollider2D;
			if (circle == null) {
				bool hit = b is CircleCollider2D && Overlap(b, a, out normal, out depth);
				normal = -normal;
				return hit;
			}
			Vector2 center = circle.transform.position, other = b.transform.position;
			if (b is CircleCollider2D) {
				Vector2 d = center - other;
				depth = circle.scaledRadius + ((CircleCollider2D)b).scaledRadius - d.magnitude;
				if (d.magnitude > 1e-5f) normal = d.normalized;
				return depth > 0;
			}
			Vector2 half = ((BoxCollider2D)b).halfSize;
			Vector2 closest = new Vector2(Mathf.Clamp(center.x, other.x - half.x, other.x + half.x), Mathf.Clamp(center.y, other.y - half.y, other.y + half.y));
			Vector2 away = center - closest;
			if (away.magnitude > 1e-5f) {
				depth = circle.scaledRadius - away.magnitude;
				normal = away.normalized;
				return depth > 0;
			}
			// The centre is inside the box: out by the nearest side.
			float outX = half.x - Mathf.Abs(center.x - other.x), outY = half.y - Mathf.Abs(center.y - other.y);
			normal = outX < outY ? new Vector2(Mathf.Sign(center.x - other.x), 0) : new Vector2(0, Mathf.Sign(center.y - other.y));
			depth = circle.scaledRadius + Mathf.Min(outX, outY);
			return true;
		}

		// The nearest live collider the ray meets (distance 0 if it starts inside one).
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) {
			RaycastHit2D nearest = new RaycastHit2D();
			Vector2 dir = direction.normalized;
			foreach (Collider2D c in colliders.Where(c => c.live)) {
				float d = Distance(c, origin, dir);
				if (d >= 0 && (nearest.collider == null || d < nearest.distance)) {
					nearest.collider = c;
					nearest.distance = d;
				}
			}
			return nearest;
		}

		// How far along the ray it meets the collider, or -1.
		static float Distance(Collider2D c, Vector2 origin, Vector2 dir) {
			Vector2 center = c.transform.position;
			if (c is CircleCollider2D) {
				Vector2 m = origin - center;
				float r = ((CircleCollider2D)c).scaledRadius, b = Dot(m, dir), inside = Dot(m, m) - r * r;
				if (inside <= 0) return 0;
				float disc = b * b - inside;
				return b > 0 || disc < 0 ? -1 : -b - Mathf.Sqrt(disc);
			}
			Vector2 half = ((BoxCollider2D)c).halfSize;
			float near = 0, far = float.MaxValue;
			float[] o = { origin.x - center.x, origin.y - center.y }, d = { dir.x, dir.y }, h = { half.x, half.y };
			for (int i = 0; i < 2; i++) {
				if (Mathf.Abs(d[i]) < 1e-6f) {
					if (Mathf.Abs(o[i]) > h[i]) return -1;
					continue;
				}
				float t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
				near = Mathf.Max(near, Mathf.Min(t1, t2));
				far = Mathf.Min(far, Mathf.Max(t1, t2));
			}
			return near <= far ? near : -1;
		}
	}
}
