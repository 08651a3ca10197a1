// Stand-in for the standard image effects: the blur keeps its size; nothing is rendered.
namespace UnityStandardAssets.ImageEffects {
	public class BlurOptimized : UnityEngine.MonoBehaviour {
		public float blurSize;
	}
}
