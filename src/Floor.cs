/*
 * A trigger that reports each object tagged PachinkoBall to the Pachinko on its grandparent, as a
 * catch that is not a bucket.
 */
using UnityEngine;

public class Floor : MonoBehaviour {

	private Pachinko pachinkoMachine;

	void Start ()
	{
		pachinkoMachine = transform.parent.parent.GetComponent<Pachinko>();
	}

	void OnTriggerEnter2D(Collider2D other)
	{
		if (other.tag == "PachinkoBall")
		{
			pachinkoMachine.OnBallCaught(other.GetComponent<PachinkoBall>(), false);
		}
	}
}
