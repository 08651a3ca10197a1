using System;
using System.Collections.Generic;
using UnityEngine;
using Boomlagoon.JSON;

/// <summary>
/// Connects the player's Facebook account: logs in with the Facebook SDK, tells the game server the
/// access token, and keeps the names of the player's Facebook friends.
/// </summary>
public class FacebookConnect : Singleton<FacebookConnect> {
	public event Action FbConnectSucceeded;
	public event Action FbConnectFailed;
	public event Action<bool> ServerFbConnectSucceeded;
	public event Action ServerFbConnectFailed;

	public Dictionary<string, FbFriendDetails> friendsDetails = new Dictionary<string, FbFriendDetails>();

	public void InitiateFbConnect() {
		if (FB.IsInitialized) {
			Login();
		} else {
			FB.Init(Login);
		}
	}

	private void Login() {
		FB.Login("public_profile,user_friends", OnLoginComplete);
	}

	private void OnLoginComplete(FBResult result) {
		if (!FB.IsLoggedIn) {
			Debug.Log("Facebook login failed " + result.Error);
			if (FbConnectFailed != null) {
				FbConnectFailed();
			}
			return;
		}
		if (FbConnectSucceeded != null) {
			FbConnectSucceeded();
		}
		Singleton<NetworkManager>.Instance.FBConnect(FB.AccessToken, OnServerFbConnectComplete);
	}

	private void OnServerFbConnectComplete(NetworkResponse response) {
		if (response.IsSuccessful) {
			if (ServerFbConnectSucceeded != null) {
				ServerFbConnectSucceeded(response.ResponseData.GetBoolean("gemsGiven"));
			}
		} else if (ServerFbConnectFailed != null) {
			ServerFbConnectFailed();
		}
	}

	/// <summary>
	/// Reads the player's friends from Facebook into friendsDetails, then calls onDone.
	/// </summary>
	public void GetFriendsData(Action onDone) {
		FB.API("/me/friends", HttpMethod.GET, result => {
			JSONObject json = result.Error == null ? JSONObject.Parse(result.Text) : null;
			if (json != null) {
				friendsDetails.Clear();
				foreach (JSONValue friend in json.GetArray("data")) {
					FbFriendDetails details = new FbFriendDetails();
					details.name = friend.Obj.GetString("name");
					friendsDetails[friend.Obj.GetString("id")] = details;
				}
			}
			onDone();
		});
	}

	public List<string> GetFriendIds() {
		return new List<string>(friendsDetails.Keys);
	}
}
