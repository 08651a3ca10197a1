/*
 * Parses achievement definitions from JSON. Each AchievementConfig holds a visibility condition, a
 * completion condition and a prize. An AchievementCondition compares a live value read from the
 * current player against a fixed number. OperandValue fetches that live value from one of three
 * kinds of source, and Evaluate applies the operator string to it, reading the value fresh on
 * every call.
 */
using System;
using Boomlagoon.JSON;

public class AchievementConfig {

  public string id;
  string description;

  public ResourceType prizeType;
  public int prizeAmount;

  public AchievementCondition showCondition;
  public AchievementCondition completionCondition;

	public AchievementConfig(JSONObject json){
    this.id = json.GetString("id");
    description = json.GetString("description");
    showCondition = new AchievementCondition(json.GetObject("showCondition"));
    completionCondition = new AchievementCondition(json.GetObject("completionCondition"));
    // Enum.Parse throws when the prize type string is not a ResourceType name, so a bad entry
    // fails the whole config.
    prizeType = (ResourceType) Enum.Parse(typeof(ResourceType), json.GetObject("prize").GetString("prizeType"));
    prizeAmount = json.GetObject("prize").GetInt("prizeAmount");
	}

  public string Description {
    get
    {
      // Every "%value%" placeholder is replaced with the short-string form of the completion
      // target, so the text always tracks conditionValue.
      return description.Replace("%value%", Utils.NumberToShortString(completionCondition.conditionValue, 5));
    }

    set
    {
      description = value;
    }
  }
}

public class AchievementCondition {

  public string operandType;
  public string operandName;

  public string conditionOperator;
  public int conditionValue;

  public AchievementCondition(JSONObject json){
    this.operandType = json.GetString("operandType");
    this.operandName = json.GetString("operandName");
    this.conditionOperator = json.GetString("operator");
    this.conditionValue = json.GetInt("value");
  }

  public int OperandValue {
    get {
      // For counters, a name the player has never incremented reads as 0.
      if (operandType == "Counter") {
        if (UserState.CurrentPlayer.achievementCounters.ContainsKey(operandName)) {
          return UserState.CurrentPlayer.achievementCounters[operandName];
        }
      } else if (operandType == "ZoneLevel") {
        // For zone levels the operand name has the form "Island/Zone", and both parts must be enum
        // names or Enum.Parse throws. An island that is missing from the history reads as 0.
        IslandName islandName = (IslandName) Enum.Parse(typeof(IslandName), operandName.Split('/')[0]);
        ZoneType zoneType = (ZoneType) Enum.Parse(typeof(ZoneType), operandName.Split('/')[1]);

        IslandState islandState = UserState.CurrentPlayer.islandHistory.Find(x => x.name == islandName);
        if (islandState != null) {
          return islandState.upgradeLevels[zoneType];
        }
      } else if (operandType == "UserStat") {
        // Reads a public field of the player object by name through reflection, and casts its
        // value to int.
        return (int) UserState.CurrentPlayer.GetType().GetField(operandName).GetValue(UserState.CurrentPlayer);
      }
      return 0;
    }
  }

  public bool Evaluate() {
    if (conditionOperator == ">") {
      return OperandValue > conditionValue;
    } else if (conditionOperator == ">=") {
      return OperandValue >= conditionValue;
    } else if (conditionOperator == "==") {
      return OperandValue == conditionValue;
    } else if (conditionOperator == "<=") {
      return OperandValue <= conditionValue;
    } else if (conditionOperator == "<") {
      return OperandValue < conditionValue;
    }
    // An unrecognised operator string makes the condition false.
    return false;
  }
}
