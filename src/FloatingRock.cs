/*
 * Makes an object drift and sway endlessly. Two yoyo tweens move it by destination relative to its
 * start and turn it by a random angle between -45 and 45 degrees. Both start at the same random
 * point in their 8-second cycle.
 */
using UnityEngine;
using DG.Tweening;

public class FloatingRock : MonoBehaviour {
	public Vector3 destination;
	private Sequence positionSequence;
	private Sequence rotationSequence;
	private Tweener positionTween;
	private Tweener rotationTween;

	void Awake() {
	}

	void Start () {
		float duration = 8.0f;
		float offset = Random.value * duration;

		positionTween = transform.DOLocalMove(destination, duration, false).SetRelative().SetEase (Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
		positionTween.Goto(offset, true);

		duration = 8.0f;
		rotationTween = transform.DORotate(new Vector3(0, 0, Random.value * 90 - 45), duration).SetRelative().SetEase (Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
		rotationTween.Goto(offset, true);
	}

	void OnDestroy() {
		// Infinite loops never complete on their own, so both tweens are killed here.
		if (positionTween != null) {
			positionTween.Kill();
		}
		
		if (rotationTween != null) {
			rotationTween.Kill();
		}
	}
}
