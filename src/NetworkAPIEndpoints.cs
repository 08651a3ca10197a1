/// <summary>
/// Holds the relative endpoint paths used to address server calls, one read-only static string per
/// call. Most are flat snake_case names, while attack target calls share a "targets/" prefix and
/// the Facebook connect call uses a "facebook/" prefix. Because they are static readonly fields
/// rather than constants, their values are read at run time instead of being copied into callers.
/// </summary>
public class NetworkAPIEndpoints
{
    public static readonly string INITIALIZE = "initialize";
    public static readonly string PING = "ping";
    public static readonly string INITIATE_ZONE_UPGRADE = "initiate_zone_upgrade";
    public static readonly string COMPLETE_ZONE_UPGRADE = "complete_zone_upgrade";
    public static readonly string HURRY_ZONE_UPGRADE = "hurry_zone_upgrade";

    /// <summary>
    /// Attack target calls are grouped under the "targets/" path, from fetching targets to raids,
    /// discards, boosts and revenge.
    /// </summary>
    public static readonly string FETCH_ATTACK_TARGETS = "targets/fetch";

    /// <summary>
    /// Raids and revenges each use an initiate path followed by a matching complete path.
    /// </summary>
    public static readonly string INITIATE_RAID = "targets/initiate_attack";
    public static readonly string COMPLETE_RAID = "targets/complete_attack";
    public static readonly string DISCARD_TARGET = "targets/discard";
    public static readonly string BOOST_TARGET = "targets/boost";
    public static readonly string INITIATE_REVENGE = "targets/initiate_revenge";
    public static readonly string COMPLETE_REVENGE = "targets/complete_revenge";

    public static readonly string OPEN_GIFT = "open_gift";
    public static readonly string SPIN_ROULETTE = "spin_roulette";

    public static readonly string BUY_RESOURCES = "buy_resources";
    public static readonly string BUY_GEMS = "buy_gems";
    public static readonly string BUY_SPINS = "buy_spins";

    public static readonly string FB_CONNECT = "facebook/connect";
	public static readonly string MOVE_TO_NEXT_ISLAND = "move_to_next_island";
    public static readonly string GET_FRIENDS_LEADERBOARD = "get_friends_leaderboard";
    public static readonly string DISCARD_PENDING_MESSAGE = "discard_pending_message";
    public static readonly string ACTIVATE_SPECIAL_ABILITY = "activate_special_ability";
    public static readonly string ASSIGN_SKILL_POINT = "assign_skill_point";
    public static readonly string CLAIM_LEVEL_UP = "claim_level_up";
    public static readonly string SET_USER_NAME = "set_user_name";
    public static readonly string SEND_SPINS_GIFT = "send_spins_gift";
    public static readonly string CLAIM_SPINS_GIFT = "claim_spins_gift";

    public static readonly string COLLECT_ACHIEVEMENT_REWARD = "collect_achievement_reward";

    /// <summary>
    /// Pachinko games likewise use an initiate path followed by a complete path.
    /// </summary>
    public static readonly string INITIATE_PACHINKO_GAME = "initiate_pachinko_game";
    public static readonly string COMPLETE_PACHINKO_GAME = "complete_pachinko_game";

    public static readonly string WEAR_SUIT = "wear_suit";
    public static readonly string BUY_SUIT = "buy_suit";

    public static readonly string HEAL_CREATURE = "heal_creature";
    public static readonly string COLLECT_SESSION_START_GEM_REWARD = "collect_session_start_gem_reward";

    public static readonly string DISCARD_EVENTS_SINCE_LAST_SESSION = "discard_events_since_last_session";
}
