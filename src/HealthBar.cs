/*
 * Shows a health number with thousands separators and a fill bar whose horizontal scale follows
 * Percent.
 */
using UnityEngine;
using System;

public class HealthBar : MonoBehaviour {

	public int healthLeft;
	public BasicTextLabel healthTextField;
	
  	GameObject fill;
	float percent;
	
	// Use this for initialization
	void Awake () {
		fill = transform.FindChild("fill_front").gameObject;
		percent = 100.0f;	
	}
	
	// Update is called once per frame
	void Update () {
		// Redrawn every frame from healthLeft; for example, 12345 shows as "12,345".
		healthTextField.UpdateText(String.Format("{0:#,##0}", healthLeft));
	}
	
	public float Percent {
		get { return percent; }
		set {
				percent = value;
				// Maps the 0–100 range to a 0–1 scale, so 150 gives 1 and -5 gives 0, while
				// percent itself keeps the unclamped value.
				float scale = Mathf.Clamp(0.01f*value, 0.0f, 1f);
				fill.transform.localScale = new Vector3(scale, 1f);
		}
	}
}
