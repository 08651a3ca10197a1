// Stand-in for the engine's (UnityEngine) Transform: the hierarchy, with local and world position,
// rotation and scale kept consistent.
using System.Collections.Generic;

namespace UnityEngine {
	public class Transform : Component {
		internal List<Transform> children = new List<Transform>();
		Transform parentTransform;
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent {
			get { return parentTransform; }
			set {
				Vector3 p = position, s = lossyScale;
				Quaternion r = rotation;
				bool was = gameObject.activeInHierarchy;
				SetParentRaw(value);
				position = p;
				rotation = r;
				Vector3 ps = value == null ? Vector3.one : value.lossyScale;
				localScale = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z));
				if (!gameObject.inScene && value != null && value.gameObject.inScene) gameObject.Enter();
				else if (!was && gameObject.activeInHierarchy) gameObject.Activate();
				else if (was && !gameObject.activeInHierarchy) gameObject.Deactivate();
			}
		}

		static float Div(float a, float b) { return b == 0 ? a : a / b; }

		internal void SetParentRaw(Transform value) {
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = value;
			if (value != null) value.children.Add(this);
		}

		public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }

		public Vector3 lossyScale {
			// Multiplies the scales axis by axis whatever the rotations. Unity takes lossyScale
			// from the whole world matrix, so the two give different results for a rotated child
			// under a parent with non-uniform scale.
			get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
		}

		public Vector3 position {
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation {
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

		/// <summary>
		/// Applies the combined lossyScale before the world rotation. Unity applies each level's
		/// scale and rotation in turn, so the results part when a non-uniform scale sits above a
		/// rotation.
		/// </summary>
		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 v = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
			return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
		}

		public void Translate(Vector3 v) { position += rotation * v; }
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }

		// A child by name or path; under a placeholder a missing child is made up, unless the class
		// looking for it names objects so itself (those it makes at run time, such as a badge).
		public Transform Find(string path) {
			Transform t = this;
			foreach (string part in path.Split('/')) {
				Transform next = t.children.Find(c => c.name == part);
				if (next == null && t.gameObject.placeholder && !Serialization.GivenName(part)) {
					GameObject child = new GameObject(part, t, false);
					child.placeholderDepth = t.gameObject.placeholderDepth + 1;
					if (t.gameObject.inScene) child.Enter();
					next = child.transform;
				}
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public Transform FindChild(string path) { return Find(path); }
	}
}
