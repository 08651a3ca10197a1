using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Building shown for a level range from minLevel to maxLevel; both default 0.
/// </summary>
[System.Serializable]
public class UpgradeSpriteInfo {
	public string name;
	public int minLevel = 0;
	public int maxLevel = 0;
	public GameObject upgradeGameObject;
}

public class ZoneSpriteInfo : MonoBehaviour {
	public List<UpgradeSpriteInfo> upgradeSpriteInfo;

	// Use this for initialization
	void Start () {

	}

	// Update is called once per frame
	void Update () {

	}
}
