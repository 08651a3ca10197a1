/*
 * Eases this object's z rotation a tenth of the way per frame toward the planet's angle plus an
 * offset that falls by CloudSpeed degrees per second.
 */
using UnityEngine;

public class CloudRotation : MonoBehaviour
{
	public GameObject Planet;
	public float CloudSpeed;
	
	private float angle;
	private float angleOffset;
	
	void Awake()
	{
		angleOffset = 0f;
		angle = transform.rotation.eulerAngles.z;
	}
	
	// Use this for initialization
	void Start ()
	{}
	
	// Update is called once per frame
	void Update ()
	{
		angleOffset -= Time.deltaTime * CloudSpeed;
		if (angleOffset < -360) angleOffset += 360f;
		
		angle = transform.rotation.eulerAngles.z;
		
		float angleDif = Planet.transform.rotation.eulerAngles.z - angle + angleOffset;
		// Trying ±360 picks the shortest turn: with planet 10, angle 350 and offset 0, the raw
		// -340 is replaced by 20.
		float angleDif2 = angleDif - 360;
		float angleDif3 = angleDif + 360;
		if (Mathf.Abs (angleDif2) < Mathf.Abs (angleDif)) angleDif = angleDif2;
		if (Mathf.Abs (angleDif3) < Mathf.Abs (angleDif)) angleDif = angleDif3;
		
		angleDif /= 10f;
		angle += angleDif;
		transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
	}
}
