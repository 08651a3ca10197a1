/*
 * Sends the game's server calls as form-field POST requests and runs every reply through one
 * handler, which updates game and player state, starts a restart prompt for some failure reasons
 * and then calls the caller's callback. Each public request method builds its request with
 * CreateRequest and passes it to SendRequest. CreateRequest adds the identity, config hash and
 * client version fields and records a NetworkRequestInfo in the pending list. SendRequest records
 * the time of the last send. Each frame, Update checks the age of pending requests to show a
 * spinner or force a restart, and sends a ping after a quiet period. Asset downloads run as a
 * coroutine that can retry once from a backup root.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;
using BestHTTP;
using System.Text;
using System.Linq;

/// <summary>
/// Network manager handles requests to the game's server.
/// </summary>
public class NetworkManager : Singleton<NetworkManager> {
	private const string SERVER_URL = "http://game-server.example/";
	private const string BACKUP_ROOT_URL = "http://game-server-backup.example/";

	// Downloads that fail are tried once more from the backup root.
	public bool useBackupRootURL = false;

	/// <summary>
	/// Time of the most recent send or reset, in Time.realtimeSinceStartup seconds. Update compares
	/// it with the ping interval to decide when a heartbeat is due.
	/// </summary>
	private float lastRequestTimestamp;
	/// <summary>
	/// Every request except INITIALIZE is added here by CreateRequest. An entry is removed only
	/// when OnRequestFinished receives a response object, and Update uses the ages of the entries
	/// to detect a stalled connection.
	/// </summary>
	private List<NetworkRequestInfo> pendingRequests = new List<NetworkRequestInfo>();

	/// <summary>
	/// Starting the timer here makes the first heartbeat wait a full ping interval after the object
	/// wakes.
	/// </summary>
	void Awake(){
		// Reset the inactivity timer.
		lastRequestTimestamp = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Each frame takes at most one action, in priority order: restart on timeout, then spinner,
	/// then heartbeat. The whole check is skipped on the boot screen or while a reboot is pending.
	/// </summary>
	void Update(){
		if (Singleton<AppStateManager>.Instance.IsInBootScreen || Singleton<AppStateManager>.Instance.waitingForReboot){
			return;
		}

		// See if we haven't received a response from the server in a while.
		float maxPendingRequestDuration = 0;
		// Counts pings in list order, so the first ping met is left out of the age check and every
		// later ping counts. Example at time 20 with [ping@10, raid@12, ping@15]: the first ping
		// is skipped, the raid is 8 s old and the second ping 5 s, so the maximum is 8.
		int pingsSent = 0;
		foreach (NetworkRequestInfo pendingRequest in pendingRequests){
			if (pendingRequest.endPoint == NetworkAPIEndpoints.PING){
				pingsSent++;
			}

			// Pings are interleaved so we only use the last one.
			if (pendingRequest.endPoint != NetworkAPIEndpoints.PING || pingsSent > 1){
				maxPendingRequestDuration = Mathf.Max(maxPendingRequestDuration, Time.realtimeSinceStartup - pendingRequest.timestamp);
			}
		}

		// Each config value has a floor: 8 s for the restart, 4 s for the spinner and 5 s for the
		// ping interval. A configured timeout of 5 therefore acts as 8. Restart is tested first,
		// so an old enough request never just shows the spinner.
		if (maxPendingRequestDuration > Mathf.Max(GameConfig.Instance.serverConnectionTimout, 8)){
			// We've had no response for a while, restart the game.
			string pendingRequestsString = string.Empty;
			foreach (NetworkRequestInfo pendingRequest in pendingRequests){
				// Endpoint names are joined with no separator.
				pendingRequestsString += pendingRequest.endPoint;
			}
			GameOpsUtils.ReportEvent("connection_timeout", new object[]{"pending_requests", pendingRequestsString});

			// Clearing the list and resetting the timer stop the following frames from matching
			// this branch again or sending a ping while the prompt is shown.
			pendingRequests.Clear();
			lastRequestTimestamp = Time.realtimeSinceStartup;
			Singleton<AppStateManager>.Instance.WaitForReboot();
			ErrorMessage.Display("Connection error", "Whoops! Something seems to be wrong with your connection. The game will now restart.", "OK")
				.OnComplete(Singleton<AppStateManager>.Instance.Reboot);
		} else if (maxPendingRequestDuration > Mathf.Max(GameConfig.Instance.serverConnectionSpinnerThreshold, 4)){
			// If no response after a while, show spinner.
			UIManager.Instance.ShowModalSpinner();
		} else if (Time.realtimeSinceStartup - lastRequestTimestamp > Mathf.Max(GameConfig.Instance.serverPingInterval, 5)){
			// Fires after max(serverPingInterval, 5) seconds with no send. PingServer goes through
			// SendRequest, which resets the timer, so the next heartbeat waits a full interval
			// again.
			Debug.Log("Sending heartbeat to server");
			PingServer();
		}
	}
	
	/// <summary>
	/// Push token and device ID are left out when null or empty. INITIALIZE is never put in the
	/// pending list, so a slow reply cannot raise the spinner or restart. A transport failure on
	/// this request instead gets a synthetic CONNECTION_TIMEOUT response in OnRequestFinished.
	/// </summary>
	public void Initialize(string userName, string pushNotificationsToken, string deviceID, Action<NetworkResponse> callback){
		lastRequestTimestamp = Time.realtimeSinceStartup;

		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.INITIALIZE, callback);
		request.AddField("userName", userName);
		if (pushNotificationsToken != null && pushNotificationsToken != string.Empty){
			request.AddField("pushNotificationsToken", pushNotificationsToken);
		}
		if (deviceID != null && deviceID != string.Empty){
			request.AddField("deviceID", deviceID);
		}
		// Any runtime other than iPhone or Android, the editor included, reports "desktop".
		string platform = "desktop";
		if (Application.platform == RuntimePlatform.IPhonePlayer){
			platform = "ios";
		} else if (Application.platform == RuntimePlatform.Android){
			platform = "android";
		}
		request.AddField("platform", platform);
		
		SendRequest(request);
	}
	
	public void InitiateZoneUpgrade(ZoneType zoneToUpgrade, Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.INITIATE_ZONE_UPGRADE, callback);
		request.AddField("zone", zoneToUpgrade.ToString());
		SendRequest(request);
	}
	
	public void CompleteZoneUpgrade(Action<NetworkResponse> callback, bool hurryUp = false){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.COMPLETE_ZONE_UPGRADE, callback);
		// Boolean fields go as the lowercase strings "true" or "false", here and in the other
		// request methods.
		request.AddField("hurryUp", hurryUp ? "true" : "false");
		SendRequest(request);
	}
	
	public void FetchRaidTargets(Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.FETCH_ATTACK_TARGETS, callback);
		SendRequest (request);
	}
	
	public void OpenGift(Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.OPEN_GIFT, callback);
		SendRequest(request);
	}
	
	public void HealCreature(Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.HEAL_CREATURE, callback);
		SendRequest(request);
	}
	
	public void SendSpinsGiftToFriend(string friendID, Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.SEND_SPINS_GIFT, callback);
		request.AddField("friendID", friendID);
		SendRequest(request);
	}
	
	public void ClaimSpinsGift(string inboxMessageID, Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.CLAIM_SPINS_GIFT, callback);
		request.AddField("inboxMessageID", inboxMessageID);
		SendRequest(request);
	}
	
	public void GetFriendsLeaderboard(string fbFriendIds, Action<NetworkResponse> callback){
        HTTPRequest request = CreateRequest(NetworkAPIEndpoints.GET_FRIENDS_LEADERBOARD, callback);
		Utils.Log("fb friend ids", fbFriendIds);
		// An empty id list leaves the field off entirely.
		if (fbFriendIds != string.Empty){
			request.AddField("fbFriendIds", fbFriendIds);
		}
		SendRequest(request);
	}
	
	public void InitiateRaid(string targetUserID, bool isRetry, Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.INITIATE_RAID, callback);
		request.AddField("targetUserID", targetUserID);
		request.AddField("isRetry", isRetry ? "true" : "false");
		SendRequest (request);
	}
	
	public void DiscardTarget(string targetUserID, Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.DISCARD_TARGET, callback);
		request.AddField("targetUserID", targetUserID);
		SendRequest (request);
	}
	
	public void CompleteRaid(bool attackSucceeded, int attackResult, Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.COMPLETE_RAID, callback);
		request.AddField("attackSucceeded", attackSucceeded ? "true" : "false");
		// The raid result is sent as a decimal string.
		request.AddField("attackResult", attackResult.ToString());
		SendRequest(request);
	}

	/// <summary>
	/// buyWithGems comes after the callback so that callers can leave it out.
	/// </summary>
	public void InitiatePachinkoGame(Action<NetworkResponse> callback, bool buyWithGems = false){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.INITIATE_PACHINKO_GAME, callback);
        Debug.Log(buyWithGems);
		request.AddField("buyWithGems",buyWithGems?"true":"false");
		SendRequest(request);
	}
	
	public void CompletePachinkoGame(int score, Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.COMPLETE_PACHINKO_GAME, callback);
		request.AddField("score", score.ToString());
		SendRequest(request);
	}
	
	public void InitiateRevenge(string userId, string userName, Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.INITIATE_REVENGE, callback);
		request.AddField("targetUserID", userId);
		request.AddField("targetUserName", userName);
		SendRequest (request);
	}
	
	public void CompleteRevenge(string userId, string userName, bool revengeSucceeded, Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.COMPLETE_REVENGE, callback);
		request.AddField("targetUserID", userId);
		request.AddField("targetUserName", userName);
		request.AddField("revengeSucceeded", revengeSucceeded ? "true" : "false");
		SendRequest(request);
	}
	
	public void DiscardEventsSinceLastSession(Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.DISCARD_EVENTS_SINCE_LAST_SESSION, callback);
		SendRequest(request);
	}
	
	public void WearSuit(CreatureSuitName suitName, Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.WEAR_SUIT, callback);
		request.AddField("suitName", suitName.ToString());
		SendRequest(request);
	}
	
	public void BuySuit(CreatureSuitName suitName, Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.BUY_SUIT, callback);
		request.AddField("suitName", suitName.ToString());
		SendRequest(request);
	}
	
	void PingServer(){
		// No callback is given, so the reply still updates game and player state in
		// OnRequestFinished but no game code is called. The ping is tracked in the pending list
		// like any other request.
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.PING, null);
		SendRequest(request);
	}
	
	public void SpinRoulette(Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.SPIN_ROULETTE, callback);
		SendRequest(request);
	}
	
	public void BuyGems(string gemPackID, Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.BUY_GEMS, callback);
		request.AddField("gemPackID", gemPackID);
		SendRequest(request);
	}
	
	public void BuySpins(string spinsPackID, Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.BUY_SPINS, callback);
		request.AddField("spinsPackID", spinsPackID);
		SendRequest(request);
	}

	public void BuyResources(int goldAmount, int spinsAmount, int energyAmount, Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.BUY_RESOURCES, callback);
		// The three amounts are sent under "missing…" field names as decimal strings.
		request.AddField("missingGold", goldAmount.ToString());
		request.AddField("missingSpins", spinsAmount.ToString());
		request.AddField("missingEnergy", energyAmount.ToString());
		SendRequest(request);
	}
	
	public void MoveToNextWorld(Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.MOVE_TO_NEXT_ISLAND, callback);
		SendRequest(request);
	}
	
	public void FBConnect(string userAccessToken, Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.FB_CONNECT, callback);
		request.AddField("fbAccessToken", userAccessToken);
		SendRequest(request);
	}
	
	public void ClaimLevelUp(Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.CLAIM_LEVEL_UP, callback);
		SendRequest(request);
	}
	
	public void ActivateSpecialAbility(AbilityType ability, Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.ACTIVATE_SPECIAL_ABILITY, callback);
		request.AddField("abilityName", ability.ToString());
		SendRequest(request);
	}

	public void CollectAchievementReward(string achievementId, Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.COLLECT_ACHIEVEMENT_REWARD, callback);
		request.AddField("achievementId", achievementId);
		SendRequest(request);
	}

	public void AssignSkillPoint(UpgradeType upgradeType, Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.ASSIGN_SKILL_POINT, callback);
		request.AddField("upgradeType", upgradeType.ToString());
		SendRequest(request);
	}

	public void SetUserName(string userName, Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.SET_USER_NAME, callback);
		request.AddField("userName", userName);
		SendRequest(request);
	}

	public void CollectSessionStartGemReward(Action<NetworkResponse> callback){
		HTTPRequest request = CreateRequest(NetworkAPIEndpoints.COLLECT_SESSION_START_GEM_REWARD, callback);
		SendRequest(request);
	}

	/// <summary>
	/// Posts to SERVER_URL plus the endpoint, with OnRequestFinished as the handler. userID,
	/// configHash and userToken are added only when non-null, and clientVersion is always added. A
	/// request counts as pending from the time it is created, so each request built here must be
	/// sent; an unsent one would keep aging until Update forces a restart.
	/// </summary>
	private HTTPRequest CreateRequest(string endPoint, Action<NetworkResponse> callback){
		HTTPRequest request = new HTTPRequest(new Uri(SERVER_URL + endPoint), HTTPMethods.Post, OnRequestFinished);
		if (UserState.CurrentPlayer.userID != null){
			request.AddField("userID", UserState.CurrentPlayer.userID);
		}
		if (GameConfig.Instance.configHash != null){
			request.AddField("configHash", GameConfig.Instance.configHash);
		}
		if (UserState.CurrentPlayer.userToken != null){
			request.AddField("userToken", UserState.CurrentPlayer.userToken);
		}
		request.AddField("clientVersion", GameConfig.clientVersion.ToString());
		
		NetworkRequestInfo requestInfo = new NetworkRequestInfo(endPoint, Time.realtimeSinceStartup, callback);
		// The handler reads the endpoint, timestamp and callback back from Tag. The same object is
		// the key that OnRequestFinished removes from pendingRequests.
		request.Tag = requestInfo;
		if (endPoint != NetworkAPIEndpoints.INITIALIZE){
			pendingRequests.Add(requestInfo);
		}

		return request;
	}

	/// <summary>
	/// Casts Tag to NetworkRequestInfo, so only requests built by CreateRequest can be passed.
	/// Every send, pings included, postpones the next heartbeat.
	/// </summary>
	private void SendRequest(HTTPRequest request){
		Debug.Log("Sending request: " + ((NetworkRequestInfo)request.Tag).endPoint);
		lastRequestTimestamp = Time.realtimeSinceStartup;
		request.Send();
	}
	
	/// <summary>
	/// Takes one of two paths depending on whether an HTTP response object exists. With a response
	/// it clears pending entries, parses the JSON envelope, updates state, handles restart reasons
	/// and runs the callback. Without one it only reports INITIALIZE failures.
	/// </summary>
	public void OnRequestFinished(HTTPRequest request, HTTPResponse response){
		if (response != null){
			Debug.Log ("OnRequestFinished");
			if (UIManager.Instance != null){
				UIManager.Instance.HideModalSpinner();
			}

			NetworkRequestInfo info = (NetworkRequestInfo)request.Tag;
			// Removal is by object reference, so only this request's entry is taken out.
			pendingRequests.Remove(info);
			
			// If we get a ping response it is the last response from the server.
			if (info.endPoint == NetworkAPIEndpoints.PING){
				// A ping reply also clears every older ping. Example: pings created at 10 and 15;
				// the reply to the one at 15 removes both, while the reply to the one at 10
				// removes only itself.
				pendingRequests.RemoveAll(requestInfo => requestInfo.endPoint == NetworkAPIEndpoints.PING && requestInfo.timestamp < info.timestamp);
			}
		
			// Unparseable text is replaced with a failure envelope with reason
			// INVALID_JSON_RESPONSE, so the rest of the handler runs unchanged and the callback
			// sees a failure.
			JSONObject responseJson = JSONObject.Parse(response.DataAsText);
			if (responseJson == null){
				// Invalid JSON is bad, report and try to recover.
				Debug.LogError("Invalid Json resposne from server " + response.DataAsText);
				responseJson = new JSONObject();
				responseJson.Add("serverTime", 0);
				responseJson.Add("success", false);
				responseJson.Add("reason", NetworkRequestFailureReason.INVALID_JSON_RESPONSE);
			}
			NetworkResponse networkResponse = new NetworkResponse(responseJson);
			bool gameCallbackInterrupted = false;
			
			// Handle response
			GameState.Instance.UpdateWithNetworkResponse(networkResponse);
			// GameState has already taken the response, whether it succeeded or failed.
			if (networkResponse.IsSuccessful){
				// Updated local user state with new user state
				// A reply that carries the user token is not written to the log.
				Debug.Log("Request completed successfully\n" + (networkResponse.ResponseData.ContainsKey("userToken") ? "" : responseJson.ToString()));
				// On success the reply's data must contain a userState object. The player is
				// rebuilt from it, and the resulting userID is then saved to PlayerPrefs.
				UserState.CurrentPlayer.InitFromJson(networkResponse.ResponseData.GetObject("userState"), true);
				PlayerPrefs.SetString("userID", UserState.CurrentPlayer.userID);
				
				// The token is saved to PlayerPrefs and set on the current player, so every later
				// CreateRequest sends it.
				if (networkResponse.ResponseData.ContainsKey("userToken")){
					// Store user token.
					string userToken = networkResponse.ResponseData.GetString("userToken");
					Debug.Log("settings user token");
					PlayerPrefs.SetString("userToken", userToken);
					UserState.CurrentPlayer.userToken = userToken;
				}
			} else {
				// Failed request
				Debug.Log("Request failed " + networkResponse.FailureReason + "\n" + responseJson);

				// While on the boot screen or waiting for reboot, no further restart prompt is
				// started; gameCallbackInterrupted then stays false and the callback runs. Reasons
				// not listed in the switch also fall through to the callback.
				if (!Singleton<AppStateManager>.Instance.IsInBootScreen && !Singleton<AppStateManager>.Instance.waitingForReboot){
					switch (networkResponse.FailureReason){
					case NetworkRequestFailureReason.USER_BEING_ATTACKED:
						// For INITIATE_RAID this reason goes to the callback as an ordinary
						// failure. From any other endpoint it starts a restart.
						if (info.endPoint != NetworkAPIEndpoints.INITIATE_RAID){
							gameCallbackInterrupted = true;
							
							Singleton<AppStateManager>.Instance.WaitForReboot();
							ErrorMessage.Display("Your island is under attack", "The game will restart now.", "OK")
								.OnComplete(Singleton<AppStateManager>.Instance.Reboot);
						}
						break;
					
					case NetworkRequestFailureReason.USER_NOT_FOUND:
						gameCallbackInterrupted = true;

						Singleton<AppStateManager>.Instance.WaitForReboot();
						ErrorMessage.Display("User not found", "Well this embarrassing...", "OK")
							.OnComplete(Singleton<AppStateManager>.Instance.Reboot);
						break;
						
					case NetworkRequestFailureReason.USER_IN_FORCED_INACTIVITY:
						gameCallbackInterrupted = true;
						
						Singleton<AppStateManager>.Instance.WaitForReboot();
						ErrorMessage.Display("Time for a break!", "You've been playing for a long time now, how about a short break?", "OK")
							.OnComplete(Singleton<AppStateManager>.Instance.Reboot);
						break;

					case NetworkRequestFailureReason.GAME_CONFIG_CHANGED:
						gameCallbackInterrupted = true;

						// Clearing the hash makes the following requests omit the configHash
						// field.
						GameConfig.Instance.configHash = null;
						Singleton<AppStateManager>.Instance.WaitForReboot();
						ErrorMessage.Display("Restart required", "We have made some changes that require a game restart.", "OK")
							.OnComplete(Singleton<AppStateManager>.Instance.Reboot);
						break;

					case NetworkRequestFailureReason.CLIENT_OBSOLETE:
						gameCallbackInterrupted = true;

						Singleton<AppStateManager>.Instance.WaitForReboot();
						ErrorMessage.Display("Update required", "Your game client is out of date, please update to the newest version", "OK")
							.OnComplete(Singleton<AppStateManager>.Instance.Reboot);
						break;

					case NetworkRequestFailureReason.SESSION_INVALID:
						gameCallbackInterrupted = true;

						Singleton<AppStateManager>.Instance.WaitForReboot();
						ErrorMessage.Display("Connection error", "Something seems to be wrong with your connection. The game will now restart., " , "OK")
							.OnComplete(Singleton<AppStateManager>.Instance.Reboot);
						break;
							
					}
				}
			}
	
			// Once a restart prompt has been started, the game callback is skipped.
			if (!gameCallbackInterrupted && info.gameCallback != null){
				info.gameCallback(networkResponse);
			}
		} else {
			// With no response object, the request's entry stays in pendingRequests and keeps
			// aging in Update.
			Debug.Log("Request failed " + request.ToString());
			Debug.Log("Request state " + request.State + ", " + request.Exception);
			
			// See if this is the initialize request timing out
			NetworkRequestInfo info = (NetworkRequestInfo)request.Tag;
			// Only INITIALIZE gets a synthetic failure envelope here. Other endpoints get no
			// callback on this path.
			if (info.endPoint == NetworkAPIEndpoints.INITIALIZE){
				// Create a json failure response and send it to the game callback
				JSONObject responseJson = new JSONObject();
				responseJson.Add("serverTime", 0);
				responseJson.Add("success", false);
				responseJson.Add("reason", NetworkRequestFailureReason.CONNECTION_TIMEOUT);
				info.gameCallback(new NetworkResponse(responseJson));
			}
		}
	}

	/// <summary>
	/// Downloads url; on failure, when useBackupRootURL is set, onRetry is told and the same path is
	/// downloaded from the backup root. onError gets the error of the last try.
	/// </summary>
	public void SmartDownload(string url, Action<WWW> onComplete, Action onRetry, Action<string> onError){
		// The backup setting is read when the download starts, so changing it later does not
		// affect downloads already running.
		StartCoroutine(Download(url, onComplete, onRetry, onError, useBackupRootURL));
	}

	/// <summary>
	/// The first call passes retry as given and the backup attempt passes false, so a download is
	/// tried at most twice.
	/// </summary>
	private IEnumerator Download(string url, Action<WWW> onComplete, Action onRetry, Action<string> onError, bool retry){
		WWW www = new WWW(url);
		yield return www;
		if (string.IsNullOrEmpty(www.error)){
			onComplete(www);
		} else if (retry){
			if (onRetry != null){
				onRetry();
			}
			// Keeps the path and query of the original URL, trimmed of its leading slash because
			// the backup root ends in '/'. For example, path /assets/a.png with query ?v=2 becomes
			// the backup root plus "assets/a.png?v=2". Yielding the nested coroutine waits for the
			// second try to finish.
			yield return Download(BACKUP_ROOT_URL + new Uri(url).PathAndQuery.TrimStart('/'), onComplete, onRetry, onError, false);
		} else if (onError != null){
			onError(www.error);
		}
	}

	/// <summary>
	/// On resume the ping's age is tracked in the pending list, so a dead connection leads to the
	/// spinner or the timeout restart.
	/// </summary>
	void OnApplicationPause(bool pauseStatus){
		if (!pauseStatus){
			// Coming back to unpaused state, ping the server to see whether we can reconnect.
			Debug.Log("Pinging server on device resume");
			PingServer();
		}
	}

	void OnApplicationFocus(bool focusStatus){
	}
}

/// <summary>
/// Per-request bookkeeping shared between the pending list and HTTPRequest.Tag. Identity matters
/// because removal is by reference.
/// </summary>
public class NetworkRequestInfo {
	public Action<NetworkResponse> gameCallback;
	public string endPoint;
	/// <summary>
	/// Creation time in Time.realtimeSinceStartup seconds. Update measures a request's age from
	/// this value, and ping cleanup compares these values.
	/// </summary>
	public float timestamp;

	public NetworkRequestInfo(string endPoint, float timestamp, Action<NetworkResponse> gameCallback){
		this.endPoint = endPoint;
		this.timestamp = timestamp;
		this.gameCallback = gameCallback;
	}
}

/// <summary>
/// Values compared with the "reason" field of a failed response. OnRequestFinished acts on six of
/// them, and the rest are passed to callers.
/// </summary>
public class NetworkRequestFailureReason {
	public const string ZONE_MAXED_OUT = "zone_maxed_out";
	public const string NOT_ENOUGH_GOLD = "not_enough_gold";
	public const string USER_NOT_FOUND = "user_not_found";
	public const string NOT_ENOUGH_ENERGY = "not_enough_energy";
	public const string USER_CURRENTLY_ACTIVE = "user_currently_active";
	public const string USER_BEING_ATTACKED = "user_being_attacked";
	public const string NOT_ENOUGH_SPINS = "not_enough_spins";
	public const string NOT_ENOUGH_REVENGE = "not_enough_revenge";
	public const string CONNECTION_TIMEOUT = "connection_timeout";
	public const string CLIENT_OBSOLETE = "client_obsolete";
	public const string GAME_CONFIG_CHANGED = "game_config_changed";
	public const string SESSION_INVALID = "session_invalid";
	public const string INVALID_JSON_RESPONSE = "invalid_json_response";
	public const string ISLAND_INCOMPLETE = "island_incomplete";
	public const string LAST_ISLAND_COMPLETED = "last_island_completed";
	public const string SPECIAL_ABILITY_LOCKED = "special_ability_locked";
	public const string SPECIAL_ABILITY_ON_COOLDOWN = "special_ability_on_cooldown";
	public const string USER_IN_FORCED_INACTIVITY = "user_in_forced_inactivity";
}

/// <summary>
/// Read-only view of the server's reply envelope, with the keys serverTime, success, reason and
/// data. Members are virtual so that a stand-alone response can supply fixed values.
/// </summary>
public class NetworkResponse {
	private JSONObject responseJson;

	public NetworkResponse(JSONObject _responseJson){
		responseJson = _responseJson;
	}
	
	public virtual int ServerTime {
		get{
			// The integer that GetInt returns is narrowed to int.
			return (int)responseJson.GetInt("serverTime");
		}
	}
	
	public virtual bool IsSuccessful {
		get {
			return responseJson.GetBoolean("success");
		}
	}
	
	public virtual string FailureReason {
		get {
			return responseJson.GetString("reason");
		}
	}
	
	public virtual JSONObject ResponseData {
		get {
			return responseJson.GetObject("data");
		}
	}
}

/// <summary>
/// Dummy network response that always reports success.
/// </summary>
public class TestNetworkResponse : NetworkResponse {
	/// <summary>
	/// Passes null JSON to the base class; each property is overridden, so that null is never read.
	/// </summary>
	public TestNetworkResponse() : base (null){}
	
	public override int ServerTime {
		get{
			return 0;
		}
	}
	
	public override bool IsSuccessful {
		get {
			return true;
		}
	}
	
	public override string FailureReason {
		get {
			return "This is a test response";
		}
	}
	
	public override JSONObject ResponseData {
		get {
			return null;
		}
	}
}
