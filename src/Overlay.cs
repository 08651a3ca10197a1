/*
 * Controls a black overlay that fades between transparent and a chosen opacity and can close a
 * popup when tapped. Show activates it and either sizes its box collider to catch taps or zeroes
 * it so taps pass through. Show also stores a one-shot close callback. Hide drops that callback
 * and fades out, then deactivates the overlay and runs its own one-shot callback.
 */
using UnityEngine;
using DG.Tweening;

public class Overlay : MonoBehaviour {
	private tk2dSprite sprite;
	System.Action hideCallback, closeCallback;

	void Awake () {
		sprite = gameObject.GetComponent<tk2dSprite>();
		// The overlay starts fully transparent, so the first Show fades in from nothing.
		sprite.color = new Color (0, 0, 0, 0);

		GetComponent<tk2dUIItem>().OnClick += OnColliderClicked;
	}

	public string sortingLayerName {
		get { return GetComponent<Renderer>().sortingLayerName; }
		set { GetComponent<Renderer>().sortingLayerName = value; }
	}

	public int SortingOrder {
		get { return sprite.SortingOrder; }
		set { sprite.SortingOrder = value; }
	}

	public float Depth {
		get { return gameObject.transform.position.z; }
		set { gameObject.transform.position = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y, value); }
	}

	public void Show(bool enableCollider = true, float opacity = 0.5f, System.Action closeCallback = null) {
		gameObject.SetActive(true);
		if (enableCollider) {
			(GetComponent<Collider> () as BoxCollider).size = new Vector3(2,2.5f,0);
		} else {
			(GetComponent<Collider> () as BoxCollider).size = Vector3.zero;
		}
		// A fade-out still running is stopped, so its end does not hide this overlay again.
		sprite.DOKill();
		sprite.DOColor(new Color (0, 0, 0, opacity), 0.5f).SetEase (Ease.OutExpo).SetUpdate(true);

		this.closeCallback = closeCallback;
	}

	void OnColliderClicked() {
		if (closeCallback != null) {
			closeCallback();
			// The callback is cleared after its first call, so a second tap does nothing.
			closeCallback = null;
		}
	}

	public void Hide(System.Action hideCallback = null) {
		this.hideCallback = hideCallback;
		closeCallback = null;

		sprite.DOColor(new Color (0, 0, 0, 0), 0.5f).SetEase (Ease.OutExpo).SetUpdate(true).OnComplete(HideComplete);
	}

	private	void HideComplete() {
		gameObject.SetActive(false);

		if (hideCallback != null) {
			hideCallback ();
			hideCallback = null;
		}
	}
}
