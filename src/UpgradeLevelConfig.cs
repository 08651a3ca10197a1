/*
 * Holds one upgrade level's value, read from the "value" key as a float.
 */
using Boomlagoon.JSON;


public class UpgradeLevelConfig
{
    public float upgradeValue;

    public UpgradeLevelConfig(JSONObject json)
    {
        upgradeValue = json.GetFloat("value");
    }
}
