// Stand-in for the engine's (UnityEngine) rendering, particle and 2D physics components: they keep
// the fields the game sets and reads; nothing is drawn and no collision is computed.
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
		public Vector2 position { get { return transform.position; } }
		public void AddForce(Vector2 force) { }
		public void AddRelativeForce(Vector2 force) { }
	}

	public abstract class Collider2D : Behaviour {
		public PhysicsMaterial2D sharedMaterial;
		public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }
	}

	public class CircleCollider2D : Collider2D {
		public float radius = 0.5f;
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
		// No collisions are computed: a ray hits nothing.
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction) { return new RaycastHit2D(); }
	}
}
