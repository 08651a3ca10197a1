/*
 * Launches pachinko balls from a plunger. A ball is held as a kinematic child. While the mouse is
 * held, the piston follows the cursor's world y. On release, HOTween returns it to its start
 * position over 0.05 s, and OnThrowComplete frees the ball and pushes it upward with a force of
 * 500 × the pull distance. For example, a pull of 0.8 units gives 400.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class Piston : MonoBehaviour {
	Vector3 originalPosition;
	bool mouseDown;
	bool mouseUp;
	float throwForce;
	PachinkoBall ball;

	void Awake() {
		originalPosition = transform.localPosition;
		ball = null;
	}

	void Start() {

	}
	
	void Update () {
		if (mouseDown && ball != null) {
			Vector3 pos = transform.localPosition;
			pos.y = tk2dCamera.Instance.GetComponent<Camera>().ScreenToWorldPoint(Input.mousePosition).y;
			transform.localPosition = pos;
		} else if (mouseUp && ball != null) {
			mouseUp = false;
			HOTween.To(transform, 0.05f, new TweenParms().Prop("localPosition", originalPosition)
				.Ease(EaseType.EaseOutQuad).OnComplete(OnThrowComplete));
			// Measured in the frame the return tween is created and used later by OnThrowComplete.
			throwForce = originalPosition.y - transform.localPosition.y;
		}
	}

	void OnThrowComplete() {
		ball.transform.parent = null;
		// Moves the ball one unit up after it is detached, which clears the piston.
		ball.transform.localPosition += Vector3.up;
		ball.GetComponent<Rigidbody2D>().isKinematic = false;
		ball.GetComponent<Rigidbody2D>().AddForce(Vector3.up * 500f * throwForce);
		ball = null;
	}

	void OnMouseDown() {
		mouseDown = true;
	}

	void OnMouseUp() {
		mouseDown = false;
		// A release only triggers a throw when a ball is loaded.
		mouseUp = ball != null;
	}

	void OnCollisionEnter2D(Collision2D collision) {
		// Any colliding object is parented here and made kinematic. ball becomes null if the
		// object has no PachinkoBall.
		ball = collision.collider.gameObject.GetComponent<PachinkoBall>();
		collision.gameObject.transform.parent = transform;
		collision.gameObject.GetComponent<Rigidbody2D>().isKinematic = true;
	}

	public void CreateNewBall() {
		ball = ((GameObject)Instantiate(Resources.Load("Pachinko/Ball")))
			.GetComponent<PachinkoBall>();
		// Set before parenting, so this is the world position 0.3 above the piston.
		ball.transform.localPosition = transform.position + Vector3.up * 0.3f;
		ball.transform.parent = transform;
		ball.GetComponent<Rigidbody2D>().isKinematic = true;
	}
}
