/*
 * Holds one zone's name, per-level prices and build durations, read as integer arrays from JSON.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class ZoneConfig
{
    public ZoneType zoneType;
    public string name;

    public List<int> prices;
    public List<int> levelBuildDurations;

    public ZoneConfig(ZoneType zone, JSONObject json)
    {
        zoneType = zone;
        prices = new List<int>(json.GetArray("levelPrices").ToIntArray());
        levelBuildDurations = new List<int>(json.GetArray("levelBuildDurations").ToIntArray());

        name = json.GetString("name");

    }

    /// <summary>
    /// Counts levels by prices alone; levelBuildDurations is not checked against it.
    /// </summary>
    public int upgradeCount {
        get {
            return prices.Count;
        }
    }
}
