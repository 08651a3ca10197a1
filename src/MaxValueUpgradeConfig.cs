/*
 * Adds a float maxValue, read from the same JSON, to the base upgrade parsing.
 */
using Boomlagoon.JSON;

public class MaxValueUpgradeConfig : UpgradeConfig
{
    public float maxValue;

    public MaxValueUpgradeConfig(JSONObject json) : base(json)
    {
        maxValue = json.GetFloat("maxValue");
    }
}
