/*
 * Holds one player's game state as parsed from a server JSON object, along with queries derived
 * from it. CurrentPlayer lazily creates the local player's instance and seeds userID and userToken
 * from PlayerPrefs. InitFromJson then fills or refreshes the fields, and when isMe is set it also
 * schedules or cancels local push notifications and raises an onboarding event. The query members
 * combine the parsed collections with GameConfig tables and GameState's estimated server time, so
 * they assume InitFromJson has run. ToDictionary flattens a snapshot into prefixed keys, and
 * EventsSinceLastSession wraps the retirement-event part of the payload.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using Boomlagoon.JSON;

public class UserState {
	/// <summary>
	/// Backing field for CurrentPlayer; stays null until that getter is first read.
	/// </summary>
	static private UserState currentPlayer;
	
	public string userName;
	public List<IslandState> islandHistory;
	
	public int goldBalance;
	public float goldPerSecond;
	public int health;
	public int damage;
	public int creatureXP;
	public int creatureLevel;
	public int creatureWoundCount;
	
	public int spinsBalance;
	public int spinsRefillTime;
	public List<string> revengeTargets;
	
	public int energyBalance;
	public int energyMax;
	
	public int forcedInactivityEndTime;
	
	public int gemsBalance;
	public int orbBalance;

	public int pendingGiftBalance;
	public int pendingGifts;
	
	public int skillPoints;
	public bool pendingLevelUp;
	
	public int attackEnergyCost;
	
	public bool tutorialCompleted;
	
	public Dictionary<string, int> achievementCounters;
	public List<string> collectedAchievements;
	
	public List<AbilityStatus> abilities;
	public List<BuffStatus> buffs;
	public Dictionary<UpgradeType, int> upgradeLevels;
	
	public string userToken;
	
	// Currently active island
	public IslandState currIsland;

	/// <summary>
	/// Looks up the current island's config by name, so currIsland must already be set, which
	/// InitFromJson does.
	/// </summary>
	public IslandConfig currIslandConfig {	
		get { return GameConfig.Instance.islands[currIsland.name]; }
	}
	
	// Local data:
	public string userID;
	public string fbUserID;
	
	public Dictionary<CreatureSuitName, CreatureSuitState> creatureSuits;
	public CreatureSuitName creatureSuitActive;
	
	public int pachinkoTokensBalance;
	public int pachinkoTokensRefillTime;
	
	public JSONArray inboxMessages;
	
	// Info about the upgrade that is currently being constructed, null if none:
	public PendingZoneUpgrade pendingZoneUpgrade;
	
	// Events:
	public EventsSinceLastSession eventsSinceLastSession = null;
		
	/// <summary>
	/// Creates the singleton on first access. Only userID and userToken are restored from
	/// PlayerPrefs, and everything else keeps its defaults until InitFromJson runs.
	/// </summary>
	public static UserState CurrentPlayer {
		get {
			if(currentPlayer == null) {
				currentPlayer = new UserState();
				Debug.Log("User id in player prefs: " + PlayerPrefs.GetString("userID"));
				if(PlayerPrefs.HasKey("userID"))
					currentPlayer.userID = PlayerPrefs.GetString("userID");
				if(PlayerPrefs.HasKey("userToken"))
					currentPlayer.userToken = PlayerPrefs.GetString("userToken");
			}
			return currentPlayer;
		}
	}

	/// <summary>
	/// Scalar fields are assigned only when their key is present, so on a repeat call a missing key
	/// keeps the earlier value. creatureSuits, revengeTargets, achievementCounters,
	/// collectedAchievements, upgradeLevels, islandHistory and abilities are instead rebuilt from
	/// scratch on every call. isMe marks the local player: only then are notifications touched,
	/// inbox messages kept and the onboarding event raised.
	/// </summary>
	public void InitFromJson(JSONObject json, bool isMe) {

		
		// id is read unconditionally, unlike the optional fields that follow.
		userID = json.GetString("id");
		
		if(json.ContainsKey("userName"))
			userName = json.GetString("userName");
		
		if(json.ContainsKey("fbUserID"))
			fbUserID = json.GetString("fbUserID");
		
		if(json.ContainsKey("goldBalance"))
			goldBalance = (int)json.GetInt("goldBalance");
		
		if(json.ContainsKey("goldPerSecond"))
			goldPerSecond = (float)json.GetFloat("goldPerSecond");
		
		if(json.ContainsKey("health"))
			health = (int)json.GetInt("health");
		
		if(json.ContainsKey("damage"))
			damage = (int)json.GetInt("damage");
		
		if(json.ContainsKey("creatureXP"))
			creatureXP = (int)json.GetInt("creatureXP");
		
		if(json.ContainsKey("creatureLevel"))
			creatureLevel = (int)json.GetInt("creatureLevel");

		if(json.ContainsKey("creatureWoundCount"))
			creatureWoundCount = (int)json.GetInt("creatureWoundCount");
		
		if(json.ContainsKey("spinsBalance"))
			spinsBalance = (int)json.GetInt("spinsBalance");
		
		if(json.ContainsKey("spinsRefillTime"))
			spinsRefillTime = (int)json.GetInt("spinsRefillTime");
		
		if(json.ContainsKey("energyBalance"))
			energyBalance = (int)json.GetInt("energyBalance");
		
		if(json.ContainsKey("energyMax"))
			energyMax = (int)json.GetInt("energyMax");
		
		if(json.ContainsKey("forcedInactivityEndTime"))
			forcedInactivityEndTime = (int)json.GetInt("forcedInactivityEndTime");
		
		if(json.ContainsKey("gemsBalance"))
			gemsBalance = (int)json.GetInt("gemsBalance");
		
		if(json.ContainsKey("orbBalance"))
			orbBalance = (int)json.GetInt("orbBalance");
		
		if(json.ContainsKey("pendingGiftBalance"))
			pendingGiftBalance = (int)json.GetInt("pendingGiftBalance");
		
		if(json.ContainsKey("pendingGifts"))
			pendingGifts = (int)json.GetInt("pendingGifts");
		
		if(json.ContainsKey("attackEnergyCost"))
			attackEnergyCost = (int)json.GetInt("attackEnergyCost");

		if(json.ContainsKey("skillPoints"))
			skillPoints = (int)json.GetInt("skillPoints");

		if(json.ContainsKey("pendingLevelUp"))
			pendingLevelUp = json.GetBoolean("pendingLevelUp");

		// The JSON key completedTutorial maps to the field tutorialCompleted.
		if(json.ContainsKey("completedTutorial"))
			tutorialCompleted = json.GetBoolean("completedTutorial");
		
		if(json.ContainsKey("pachinkoTokensBalance"))
			pachinkoTokensBalance = (int)json.GetInt("pachinkoTokensBalance");
		
		if(json.ContainsKey("pachinkoTokensRefillTime"))
			pachinkoTokensRefillTime = (int)json.GetInt("pachinkoTokensRefillTime");

		// Retirement events since last session:
		if(json.ContainsKey("eventsSinceLastSession") && json.GetObject("eventsSinceLastSession") != null) {
			eventsSinceLastSession = new EventsSinceLastSession(json.GetObject("eventsSinceLastSession"));
		}
		else {
			eventsSinceLastSession = null;
		}
		
		// Pending zone upgrade in progress:
		if(json.ContainsKey("pendingZoneUpgrade") && json.GetObject("pendingZoneUpgrade") != null) {
			pendingZoneUpgrade = new PendingZoneUpgrade(json.GetObject("pendingZoneUpgrade"));
			// Set local notification in case the app is closed before the upgrade is built:
			if(isMe && GameConfig.Instance.isInitialized) {
				int secondsUntilUpgradeReady = (int)pendingZoneUpgrade.TimeLeft;
				PushNotifications.Instance.overwriteLocalNotification(secondsUntilUpgradeReady, "Building complete! Time to open your gift!", "zoneUpgradeCompleted", 1);
			}
		}
		// No pending zone upgrade, cancel push notification, reset local data:
		else {
			if(isMe)
				PushNotifications.Instance.cancelLocalNotification("zoneUpgradeCompleted");
			pendingZoneUpgrade = null;
		}
		
		// Costume suits
		creatureSuits = new Dictionary<CreatureSuitName,CreatureSuitState>();
		
		if(json.ContainsKey("creatureSuits")) {
			JSONObject jCreatureSuits = json.GetObject("creatureSuits");
			foreach(KeyValuePair<string, JSONValue> item in jCreatureSuits) {
				// Suit keys must match CreatureSuitName names exactly, or Enum.Parse throws
				// ArgumentException.
				CreatureSuitName suitName = (CreatureSuitName)Enum.Parse(typeof(CreatureSuitName), item.Key.ToString());
				creatureSuits[suitName] = new CreatureSuitState(suitName, item.Value.Obj);
			}
		}
		
		if(json.ContainsKey("creatureSuitActive"))
			creatureSuitActive = (CreatureSuitName)Enum.Parse(typeof(CreatureSuitName), json.GetString("creatureSuitActive"));
		
		// Revenge targets:
		revengeTargets = new List<string>();
		if(json.ContainsKey("revengeTargets")) {
			foreach(JSONValue target in json.GetArray("revengeTargets")) {
				revengeTargets.Add(target.Str);
			}
		}
		
		// Achievements:
		achievementCounters = new Dictionary<string, int>();
		if(json.ContainsKey("achievementCounters")) {
			JSONObject jAchievementCounters = json.GetObject("achievementCounters");
			foreach(KeyValuePair<string, JSONValue> field in jAchievementCounters) {
				achievementCounters[field.Key] = (int)field.Value.Int;
			}
		}
		
		collectedAchievements = new List<string>();
		if(json.ContainsKey("collectedAchievements")) {
			JSONArray jAchievementsCollected = json.GetArray("collectedAchievements");
			foreach(JSONValue achievementID in jAchievementsCollected) {
				collectedAchievements.Add(achievementID.Str);
			}
		}

		// Upgrade levels
		upgradeLevels = new Dictionary<UpgradeType, int>();
		if(json.ContainsKey("upgradeLevels")) {
			// Only these three upgrade types are filled, and only when upgradeLevels is present;
			// UnassignedSkillPoints and CurrentUpgradeValue treat a non-empty dictionary as
			// holding the keys they index.
			upgradeLevels[UpgradeType.StealBonus] = (int)json.GetObject("upgradeLevels").GetInt("StealBonus");
			upgradeLevels[UpgradeType.DefensiveBonus] = (int)json.GetObject("upgradeLevels").GetInt("DefensiveBonus");
			upgradeLevels[UpgradeType.RouletteMultiplier] = (int)json.GetObject("upgradeLevels").GetInt("RouletteMultiplier");
		}
		
		// Push notifications for the current users
		if(isMe && GameConfig.Instance.isInitialized) {
			if(spinsBalance < GameConfig.Instance.spinsMax) {
				// Set local notification for spins
				int spinsToGo = GameConfig.Instance.spinsMax - spinsBalance;
				// Counts the whole refill intervals after the next refill. Example: spinsMax 50,
				// balance 20 and refill amount 10 give spinsToGo 30 and ceil(30/10) - 1 = 2. With
				// spinsRefillTime 600 s ahead of the estimated server time and an interval of
				// 3600, the delay is 600 + 2 * 3600 = 7800 seconds.
				int fullRefills = Mathf.CeilToInt((float)spinsToGo / GameConfig.Instance.spinsRefillAmount) - 1;
				int secondsUntilSpinsFull = spinsRefillTime - GameState.Instance.EstimatedServerTime + (fullRefills * GameConfig.Instance.spinsRefillInterval);
				Debug.Log("Time to max spins" + secondsUntilSpinsFull);
				PushNotifications.Instance.overwriteLocalNotification(secondsUntilSpinsFull, "Your free spins are ready, good luck!", "spinsRefill", 1);
			} else {
				PushNotifications.Instance.cancelLocalNotification("spinsRefill");
			}
			
			if(pachinkoTokensBalance < GameConfig.Instance.pachinkoTokensMax) {
				// Set local notification pachinko
				int pachinkoSecondsLeft = pachinkoTokensRefillTime - GameState.Instance.EstimatedServerTime + 300;
				Debug.Log("Time to pacihnko refill" + pachinkoSecondsLeft);
				PushNotifications.Instance.overwriteLocalNotification(pachinkoSecondsLeft, "Your daily bonus is ready, come play!", "dailyBonus", 1);
			} else {
				PushNotifications.Instance.cancelLocalNotification("dailyBonus");
			}
		}
		
		// planets is read without a ContainsKey check. Each entry needs a name parsable as
		// IslandName and a zones object mapping ZoneType names to integer levels.
		JSONArray jLandUserData = json.GetArray("planets");
		
		// Build island history:
		islandHistory = new List<IslandState>();
		
		foreach(JSONValue jLand in jLandUserData) {
			JSONObject jLandObj = jLand.Obj;
			
			IslandState island = new IslandState();
			island.name = (IslandName)Enum.Parse(typeof(IslandName), jLandObj.GetString("name"));
			
			island.upgradeLevels = new Dictionary<ZoneType, int>();
			foreach(KeyValuePair<string, JSONValue> jUpgrade in jLandObj.GetObject("zones")) {
				
				ZoneType zoneType = (ZoneType)Enum.Parse(typeof(ZoneType), jUpgrade.Key);
				island.upgradeLevels[zoneType] = (int)jUpgrade.Value.Int;
			}

			islandHistory.Add(island);

		}
		
		// Other players' states always get an empty inbox.
		if(isMe && json.ContainsKey("inboxMessages")) {
			inboxMessages = json.GetArray("inboxMessages");			
		} else {
			inboxMessages = new JSONArray();
		}
		
		// Current island:
		currIsland = islandHistory[islandHistory.Count - 1];

		// Buffs
		if(json.ContainsKey("buffs")) {
			buffs = new List<BuffStatus>();
			JSONObject jBuffs = json.GetObject("buffs");
			foreach(KeyValuePair<string, JSONValue> item in jBuffs) {
				BuffType buffType = (BuffType)Enum.Parse(typeof(BuffType), item.Key.ToString());
				buffs.Add(new BuffStatus(buffType, item.Value.Obj));
			}
		}
		
		// Special Abilities
		abilities = new List<AbilityStatus>();
		if(json.ContainsKey("specialAbilitiesStatus")) {
			JSONObject jAbilities = json.GetObject("specialAbilitiesStatus");
			foreach(KeyValuePair<string, JSONValue> item in jAbilities) {
				AbilityType abilityType = (AbilityType)Enum.Parse(typeof(AbilityType), item.Key.ToString());
				abilities.Add(new AbilityStatus(abilityType, item.Value.Obj));
			}
		}
		
		// Runs last, after all state has been parsed.
		if(isMe && pendingLevelUp) {
			OnboardingManager.Singleton.OnEvent("PendingLevelup");
		}
	}
	
	/// <summary>
	/// Skill points minus the levels spent on the three upgrades, floored at zero. Example:
	/// skillPoints 5 with levels 3, 2 and 1 gives max(5 - 6, 0) = 0. A null or empty upgradeLevels
	/// counts as nothing spent.
	/// </summary>
	public int UnassignedSkillPoints {
		get {
			int usedSkillPoints = 0;
			
			if(upgradeLevels != null && upgradeLevels.Count > 0) {
				usedSkillPoints = upgradeLevels[UpgradeType.DefensiveBonus] + upgradeLevels[UpgradeType.RouletteMultiplier] + upgradeLevels[UpgradeType.StealBonus];
			}
			return Mathf.Max(skillPoints - usedSkillPoints, 0);
		}
	}
	
	public bool IsAchievementCollected(string achievementId) {
		return collectedAchievements.Contains(achievementId);
	}
	
	/// <summary>
	/// Returns 0 when upgradeLevels is null or empty; otherwise returns the configured value for
	/// the current level.
	/// </summary>
	public float CurrentUpgradeValue(UpgradeType upgradeType) {
		if(upgradeLevels != null && upgradeLevels.Count > 0) {
			int currLevel = upgradeLevels[upgradeType];
			return GameConfig.Instance.GetUpgradeValue(upgradeType, currLevel);
		}
		
		return 0;
	}
	
	public float GetBuffedUpgradeValue(UpgradeType upgradeType) {
		float bonusFromUpgrade = CurrentUpgradeValue(upgradeType);
		// Finds the buff by the upgrade type's name, so each UpgradeType passed here needs a
		// BuffType of the same name, or Enum.Parse throws.
		BuffType correspondingBuff = (BuffType)Enum.Parse(typeof(BuffType), upgradeType.ToString());
		float bonusFromBuff = GetBuffValue(correspondingBuff);
		return bonusFromUpgrade + bonusFromBuff;
	}
	
	/// <summary>
	/// A missing or inactive buff contributes 0.
	/// </summary>
	public float GetBuffValue(BuffType buffType) {
		if(buffs != null) {
			BuffStatus buff = GetBuff(buffType);
			
			if(buff != null && buff.isActive)
				return buff.value;
		}
		return 0f;
	}
	
	public bool HasActiveBuff(BuffType buffType) {
		if(buffs != null) {
			BuffStatus buff = GetBuff(buffType);
			
			if(buff != null)
				return buff.isActive;
		}
		return false;
	}
	
	/// <summary>
	/// Linear search that returns the first match. buffs must be non-null, which GetBuffValue and
	/// HasActiveBuff check before calling.
	/// </summary>
	public BuffStatus GetBuff(BuffType buffType) {
		foreach(BuffStatus buff in buffs) {
			if(buff.buffType == buffType)
				return buff;
		}
		return null;
	}
	
	/// <summary>
	/// A part counts as owned only when its stored value is exactly 1; a suit absent from
	/// creatureSuits owns no parts.
	/// </summary>
	public bool HasCreatureSuitPart(CreatureSuitName suit, CreatureSuitPartName part) {
		return creatureSuits.ContainsKey(suit) && creatureSuits[suit].parts[part] == 1;
	}
	
	public bool HasWholeCreatureSuit(CreatureSuitName suit) {
		return HasCreatureSuitPart(suit, CreatureSuitPartName.Body) && HasCreatureSuitPart(suit, CreatureSuitPartName.Hands) &&
			HasCreatureSuitPart(suit, CreatureSuitPartName.Head) && HasCreatureSuitPart(suit, CreatureSuitPartName.Legs);
	}
	
	/// <summary>
	/// Price of the next level, taken from prices at the zone's current level + 1; for example,
	/// level 2 reads prices[3].
	/// </summary>
	public int GetUpgradeCost(ZoneType zone) {
		int priceForBuilding = 0;
		
		// Next level
		priceForBuilding = currIslandConfig.zones[zone].prices[currIsland.upgradeLevels[zone] + 1];
    
		return priceForBuilding;
	}
	
	/// <summary>
	/// Uses the same next-level indexing as GetUpgradeCost, applied to build durations.
	/// </summary>
	public int GetUpgradeDuration(ZoneType zone) {
		return currIslandConfig.zones[zone].levelBuildDurations[currIsland.upgradeLevels[zone] + 1];
	}
	
	/// <summary>
	/// Sums the current island's levels across Attack, Defense, GoldProduction and HQ, each of
	/// which must be a key in upgradeLevels.
	/// </summary>
	public int CurrIslandUpgradesPurchased {
		get {
			return currIsland.upgradeLevels[ZoneType.Attack] + currIsland.upgradeLevels[ZoneType.Defense] + currIsland.upgradeLevels[ZoneType.GoldProduction] + currIsland.upgradeLevels[ZoneType.HQ];
		}
	}
	
	public int TotalZoneUpgradesPurchased {
		get {
			int totalPurchased = 0;
			
			// Same four-zone sum as CurrIslandUpgradesPurchased, taken over every island in the
			// history, including the current one.
			foreach(IslandState island in islandHistory) {
				totalPurchased += island.upgradeLevels[ZoneType.Attack];
				totalPurchased += island.upgradeLevels[ZoneType.Defense];
				totalPurchased += island.upgradeLevels[ZoneType.GoldProduction];
				totalPurchased += island.upgradeLevels[ZoneType.HQ];
			}
			
			return totalPurchased;
		}
	}
	
	public int IslandCompletionPercent {
		get {
			// Reads the CurrentPlayer singleton rather than this instance.
			int upgradesPurchased = CurrentPlayer.CurrIslandUpgradesPurchased;
			
			// Rounded up and capped at 100. Example: 7 upgrades out of a zoneUpgradeCount of 30
			// gives ceil(23.33) = 24.
			return Mathf.Min(100, Mathf.CeilToInt(((float)upgradesPurchased / (float)CurrentPlayer.currIslandConfig.zoneUpgradeCount) * 100f));
		}
	}
	
	public int IslandCompletionPercentWithoutLastUpgrade {
		get {
			// Same as IslandCompletionPercent with one upgrade removed, floored at zero and
			// without the 100 cap.
			int upgradesPurchased = CurrentPlayer.CurrIslandUpgradesPurchased - 1;
			
			upgradesPurchased = Mathf.Max(0, upgradesPurchased);
			
			return Mathf.CeilToInt(((float)upgradesPurchased / (float)CurrentPlayer.currIslandConfig.zoneUpgradeCount) * 100f);
		}
	}
	
	public bool IsZoneMaxedOut(ZoneType zone) {
		// The + 1 accounts for the tutorial zone level; with upgradeCount 5, level 4 already
		// counts as maxed out.
		return currIsland.upgradeLevels[zone] + 1 >= currIslandConfig.zones[zone].upgradeCount; // Including tutorial zone level
	}
	
	public bool IsUpgradeMaxedOut(UpgradeType upgradeType) {
		// Maxed out once the level reaches the last index of the configured levels, for example
		// level 5 of a six-entry list.
		return upgradeLevels[upgradeType] >= GameConfig.Instance.upgradeConfigs[upgradeType].upgradeLevels.Count - 1;
	}
	
	public bool IsSpecialAbilityUnlocked(AbilityType ability) {
		// Unlocking depends only on creatureLevel reaching the configured minLevel.
		return creatureLevel >= GameConfig.Instance.abilityConfigs[ability].minLevel;
	}
	
	public bool IsSpecialAbilityActive(AbilityType abilityType) {
		if(abilities != null) {
			AbilityStatus status = GetAbility(abilityType);
			if(status != null) {
				// Active while the estimated server time is before deactivateTime, or while uses
				// remain, whichever holds.
				return (GameState.Instance.EstimatedServerTime < status.deactivateTime || status.usesLeft > 0) ;
			}
		}
		return false;
	}
	
	public int SpecialAbilityCooldownLeft(AbilityType abilityType) {
		if(abilities != null) {
			AbilityStatus status = GetAbility(abilityType);
			if(status != null) {
				// Seconds until cooldownEndTime, floored at zero; also 0 when the ability has no
				// status.
				return Mathf.Max(0, status.cooldownEndTime - GameState.Instance.EstimatedServerTime);
			}
		}
		return 0;
	}
	
	public AbilityStatus GetAbility(AbilityType abilityType) {
		foreach(AbilityStatus status in abilities) {
			if(status.abilityType == abilityType)
				return status;
		}
		return null;
	}

	public bool IsFBConnected {
		// Requires both an active Facebook SDK login and a stored fbUserID.
		get { return (FB.IsLoggedIn && fbUserID != null); }
	}
	
	public Dictionary<string, object> ToDictionary(string prefix = null) {
	    // A null prefix becomes empty, and a non-empty prefix gets a trailing underscore. For
	    // example, attacker yields keys like attacker_gold, while attacker_ is kept as is.
	    if (prefix == null) prefix = string.Empty;
        if (prefix.Length > 0 && !prefix.EndsWith("_")) prefix = prefix + "_";

        var dict = new Dictionary<string, object>();
        dict[prefix+"user_id"] = userID;
        dict[prefix+"fb_user_id"] = fbUserID;
        dict[prefix+"user_name"] = userName;
        dict[prefix+"gold"] = goldBalance;
        dict[prefix+"gems"] = gemsBalance;
        dict[prefix+"energy"] = energyBalance;
        dict[prefix+"spins"] = spinsBalance;
        dict[prefix+"creature_level"] = creatureLevel;
        dict[prefix+"creature_xp"] = creatureXP;
        // The health field is exported under the key defense_rating.
        dict[prefix+"defense_rating"] = health;
        dict[prefix+"pending_gift_balance"] = pendingGiftBalance;
        dict[prefix+"pending_gifts"] = pendingGifts;
        dict[prefix+"pending_level_up"] = pendingLevelUp;
        dict[prefix+"skill_points"] = skillPoints;
        dict[prefix+"unassigned_skill_points"] = UnassignedSkillPoints;
        dict[prefix+"tutorial_completed"] = tutorialCompleted;

        // Zone levels are written only for ZoneType values present on the current island.
        if (currIsland != null) {
            dict[prefix+"planet_name"] = currIsland.name.ToString();
            foreach (ZoneType zt in Enum.GetValues(typeof(ZoneType))) {
                if (currIsland.upgradeLevels.ContainsKey(zt))
                    dict[prefix + "upgrade_level_" + zt.ToString()] = currIsland.upgradeLevels[zt];
            }
        }

        // Every BuffType, AbilityType and UpgradeType value gets an entry, whether or not the
        // player has it.
        foreach (BuffType bt in Enum.GetValues(typeof(BuffType))) {
            dict[prefix + "buff_active_" + bt.ToString()] = HasActiveBuff(bt);
            dict[prefix + "buff_value_" + bt.ToString()] = GetBuffValue(bt);
        }

        foreach (AbilityType at in Enum.GetValues(typeof(AbilityType))) {
            dict[prefix + "ability_active_" + at.ToString()] = IsSpecialAbilityActive(at);
        }
   
        foreach (UpgradeType ut in Enum.GetValues(typeof(UpgradeType))) {
            dict[prefix + "upgrade_" + ut.ToString()] = CurrentUpgradeValue(ut);
        }

	    return dict;
	}
}

/// <summary>
/// Summary of what happened to the player between sessions, built from the eventsSinceLastSession
/// object; absent keys leave the defaults of 0 or null.
/// </summary>
public class EventsSinceLastSession {
	
	public int defendedSuccessfully = 0;
	
	public string goldStolenByUserName;
	public string goldStolenByUserId;
	public int goldStolen = 0;
	
	public EventsSinceLastSession(JSONObject json) {
		if(json.ContainsKey("defendedSuccessfully")) {
			defendedSuccessfully = (int)json.GetInt("defendedSuccessfully");
		}
		
		if(json.ContainsKey("goldStolen")) {
			goldStolen = (int)json.GetInt("goldStolen");
		}
		
		if(json.ContainsKey("goldStolenByUserName")) {
			goldStolenByUserName = json.GetString("goldStolenByUserName");
		}
		
		if(json.ContainsKey("goldStolenByUserId")) {
			goldStolenByUserId = json.GetString("goldStolenByUserId");
		}
	}
	
	/// <summary>
	/// True when at least one defense succeeded or a thief's name is known; goldStolen alone
	/// doesn't count.
	/// </summary>
	public bool hasEvents {
		get {
			return defendedSuccessfully > 0 || goldStolenByUserName != null;
		}
	}
}
