using UnityEngine;

/// <summary>
/// Base of the pool sources; a subclass says how its pooled objects are found.
/// </summary>
public class ObjectCreator : MonoBehaviour {
	[System.Serializable]
	public class PoolElement {
	}
}
