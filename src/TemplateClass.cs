using UnityEngine;

/// <summary>
/// Scaffold MonoBehaviour with empty Start and Update.
/// </summary>
public class TemplateClass : MonoBehaviour {
	private float myMember1;
	public float myMember2;
	
	public float MyProperty1 { get; set; }
	
	private float myPropMember;
	public float MyProperty2 { get { return myPropMember; } set { myPropMember = value; } }

	void DoSomething () {
		for(int i=0; i<10; i++) {
			if(i == 0)
				continue;
		}	
	}
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
