/*
 * Each frame, the object is placed range × Progress to the right of its Awake position. A range of
 * 4 at Progress 0.5 gives 2 units. The gizmo marks a red tick range units right of the current
 * position.
 */
using UnityEngine;
using DG.Tweening;

public class Marker : MonoBehaviour {
	public float range;
	public float Progress
	{
		get { return progress; }
		set { progress = value; }
	}

	private float progress;
	private Vector3 origin;

	void Awake()
	{
		origin = transform.localPosition;
	}

	void Start () 
	{
	}


	void Update () 
	{
		transform.localPosition = origin + Vector3.right * range * progress;
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Vector3 pos = transform.position + Vector3.right * range;
		Gizmos.DrawLine(pos + Vector3.up / 2, pos + Vector3.down / 2);
	}
}
