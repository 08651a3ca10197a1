/*
 * Holds the state of one buff read from a JSON object, and works out its display text and whether
 * it is still active from that state and the estimated server time. Any key missing from the JSON
 * leaves its field at zero.
 */
using Boomlagoon.JSON;
using UnityEngine;

public class BuffStatus
{
	public BuffType buffType;
	public int usesLeft;
	public int expirationTime;
	public float value;
	public int duration;
	
	public BuffStatus(BuffType buffType, JSONObject json)
	{
		this.buffType = buffType;
		
		if (json.ContainsKey("expiryTime"))
			this.expirationTime = (int) json.GetInt("expiryTime");
		if (json.ContainsKey("usesLeft"))
			this.usesLeft = (int) json.GetInt("usesLeft");
		if (json.ContainsKey("value"))
			this.value = json.GetFloat("value");
		if (json.ContainsKey("duration"))
			this.duration = (int) json.GetInt("duration");

	}

	public string Description
	{
		get {
			// Converts seconds to whole hours and drops the remainder, so 5400 seconds gives 1.5
			// and then 1.
			int durationHours = (int) (duration / 3600f);
			// The value becomes a rounded percentage, so 0.15 gives 15.
			int valueInt = Mathf.RoundToInt(value * 100);
			return BuffTypeMethods.GetDescription(buffType, durationHours, usesLeft, valueInt, value);
		}
	}

	public string timeOrUsesLeft {
		get {
			// A positive use count is shown instead of the time left.
			if (usesLeft > 0)
				return usesLeft.ToString();
			
			return Utils.SecondsToTimerString(expirationTime - GameState.Instance.EstimatedServerTime);
		}
	}

	public bool isActive {
		get {
			// A buff with no uses left counts as active only while its expiry is later than the
			// estimated server time.
			return usesLeft > 0 || expirationTime - GameState.Instance.EstimatedServerTime > 0;
		}
	}

}
