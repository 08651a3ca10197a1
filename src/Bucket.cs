using UnityEngine;
using DG.Tweening;

/// <summary>
/// The catcher sliding along the bottom of the pachinko machine; a ball it catches is given back.
/// </summary>
public class Bucket : MonoBehaviour {
	private const float range = 2f;

	private Pachinko pachinkoMachine;

	void Start() {
		pachinkoMachine = GetComponentInParent<Pachinko>();
		transform.localPosition = new Vector3(-range, transform.localPosition.y, transform.localPosition.z);
		transform.DOLocalMoveX(range, 2.5f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
	}

	public void MoveToCenter() {
		transform.DOKill();
		transform.DOLocalMoveX(0f, 0.5f).SetEase(Ease.OutCubic);
	}

	void OnTriggerEnter2D(Collider2D other) {
		if (other.tag == "PachinkoBall") {
			pachinkoMachine.OnBallCaught(other.GetComponent<PachinkoBall>(), true);
		}
	}
}
