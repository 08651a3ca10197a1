/*
 * Keeps a static handle to itself and counts visible and completed achievements by evaluating
 * every config. Update stores the completed count in PlayerPrefs at most about every four seconds,
 * and AchievementNotificationsCount reads that stored value back.
 */
using UnityEngine;

public class AchievementsManager : MonoBehaviour {

  public static AchievementsManager Instance;

  float lastUpdateTimestamp;

  void Awake() {
    Instance = this;
    lastUpdateTimestamp = 0;
  }

  public int VisibleAchievementsCount {
    get {
      int count = 0;
      // The config dictionary is walked in full and every condition is evaluated on each read, so
      // these counts are never cached.
      foreach (AchievementConfig config in GameConfig.Instance.achievementConfigs.Values) {
        if (config.showCondition.Evaluate()) {
          count++;
        }
      }
      return count;
    }
  }

  public int CompletedAchievementsCount {
    get {
      int count = 0;
      foreach (AchievementConfig config in GameConfig.Instance.achievementConfigs.Values) {
        if (config.completionCondition.Evaluate()) {
          count++;
        }
      }
      return count;
    }
  }
    
  public int AchievementNotificationsCount {
    get {
      return PlayerPrefs.GetInt("CompletedAchievementsCount", 0);
    }
  }

  void Update() {
    // Because the timestamp starts at 0, the first save happens only once game time passes 4
    // seconds.
    if (Time.time - lastUpdateTimestamp > 4) {
      PlayerPrefs.SetInt("CompletedAchievementsCount", CompletedAchievementsCount);
      lastUpdateTimestamp = Time.time;
    }
  }
}
