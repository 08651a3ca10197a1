/*
 * Creates the UIManager, GameManager and AchievementsManager, each on a new GameObject, when a
 * planet scene awakes.
 */
using UnityEngine;

public class PlanetSceneLoader : MonoBehaviour {	
	private void Awake() {
		// All planet scenes need these:
		new GameObject("UIManager").AddComponent<UIManager>();
		new GameObject("GameManager").AddComponent<GameManager>();
		new GameObject("AchievementsManager").AddComponent<AchievementsManager>();
	}
}
