// Stand-in for Vectrosity: a line keeps its points and settings; nothing is drawn.
using UnityEngine;

namespace Vectrosity {
	public class VectorLine {
		static Canvas canvas;
		public Vector3[] points;
		public float textureScale, textureOffset;
		public bool smoothColor;

		public static Canvas canvas3D {
			get {
				if (canvas == null) canvas = new GameObject("VectorCanvas").AddComponent<Canvas>();
				return canvas;
			}
		}

		public VectorLine(string name, Vector3[] points, Material material, float width) { this.points = points; }
		public void SetColors(Color[] colors) { }
		public void Draw3D() { }
		public void Draw3DAuto() { }
		public static void Destroy(ref VectorLine line) { line = null; }
	}
}
