/*
 * Tracks a zone upgrade under way, using its server end time, total duration and zone name.
 */
using UnityEngine;
using Boomlagoon.JSON;
using System;


public class PendingZoneUpgrade
{
    public ZoneType zoneName;
    public int endTime;
    public int totalDuration;

    public PendingZoneUpgrade(JSONObject json)
    {
        endTime = json.GetInt("endTime");
        totalDuration = json.GetInt("totalDuration");
        zoneName = (ZoneType)System.Enum.Parse(typeof(ZoneType), json.GetString("zoneName"));
    }

    public double TimeLeft {
        get {
            return endTime - GameState.Instance.EstimatedServerTimeDouble;
        }
    }

    public float completedPercent {
        get {
            // Clamped to 0 to 1, so a finished upgrade whose time left is negative still shows 1.
            return Mathf.Clamp(1 - (float)TimeLeft / totalDuration, 0, 1);
        }
    }

    public int hurryUpGemPrice {
        get {
            // Rounds up and never goes below one gem, e.g. 95 seconds left at 30 seconds per gem
            // gives ceil(3.17) = 4.
            return Math.Max(1, Mathf.CeilToInt((float)TimeLeft / GameConfig.Instance.gemToSecondsConversionRate));
        }
    }
}
