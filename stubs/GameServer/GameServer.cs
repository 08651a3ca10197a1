// The game server's plain stand-in for local play and tests. It holds the player and the other players of
// players.json in memory, answers the endpoints of src/NetworkAPIEndpoints.cs that NetworkManager calls,
// in the envelope {success, reason, serverTime, data:{userState, ...}}, and applies each request's direct
// effect on the player. initialize also answers the game config (config.json). Nothing is saved.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Web;

namespace GameServerStandIn {
	public class GameServer {
		// Server-side numbers the config lacks.
		const int ZoneUpgradeXp = 10, RaidWonXp = 8, RaidLostXp = 2;
		static readonly (string type, int amount)[] LevelUpRewards = { ("Gems", 2), ("Spins", 5) };
		static readonly (string type, int amount, int duration)[] GiftPrizes = {
			("Gold", 200, 0), ("Spins", 3, 0), ("Energy", 5, 0), ("Gems", 2, 0), ("XP", 5, 0),
			("DefenseRatingIncrement", 2, 0), ("XpMultiplierBuff", 2, 3600), ("AttackRatingIncrementBuff", 5, 3600)
		};
		static readonly string[] ZoneTypes = { "Attack", "Defense", "GoldProduction", "HQ" };

		public JsonObject Config;
		public JsonObject Player;
		public JsonArray Others;
		public Random Random = new Random();

		HttpListener listener;
		readonly HashSet<string> tokens = new HashSet<string>();
		readonly Dictionary<string, int> lastGiftTimes = new Dictionary<string, int>();
		System.Collections.Specialized.NameValueCollection form;
		string raidTargetId, revengeTargetId;
		int revengeGold;

		public GameServer(string dataDir = null) {
			dataDir = dataDir ?? AppContext.BaseDirectory;
			Config = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "config.json"))).AsObject();
			JsonNode players = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "players.json")));
			Player = players["player"].AsObject();
			Others = players["others"].AsArray();
		}

		public void Start(int port) {
			// Any host: the game's requests come through the proxy setting, in proxy form (Host: game-server.example).
			HttpListener l = listener = new HttpListener();
			l.Prefixes.Add("http://+:" + port + "/");
			l.Start();
			new Thread(() => {
				while (l.IsListening) {
					try {
						Serve(l.GetContext());
					} catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException) {
					}
				}
			}) { IsBackground = true }.Start();
		}

		public void Stop() {
			listener.Close();
		}

		static int Now => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

		void Serve(HttpListenerContext context) {
			string endpoint = context.Request.Url.AbsolutePath.Trim('/');
			JsonObject data = new JsonObject();
			JsonObject reply = new JsonObject { ["success"] = true };
			try {
				lock (this) {
					form = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
					if (endpoint != "initialize") {
						Require(tokens.Contains(F("userToken")), "session_invalid");
						Require(F("configHash") == (string)Config["configHash"], "game_config_changed");
					}
					Refill("spins");
					Refill("pachinkoTokens");
					Answer(endpoint, data);
					data["userState"] = Player.DeepClone();
				}
			} catch (Exception e) {
				if (!(e is Refusal)) {
					Console.Error.WriteLine(endpoint + ": " + e);
				}
				reply["success"] = false;
				reply["reason"] = e.Message;
			}
			reply["serverTime"] = Now;
			reply["data"] = data;
			byte[] body = Encoding.UTF8.GetBytes(reply.ToJsonString());
			context.Response.ContentType = "application/json";
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}

		void Answer(string endpoint, JsonObject data) {
			switch (endpoint) {
			case "initialize": {
				string token = Guid.NewGuid().ToString("N");
				tokens.Add(token);
				data["userToken"] = token;
				data["config"] = Config.DeepClone();
			} break;
			case "ping":
				break;
			case "initiate_zone_upgrade": {
				string zone = F("zone");
				JsonNode zoneConfig = IslandConfig["zones"][zone];
				Require(zoneConfig != null, "unknown_zone");
				Require(Player["pendingZoneUpgrade"] == null, "zone_upgrade_pending");
				int next = Int(Island["zones"][zone]) + 1;
				Require(next < zoneConfig["levelPrices"].AsArray().Count, "zone_maxed_out");
				Pay("goldBalance", Int(zoneConfig["levelPrices"][next]), "not_enough_gold");
				int duration = Int(zoneConfig["levelBuildDurations"][next]);
				Player["pendingZoneUpgrade"] = new JsonObject { ["endTime"] = Now + duration, ["totalDuration"] = duration, ["zoneName"] = zone };
			} break;
			case "complete_zone_upgrade": {
				JsonNode pending = Player["pendingZoneUpgrade"];
				Require(pending != null, "no_zone_upgrade_pending");
				int timeLeft = Int(pending["endTime"]) - Now;
				if (F("hurryUp") == "true" && timeLeft > 0) {
					Pay("gemsBalance", Math.Max(1, (int)Math.Ceiling(timeLeft / Num(Config["gemToSecondsConversionRate"]))), "not_enough_gems");
				} else {
					Require(timeLeft <= 0, "zone_upgrade_not_finished");
				}
				string zone = (string)pending["zoneName"];
				Island["zones"][zone] = Int(Island["zones"][zone]) + 1;
				Player.Remove("pendingZoneUpgrade");
				Add("pendingGifts", 1);
				data["xpEarned"] = ZoneUpgradeXp;
				data["creatureLeveledUp"] = AddXp(ZoneUpgradeXp);
			} break;
			case "targets/fetch":
				data["targets"] = Targets(null);
				break;
			case "targets/discard":
				Pay("energyBalance", Int(Config["discardEnergyCost"]), "not_enough_energy");
				data["targets"] = Targets(F("targetUserID"));
				break;
			case "targets/initiate_attack": {
				JsonNode target = Other(F("targetUserID"));
				Pay("energyBalance", Int(Config["attackEnergyCost"]), "not_enough_energy");
				raidTargetId = F("targetUserID");
				data["targetUser"] = target.DeepClone();
			} break;
			case "targets/complete_attack": {
				// The caller reads these keys whether or not the request succeeds.
				data["goldCollected"] = 0;
				data["xpEarned"] = 0;
				data["creatureLeveledUp"] = false;
				Require(raidTargetId != null, "no_raid_in_progress");
				JsonNode target = Other(raidTargetId);
				raidTargetId = null;
				bool won = F("attackSucceeded") == "true";
				int gold = won ? (int)Math.Round(Int(target["goldBalance"]) * (1 + UpgradeValue("StealBonus") + BuffValue("StealBonus"))) : 0;
				double xpMultiplier = BuffValue("XpMultiplier");
				int xp = (int)Math.Round((won ? RaidWonXp : RaidLostXp) * (xpMultiplier > 0 ? xpMultiplier : 1));
				Add("goldBalance", gold);
				Player["health"] = Math.Max(Int(Player["health"]), IntField("attackResult"));
				JsonNode extraHit = Obj("specialAbilitiesStatus")["ExtraHit"];
				if (extraHit != null && Int(extraHit["usesLeft"]) > 0) {
					extraHit["usesLeft"] = Int(extraHit["usesLeft"]) - 1;
				}
				if (won) {
					// A won raid ends the raid tutorial (while it lasts, a lost raid is retried on the same target).
					Player["completedTutorial"] = true;
					Count("RaidsWon");
				}
				data["goldCollected"] = gold;
				data["xpEarned"] = xp;
				data["creatureLeveledUp"] = AddXp(xp);
			} break;
			case "targets/initiate_revenge": {
				JsonNode target = Other(F("targetUserID"));
				revengeTargetId = F("targetUserID");
				revengeGold = Int(Player["eventsSinceLastSession"]?["goldStolen"]);
				Player.Remove("eventsSinceLastSession");
				Count("RevengeSpent");
				data["targetUser"] = target.DeepClone();
			} break;
			case "targets/complete_revenge":
				data["goldWon"] = 0;
				Require(revengeTargetId != null && revengeTargetId == F("targetUserID"), "no_revenge_in_progress");
				// A miss leaves the revenge open: the client's tutorial round reports every try.
				if (F("revengeSucceeded") == "true") {
					revengeTargetId = null;
					Add("goldBalance", revengeGold);
					data["goldWon"] = revengeGold;
				}
				break;
			case "open_gift":
				Pay("pendingGifts", 1, "no_pending_gifts");
				data["creatureLeveledUp"] = OpenGift(data);
				break;
			case "spin_roulette": {
				Pay("spinsBalance", 1, "not_enough_spins");
				JsonArray prizes = Config["roulettePrizes"].AsArray();
				int index = Random.Next(prizes.Count);
				string type = (string)prizes[index]["prizeType"];
				int amount = Int(prizes[index]["prizeAmount"]);
				if (type == "Gold") {
					amount = (int)Math.Floor(amount * (UpgradeValue("RouletteMultiplier") + BuffValue("RouletteMultiplier")));
				}
				Count("SpinsSpun");
				data["prize"] = new JsonObject { ["prizeIndex"] = index, ["prizeType"] = type, ["prizeAmount"] = amount };
				data["creatureLeveledUp"] = type == "Gift" ? OpenGift(data) : Give(type, amount);
			} break;
			case "buy_resources": {
				int gold = Math.Max(0, IntField("missingGold")), energy = Math.Max(0, IntField("missingEnergy"));
				JsonNode rates = IslandConfig["gemConversionRates"];
				Pay("gemsBalance", (int)Math.Ceiling(Num(rates["Gold"]) * gold + Num(rates["Energy"]) * energy), "not_enough_gems");
				Add("goldBalance", gold);
				Add("energyBalance", energy);
			} break;
			case "buy_gems":
				Buy(F("gemPackID"), "GemPack", "gemsBalance");
				break;
			case "buy_spins":
				Buy(F("spinsPackID"), "SpinsPack", "spinsBalance");
				break;
			case "facebook/connect": {
				// The Facebook stand-in's access token is "token-<fb user id>".
				string token = F("fbAccessToken");
				Require(token.StartsWith("token-") && token.Length > 6, "facebook_token_invalid");
				bool firstConnect = Player["fbUserID"] == null;
				Player["fbUserID"] = token.Substring(6);
				if (firstConnect) {
					Add("gemsBalance", Int(Config["fbConnectGemReward"]));
				}
				data["gemsGiven"] = firstConnect;
			} break;
			case "move_to_next_island": {
				JsonArray order = Config["islandOrder"].AsArray(), planets = Player["planets"].AsArray();
				bool complete = Int(Player["pendingGifts"]) == 0 && IslandConfig["zones"].AsObject().All(z => Int(Island["zones"][z.Key]) + 1 >= z.Value["levelPrices"].AsArray().Count);
				Require(complete, "island_incomplete");
				Require(planets.Count < order.Count, "last_island_completed");
				JsonObject zones = new JsonObject();
				foreach (string zone in ZoneTypes) {
					zones[zone] = 0;
				}
				planets.Add(new JsonObject { ["name"] = (string)order[planets.Count], ["zones"] = zones });
				Add("gemsBalance", Int(Config["islandCompleteGemReward"]));
				Add("spinsBalance", Int(Config["islandCompleteSpinsReward"]));
			} break;
			case "get_friends_leaderboard": {
				string[] fbIds = F("fbFriendIds").Split(',');
				JsonArray friends = new JsonArray();
				foreach (JsonNode other in Others.Where(o => fbIds.Contains((string)o["fbUserID"]))) {
					JsonNode friend = other.DeepClone();
					if (lastGiftTimes.TryGetValue((string)other["id"], out int time)) {
						friend["lastGiftTimestamp"] = time;
					}
					friends.Add(friend);
				}
				data["friends"] = friends;
			} break;
			case "activate_special_ability": {
				string name = F("abilityName");
				JsonNode ability = Config["specialAbilities"][name];
				Require(ability != null, "unknown_ability");
				Require(Int(Player["creatureLevel"]) >= Int(ability["minLevel"]), "special_ability_locked");
				JsonObject statuses = Obj("specialAbilitiesStatus");
				Require(statuses[name] == null || Int(statuses[name]["cooldownEndTime"]) <= Now, "special_ability_on_cooldown");
				int duration = Int(ability["duration"]);
				statuses[name] = new JsonObject { ["deactivateTime"] = Now + duration, ["cooldownEndTime"] = Now + duration + Int(ability["cooldown"]), ["usesLeft"] = Int(ability["uses"]) };
			} break;
			case "assign_skill_point": {
				string type = F("upgradeType");
				JsonNode values = Config["upgrades"][type]?["values"];
				Require(values != null, "unknown_upgrade");
				JsonObject levels = Obj("upgradeLevels");
				Require(Int(Player["skillPoints"]) > levels.Sum(l => Int(l.Value)), "no_skill_points");
				Require(Int(levels[type]) < values.AsArray().Count - 1, "upgrade_maxed_out");
				levels[type] = Int(levels[type]) + 1;
			} break;
			case "claim_level_up": {
				// The caller reads rewards whether or not the request succeeds.
				JsonObject rewards = new JsonObject();
				data["rewards"] = rewards;
				Require(Player["pendingLevelUp"]?.GetValue<bool>() == true, "no_level_up_pending");
				Add("creatureLevel", 1);
				Add("skillPoints", 1);
				foreach ((string type, int amount) in LevelUpRewards) {
					Give(type, amount);
					rewards[type] = amount;
				}
				Player["pendingLevelUp"] = LevelUpReached();
			} break;
			case "set_user_name":
				Require(F("userName") != "", "invalid_user_name");
				Player["userName"] = F("userName");
				break;
			case "send_spins_gift": {
				string friendId = F("friendID");
				Other(friendId);
				Require(!lastGiftTimes.TryGetValue(friendId, out int time) || Now - time >= Int(Config["friendSpinsGiftCooldown"]), "spins_gift_on_cooldown");
				lastGiftTimes[friendId] = Now;
			} break;
			case "claim_spins_gift": {
				JsonNode message = Player["inboxMessages"]?.AsArray().FirstOrDefault(m => (string)m["messageType"] == "spinsGiftReceivedMessage" && (string)m["id"] == F("inboxMessageID"));
				Require(message != null, "message_not_found");
				Require(message["collected"]?.GetValue<bool>() != true, "spins_gift_already_collected");
				message["collected"] = true;
				Add("spinsBalance", Int(Config["friendSpinsGiftAmount"]));
			} break;
			case "collect_achievement_reward": {
				string id = F("achievementId");
				JsonNode achievement = Config["achievements"].AsArray().FirstOrDefault(a => (string)a["id"] == id);
				Require(achievement != null, "unknown_achievement");
				JsonArray collected = (JsonArray)(Player["collectedAchievements"] ??= new JsonArray());
				Require(!collected.Any(c => (string)c == id), "achievement_already_collected");
				Require(Holds(achievement["completionCondition"]), "achievement_incomplete");
				collected.Add(id);
				Give((string)achievement["prize"]["prizeType"], Int(achievement["prize"]["prizeAmount"]));
			} break;
			case "initiate_pachinko_game":
				if (F("buyWithGems") == "true") {
					Pay("gemsBalance", Int(Config["pachinkoTokenGemCost"]), "not_enough_gems");
					Add("pachinkoTokensBalance", 1);
				}
				Require(Int(Player["pachinkoTokensBalance"]) > 0, "not_enough_pachinko_tokens");
				break;
			case "complete_pachinko_game":
				Pay("pachinkoTokensBalance", 1, "not_enough_pachinko_tokens");
				Add("gemsBalance", Math.Max(0, IntField("score")));
				break;
			case "wear_suit":
				Require(Obj("creatureSuits")[F("suitName")] != null, "suit_not_owned");
				Player["creatureSuitActive"] = F("suitName");
				break;
			case "buy_suit": {
				string name = F("suitName");
				JsonNode suit = Config["creature"]["suits"][name];
				Require(suit != null, "unknown_suit");
				Require(Obj("creatureSuits")[name] == null, "suit_already_owned");
				Require(Int(Player["creatureLevel"]) >= Int(suit["minCreatureLevel"]), "creature_level_too_low");
				Pay("gemsBalance", Int(suit["gemPrice"]), "not_enough_gems");
				Obj("creatureSuits")[name] = new JsonObject { ["parts"] = new JsonObject { ["Body"] = 1, ["Hands"] = 1, ["Head"] = 1, ["Legs"] = 1 } };
			} break;
			case "heal_creature":
				Pay("energyBalance", Int(Player["creatureWoundCount"]) * Int(Config["creature"]["healEnergyCost"]), "not_enough_energy");
				Player["creatureWoundCount"] = 0;
				break;
			case "collect_session_start_gem_reward": {
				JsonNode events = Player["eventsSinceLastSession"];
				Require(events != null, "no_session_events");
				Add("gemsBalance", Int(events["defendedSuccessfully"]));
				Player.Remove("eventsSinceLastSession");
			} break;
			case "discard_events_since_last_session":
				Player.Remove("eventsSinceLastSession");
				break;
			default:
				throw new Refusal("unknown_endpoint");
			}
		}

		// A gift's prize from the prize table, given to the player and answered as data.gift; true on a level-up.
		bool OpenGift(JsonObject data) {
			(string type, int amount, int duration) = GiftPrizes[Random.Next(GiftPrizes.Length)];
			data["gift"] = new JsonObject { ["prizeType"] = type, ["prizeAmount"] = amount, ["prizeDuration"] = duration, ["prizeUses"] = 0 };
			return Give(type, amount, duration);
		}

		// Gives a prize (a resource, XP, defense or a buff); true when the XP brings a level-up.
		bool Give(string type, double amount, int duration = 0) {
			switch (type) {
			case "Gold":
			case "Energy":
			case "Gems":
			case "Spins":
				Add(type.ToLowerInvariant() + "Balance", (int)amount);
				return false;
			case "XP":
				return AddXp((int)amount);
			case "DefenseRatingIncrement":
				Add("health", (int)amount);
				return false;
			default:
				Obj("buffs")[type.Replace("Buff", "")] = new JsonObject { ["expiryTime"] = Now + duration, ["duration"] = duration, ["value"] = amount, ["usesLeft"] = 0 };
				return false;
			}
		}

		bool AddXp(int xp) {
			Add("creatureXP", xp);
			bool leveledUp = Player["pendingLevelUp"]?.GetValue<bool>() != true && LevelUpReached();
			if (leveledUp) {
				Player["pendingLevelUp"] = true;
			}
			return leveledUp;
		}

		// levelThresholds[i] is the XP that reaches level i + 1.
		bool LevelUpReached() {
			JsonArray thresholds = Config["creature"]["levelThresholds"].AsArray();
			int level = Int(Player["creatureLevel"]);
			return level < thresholds.Count && Int(Player["creatureXP"]) >= Int(thresholds[level]);
		}

		// Time refills as the game shows them: amount every interval while below max, the clock starting when below max.
		void Refill(string name) {
			string balance = name + "Balance", time = name + "RefillTime";
			int max = Int(Config[name + "Max"]), interval = Int(Config[name + "RefillInterval"]);
			if (Int(Player[time]) == 0 || Int(Player[balance]) >= max) {
				Player[time] = Now + interval;
			}
			while (Int(Player[time]) <= Now && Int(Player[balance]) < max) {
				Add(time, interval);
				Add(balance, Int(Config[name + "RefillAmount"]));
			}
		}

		bool Holds(JsonNode condition) {
			string name = (string)condition["operandName"];
			int value = Int(condition["value"]);
			int operand = (string)condition["operandType"] switch {
				"Counter" => Int(Obj("achievementCounters")[name]),
				"ZoneLevel" => Int(Player["planets"].AsArray().FirstOrDefault(p => (string)p["name"] == name.Split('/')[0])?["zones"][name.Split('/')[1]]),
				"UserStat" => Int(Player[name]),
				_ => 0
			};
			return (string)condition["operator"] switch {
				">" => operand > value, ">=" => operand >= value, "==" => operand == value, "<=" => operand <= value, "<" => operand < value, _ => false
			};
		}

		void Buy(string productId, string productType, string balance) {
			JsonNode item = Config["storeItems"].AsObject().Select(p => p.Value).FirstOrDefault(i => (string)i["productId"] == productId && (string)i["productType"] == productType);
			Require(item != null, "unknown_product");
			Add(balance, Int(item["amount"]));
		}

		JsonArray Targets(string exceptId) {
			return new JsonArray(Others.Where(o => (string)o["id"] != exceptId).Select(o => o.DeepClone()).ToArray());
		}

		JsonNode Other(string id) {
			JsonNode other = Others.FirstOrDefault(o => (string)o["id"] == id);
			Require(other != null, "target_not_found");
			return other;
		}

		JsonObject Island => Player["planets"].AsArray().Last().AsObject();
		JsonNode IslandConfig => Config["islands"][(string)Island["name"]];

		double UpgradeValue(string type) {
			return Num(Config["upgrades"][type]["values"][Int(Obj("upgradeLevels")[type])]["value"]);
		}

		double BuffValue(string type) {
			JsonNode buff = Obj("buffs")[type];
			return buff != null && (Int(buff["usesLeft"]) > 0 || Int(buff["expiryTime"]) > Now) ? Num(buff["value"]) : 0;
		}

		JsonObject Obj(string key) {
			return (Player[key] ??= new JsonObject()).AsObject();
		}

		void Count(string counter) {
			Obj("achievementCounters")[counter] = Int(Obj("achievementCounters")[counter]) + 1;
		}

		void Add(string key, int amount) {
			Player[key] = Int(Player[key]) + amount;
		}

		void Pay(string key, int cost, string reason) {
			Require(Int(Player[key]) >= cost, reason);
			Add(key, -cost);
		}

		string F(string field) {
			return form[field] ?? "";
		}

		int IntField(string field) {
			return int.TryParse(F(field), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : 0;
		}

		static double Num(JsonNode node) {
			return node == null ? 0 : double.Parse(node.ToJsonString(), CultureInfo.InvariantCulture);
		}

		static int Int(JsonNode node) {
			return (int)Num(node);
		}

		static void Require(bool condition, string reason) {
			if (!condition) {
				throw new Refusal(reason);
			}
		}

		class Refusal : Exception {
			public Refusal(string reason) : base(reason) {
			}
		}
	}
}
