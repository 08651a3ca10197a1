using UnityEngine;

/// <summary>
/// Shared easing curves: shakes that swing past the target and settle back where they started.
/// </summary>
public class TelnotixAnimationCurves : MonoBehaviour {
	public AnimationCurve strongShake = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.15f, 1f), new Keyframe(0.35f, -0.7f),
		new Keyframe(0.55f, 0.4f), new Keyframe(0.75f, -0.2f), new Keyframe(1f, 0f));
	public AnimationCurve minorShakeCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.25f, 1f), new Keyframe(0.5f, -0.3f),
		new Keyframe(0.75f, 0.1f), new Keyframe(1f, 0f));
}
