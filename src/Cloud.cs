using UnityEngine;

/// <summary>
/// Carries no behaviour of its own; its Start and Update bodies are empty.
/// </summary>
public class Cloud : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	
	}

	// Update is called once per frame
	void Update ()
	{
	
	}
}
