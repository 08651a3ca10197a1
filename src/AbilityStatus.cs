/*
 * Holds one ability's timing and use counts, read from a JSON object; any of the three keys that
 * is absent leaves its field at zero.
 */
using Boomlagoon.JSON;

public class AbilityStatus {

  public AbilityType abilityType;
  public int deactivateTime;
  public int usesLeft;
  public int cooldownEndTime;

  public AbilityStatus(AbilityType abilityType, JSONObject jsonObj){
    this.abilityType = abilityType;
    if(jsonObj.ContainsKey("deactivateTime")) deactivateTime = jsonObj.GetInt("deactivateTime");
    if(jsonObj.ContainsKey("cooldownEndTime")) cooldownEndTime = jsonObj.GetInt("cooldownEndTime");
    if(jsonObj.ContainsKey("usesLeft")) usesLeft = jsonObj.GetInt("usesLeft");
  }
}
