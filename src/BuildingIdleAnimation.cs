using UnityEngine;
using DG.Tweening;

/// <summary>
/// A building's idle loop: it slowly stretches up and settles, over and over, while it is shown.
/// </summary>
public class BuildingIdleAnimation : MonoBehaviour {
	private Tweener idleTween;

	public void InitSequence() {
		if (idleTween != null) {
			idleTween.Kill();
		}
		idleTween = transform.DOScaleY(transform.localScale.y * 1.04f, 1.2f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
	}

	public void Pause() {
		transform.DOPause();
	}

	public void Resume() {
		transform.DOPlay();
	}
}
