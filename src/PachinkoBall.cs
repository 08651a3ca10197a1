/*
 * Keeps a settable score and, while enabled, adds up the seconds since spawning, which it exposes
 * read-only as LifeTime.
 */
using UnityEngine;

public class PachinkoBall : MonoBehaviour {

	private int score;
	private float lifeTimeCounter;

	public int Score 
	{
		get { return score; }
		set { score = value; }
	}

	public float LifeTime { get { return lifeTimeCounter; } }

	void OnCollisionEnter2D(Collision2D collision)
	{
	}

	void Update()
	{
		lifeTimeCounter += Time.deltaTime;
	}
}
