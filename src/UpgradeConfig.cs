/*
 * Parses an upgrade's description and its list of levels from JSON, one UpgradeLevelConfig per
 * entry of the "values" array. GetUpgradeValue in GameConfig indexes this list by level.
 */
using System.Collections.Generic;
using Boomlagoon.JSON;


public class UpgradeConfig
{
    public string description;
    public List<UpgradeLevelConfig> upgradeLevels;

    public UpgradeConfig(JSONObject json)
    {
        description = json.GetString("description");
        upgradeLevels = new List<UpgradeLevelConfig>();

        var values = json.GetArray("values");
        // Keeps array order, so list index 0 is the first level.
        foreach (var value in values)
        {
            upgradeLevels.Add(new UpgradeLevelConfig(value.Obj));
        }
    }
}
