using UnityEngine;

/// <summary>
/// Base of the game's one-of-a-kind managers: Instance finds the one object of the type or creates
/// it, and keeps it across scene loads.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {
	private static T instance;

	public static T Instance {
		get {
			if (instance == null) {
				T[] found = (T[])FindObjectsOfType(typeof(T));
				instance = found.Length > 0 ? found[0] : new GameObject(typeof(T).Name).AddComponent<T>();
				DontDestroyOnLoad(instance.gameObject);
			}
			return instance;
		}
	}
}
