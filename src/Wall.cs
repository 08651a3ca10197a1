/*
 * Sends each colliding body back at twice its relative impact velocity.
 */
using UnityEngine;

public class Wall : MonoBehaviour {
	public Wall() {
	}

	private void OnCollisionEnter2D(Collision2D collision) {
		collision.collider.attachedRigidbody.velocity = 
			-collision.relativeVelocity * 2f;
	}
}
