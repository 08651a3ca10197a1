/*
 * Builds one island's configuration from its JSON: display name, per-resource gem conversion rates
 * and per-zone configs. Rates and zones are looked up by walking the ResourceType and ZoneType
 * enums, so enum members absent from the JSON are left out. zoneUpgradeCount adds up the upgrade
 * steps across the island's zones.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;
using System;

public class IslandConfig
{
    public int index;

    public string displayName;
    public IslandName name;

    public Dictionary<ZoneType, ZoneConfig> zones;
    public Dictionary<ResourceType, float> gemConversionRates;

    public IslandConfig(IslandName name, JSONObject planetObj)
    {
        this.name = name;
        zones = new Dictionary<ZoneType, ZoneConfig>();
        gemConversionRates = new Dictionary<ResourceType, float>();

        displayName = planetObj.GetString("displayName");

        var gemConversionRatesJson = planetObj.GetObject("gemConversionRates");
        foreach (var resourceType in (ResourceType[])Enum.GetValues(typeof(ResourceType)))
        {
            if (gemConversionRatesJson.ContainsKey(resourceType.ToString()))
            {
                // Read with GetNumber and narrowed to float.
                gemConversionRates[resourceType] = (float)gemConversionRatesJson.GetNumber(resourceType.ToString());
            }
        }

        var zonesJson = planetObj.GetObject("zones");
        foreach (var zoneType in (ZoneType[])Enum.GetValues(typeof(ZoneType)))
        {
            if (zonesJson.ContainsKey(zoneType.ToString()))
            {
                var zoneJson = zonesJson.GetObject(zoneType.ToString());
                var zone = new ZoneConfig(zoneType, zoneJson);
                zones[zoneType] = zone;
            }
        }
    }

    /// <summary>
    /// Each zone adds its price count minus one, e.g. zones with 4 and 3 prices give 3 + 2 = 5; a
    /// zone with no prices adds -1.
    /// </summary>
    public int zoneUpgradeCount { 
        get {
            int count = 0;

            foreach (var zone in zones.Values) {
                count += zone.upgradeCount - 1;    
            }

            return count;
        }
    }
}
