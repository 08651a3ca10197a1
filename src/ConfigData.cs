/*
 * Configuration holders. AbilityConfig and CreatureSuitConfig read their fields from a parsed JSON
 * object in their constructors, while the attack bar classes are plain fields with a slot list.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class AbilityConfig {
	public int minLevel;
	public string title;
	public int cooldown;
	public int duration;
	public int uses;
	public string description;
	public string shortDescription;
	public string activeDescription;
	public bool hasCooldown;
	public bool hasDuration;
	public bool hasUses;

	/// <summary>
	/// duration, cooldown and uses are optional. Each is read only when its key exists, and its has
	/// flag records that, so an absent value stays 0 with its flag false, which tells it apart from
	/// an explicit 0.
	/// </summary>
	public AbilityConfig (JSONObject jsonObj)
	{
		title = jsonObj.GetString ("title");
		minLevel = jsonObj.GetInt ("minLevel");
		if (jsonObj.ContainsKey("duration")) {
			duration = jsonObj.GetInt("duration");
			hasDuration = true;
		}
		if (jsonObj.ContainsKey("cooldown")) {
			cooldown = jsonObj.GetInt("cooldown");
			hasCooldown = true;
		}
		if (jsonObj.ContainsKey("uses")) {
			uses = jsonObj.GetInt("uses");
			hasUses = true;
		}
		description = jsonObj.GetString ("description");
		shortDescription = jsonObj.GetString ("shortDescription");
		activeDescription = jsonObj.GetString ("activeDescription");
	}	
}

public class AttackBarSlotConfig {
	public float length;
	public int damage;
	public Color color;
}

public class AttackBarConfig {
	public float velocity;
	public float stopDuration;
	/// <summary>
	/// Starts as an empty list rather than null, so slots can be added directly.
	/// </summary>
	public List<AttackBarSlotConfig> slots = new List<AttackBarSlotConfig>();
}

public class CreatureSuitConfig
{
	public CreatureSuitName suitName;
	public string displayName;
	public string skinName;
	public string description;
	
	public int gemPrice;
	public int minCreatureLevel;
	
	/// <summary>
	/// suitName comes from the caller rather than from the JSON object; every other field is read
	/// from suitObj.
	/// </summary>
	public CreatureSuitConfig(CreatureSuitName suitName, JSONObject suitObj)
	{
		displayName = suitObj.GetString ("displayName");
		skinName = suitObj.GetString("skinName");
		this.suitName = suitName;
		
		description = suitObj.GetString ("description");
		
		gemPrice = suitObj.GetInt ("gemPrice");
		minCreatureLevel = suitObj.GetInt ("minCreatureLevel");
	}
}
