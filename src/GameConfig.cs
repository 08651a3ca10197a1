/*
 * Holds the game's whole configuration as one lazily created shared object, filled once by Init
 * from a single JSON object. Init copies flat numbers first, then builds typed dictionaries and
 * lists for store items, islands, achievements, strings, creature data, abilities, upgrades, the
 * attack bar and pachinko layouts. Other classes read these fields directly, for example
 * IAPManager uses the store item keys and PendingZoneUpgrade uses the gem conversion rate.
 * isInitialized becomes true only after every step of Init has finished.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;
using System;

public class GameConfig
{
    public static float clientVersion = 0.956f;

    private static GameConfig instance;

    public List<string> islandOrder;
    public Dictionary<IslandName, IslandConfig> islands;
    public Dictionary<string, string> strings;

    public Dictionary<string, AchievementConfig> achievementConfigs;
    public Dictionary<AbilityType, AbilityConfig> abilityConfigs;
    public Dictionary<UpgradeType, UpgradeConfig> upgradeConfigs;
    public Dictionary<CreatureSuitName, CreatureSuitConfig> creatureSuits;

    public JSONObject onboardingJson;

    public int minWardrobeLevel = 3;
    public bool isInitialized = false;

    //costs and intervals
    public int spinsRefillInterval;
    public int spinsRefillAmount;
    public int spinsMax;
    public int revengeRefillInterval;
    public int revengeRefillAmount;
    public int revengeMax;
    public int revengeGoldReward;
    public int energyMax;
    public int attackEnergyCost;
    public string configHash;
    public int discardEnergyCost;
    public int serverPingInterval;
    public int serverConnectionTimout;
    public int serverConnectionSpinnerThreshold;
    public int fbConnectGemReward;
    public JSONArray roulettePrizes;
    public int friendSpinsGiftAmount;
    public int friendSpinsGiftCooldown;
    public float gemToSecondsConversionRate;

    public int pachinkoTokenGemCost;
    public int pachinkoTokensMax;
    public int pachinkoTokensRefillInterval;
    public int pachinkoTokensRefillAmount;

    public int islandCompleteGemReward;
    public int islandCompleteSpinsReward;

    public Dictionary<string, StoreItemConfig> storeItems;

    public int[] levelThresholds;

    public int creatureHealEnergyCost;

    public static GameConfig Instance 
    { 
        get { 
            // Creates the shared object on first access with isInitialized false; its fields stay
            // unset until Init runs.
            if (instance == null) {
                instance = new GameConfig();
                instance.isInitialized = false;
            }

            return instance; 
        }
    }

    /// <summary>
    /// Any lookup or enum parse that throws stops Init partway, leaving isInitialized false and
    /// some fields still unfilled.
    /// </summary>
    public void Init(JSONObject json) {
        Debug.Log(json);

        configHash = json.GetString("configHash");
        spinsRefillInterval = json.GetInt("spinsRefillInterval");
        spinsRefillAmount = json.GetInt("spinsRefillAmount");
        spinsMax = json.GetInt("spinsMax");
        revengeRefillInterval = json.GetInt("revengeRefillInterval");
        revengeRefillAmount = json.GetInt("revengeRefillAmount");
        revengeMax = json.GetInt("revengeMax");
        revengeGoldReward = json.GetInt("revengeGoldReward");
        energyMax = json.GetInt("energyMax");
        attackEnergyCost = json.GetInt("attackEnergyCost");
        serverPingInterval = json.GetInt("serverPingInterval");
        serverConnectionTimout = json.GetInt("serverConnectionTimout");
        serverConnectionSpinnerThreshold = json.GetInt("serverConnectionSpinnerThreshold");
        fbConnectGemReward = json.GetInt("fbConnectGemReward");
        discardEnergyCost = json.GetInt("discardEnergyCost");
        friendSpinsGiftAmount = json.GetInt("friendSpinsGiftAmount");
        roulettePrizes = json.GetArray("roulettePrizes");
        friendSpinsGiftCooldown = json.GetInt("friendSpinsGiftCooldown");
        islandCompleteGemReward = json.GetInt("islandCompleteGemReward");
        islandCompleteSpinsReward = json.GetInt("islandCompleteSpinsReward");
        gemToSecondsConversionRate = json.GetFloat("gemToSecondsConversionRate");

        pachinkoTokenGemCost = json.GetInt("pachinkoTokenGemCost");
        pachinkoTokensMax = json.GetInt("pachinkoTokensMax");
        pachinkoTokensRefillAmount = json.GetInt("pachinkoTokensRefillAmount");
        pachinkoTokensRefillInterval = json.GetInt("pachinkoTokensRefillInterval");

        storeItems = new Dictionary<string, StoreItemConfig>();
        
        var storeItemsJson = json.GetObject("storeItems");
        // Items are keyed by their productId, not by the JSON key, so two entries with the same
        // productId leave only the later one.
        foreach (KeyValuePair<string, JSONValue> entry in storeItemsJson) {
            JSONObject entryObj = entry.Value.Obj;

            var itemConfig = new StoreItemConfig();
            itemConfig.productId = entryObj.GetString("productId");
            // Enum.Parse throws when the string names no ProductType member.
            itemConfig.productType = (ProductType)System.Enum.Parse(typeof(ProductType), entryObj.GetString("productType"));
            itemConfig.title = entryObj.GetString("title");
            itemConfig.amount = entryObj.GetInt("amount");

            // badgeText is optional; without it the field stays null.
            if (entryObj.ContainsKey("badgeText")) {
                itemConfig.badgeText = entryObj.GetString("badgeText");
            }

            storeItems[itemConfig.productId] = itemConfig;
        }

        // Island order is kept as raw strings, while the islands dictionary below is keyed by the
        // IslandName enum.
        islandOrder = new List<string>();

        var islandOrderArray = json.GetArray("islandOrder");   
        foreach (JSONValue islandText in islandOrderArray) {
            islandOrder.Add(islandText.Str);
        }

        var islandsJson = json.GetObject("islands");   
        islands = new Dictionary<IslandName, IslandConfig>();

        // Walks the enum rather than the JSON keys, so enum members missing from the JSON are
        // skipped and JSON keys with no enum member are ignored.
        foreach (var name in (IslandName[])System.Enum.GetValues(typeof(IslandName))) {
            if (islandsJson.ContainsKey(name.ToString())) {
                var planetObj = islandsJson.GetObject(name.ToString());
                islands[name] = new IslandConfig(name, planetObj);
            }
        }

        achievementConfigs = new Dictionary<string, AchievementConfig>();

        var achievementsJson = json.GetArray("achievements");
        foreach (var achvJsonValue in achievementsJson)
        {
            var achvJson = achvJsonValue.Obj;
            var newAchievementConfig = new AchievementConfig(achvJson);
            achievementConfigs[newAchievementConfig.id] = newAchievementConfig;
        }

        var stringsJson = json.GetObject("strings");
        strings = new Dictionary<string, string>();

        foreach (KeyValuePair<string, JSONValue> pair in stringsJson)
        {
            // Add throws if a key is already present; the dictionary is new, so that happens only
            // if the JSON yields a key twice.
            strings.Add(pair.Key, pair.Value.Str);
        }

        var levelThresholdsArray = json.GetObject("creature").GetArray("levelThresholds");
        levelThresholds = levelThresholdsArray.ToIntArray();

        creatureHealEnergyCost = json.GetObject("creature").GetInt("healEnergyCost");

        creatureSuits = new Dictionary<CreatureSuitName, CreatureSuitConfig>();

        var suitsJson = json.GetObject("creature").GetObject("suits");
        // Unlike islands, this loop walks the JSON keys, so any key that is not a CreatureSuitName
        // member makes Enum.Parse throw.
        foreach (KeyValuePair<string, JSONValue> pair in suitsJson)
        {
            CreatureSuitName suitName = (CreatureSuitName)System.Enum.Parse(typeof(CreatureSuitName), pair.Key.ToString());
            creatureSuits[suitName] = new CreatureSuitConfig(suitName, pair.Value.Obj);
        }

        abilityConfigs = new Dictionary<AbilityType, AbilityConfig>();

        var abilsJson = json.GetObject("specialAbilities");
        // Each JSON key must name an AbilityType member, or Enum.Parse throws.
        foreach (KeyValuePair<string, JSONValue> pair in abilsJson)
        {
            AbilityType abilityType = (AbilityType)System.Enum.Parse(typeof(AbilityType), pair.Key.ToString());
            abilityConfigs[abilityType] = new AbilityConfig(pair.Value.Obj);
        }

        var upgradesJson = json.GetObject("upgrades");
        upgradeConfigs = new Dictionary<UpgradeType, UpgradeConfig>();

        // Each key must name an UpgradeType member; the values array of each entry becomes that
        // upgrade's level list.
        foreach (KeyValuePair<string, JSONValue> pair in upgradesJson)
        {
            var upgradeType = (UpgradeType)System.Enum.Parse(typeof(UpgradeType), pair.Key.ToString());
            upgradeConfigs[upgradeType] = new UpgradeConfig(pair.Value.Obj);
        }

        onboardingJson = json.GetObject("onboarding");

        attackBarConfig = new AttackBarConfig();
        var attackBarJson = json.GetObject("attackBar");
        attackBarConfig.velocity = attackBarJson.GetFloat("velocity");
        attackBarConfig.stopDuration = attackBarJson.GetFloat("stopDuration");

        foreach (JSONValue slotJson in attackBarJson.GetArray("slots"))
        {
            var slotConfig = new AttackBarSlotConfig();
            slotConfig.length = slotJson.Obj.GetFloat("length");
            slotConfig.damage = slotJson.Obj.GetInt("damage");
            var rgba = slotJson.Obj.GetArray("color");

            // Channels are given as 0 to 255 integers and scaled to Unity's 0 to 1 range, e.g.
            // [255, 128, 0] gives (1, 0.502, 0); only three entries are read, so alpha stays at 1.
            slotConfig.color = new Color(rgba[0].Int / 255f, rgba[1].Int / 255f, rgba[2].Int / 255f);
            attackBarConfig.slots.Add(slotConfig);
        }

        pachinkoLayouts = new List<PachinkoLayout>();

        // Layouts are read from the "Pachinko" object, keeping the order of its "layouts" array.
        foreach (var layoutJson in json.GetObject("Pachinko").GetArray("layouts"))
        {
            var layout = new PachinkoLayout();
            layout.name = layoutJson.Obj.GetString("name");
            layout.targets = layoutJson.Obj.GetArray("targets").ToIntArray();
            pachinkoLayouts.Add(layout);
        }

        // Sets the flag on the shared Instance object, which is the object callers check.
        instance.isInitialized = true;
    }

    public List<PachinkoLayout> pachinkoLayouts;

    public AttackBarConfig attackBarConfig;

    /// <summary>
    /// level is a zero-based index into the upgrade's values, e.g. values [{value:1}, {value:1.5}]
    /// with level 1 returns 1.5; an unknown type or an index past the end throws.
    /// </summary>
    public float GetUpgradeValue(UpgradeType upgradeType, int level)
    {
        return upgradeConfigs[upgradeType].upgradeLevels[level].upgradeValue;
    }

    public readonly static string GOOGLEPLAY_IAP_KEY = @"GOOGLE_PLAY_PUBLIC_KEY_PLACEHOLDER";
}
