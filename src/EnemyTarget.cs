using UnityEngine;

/// <summary>
/// One raid target as the target screen shows it: the other player's state and its island.
/// </summary>
public class EnemyTarget {
	public UserState state;
	public string userName;
	public int goldReward;
	public int hitPoints;
	public GameObject islandContainer;
	public GameObject island;
	public Vector3 islandContainerPosition;
}
