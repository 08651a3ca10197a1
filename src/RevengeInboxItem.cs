/*
 * Fills in an inbox row saying that another player, named in the JSON message, took revenge on the
 * player.
 */
using UnityEngine;
using System.Collections.Generic;

using Boomlagoon.JSON;

public class RevengeInboxItem : MonoBehaviour {
	string otherPlayerName;

	public void Init(JSONObject json, InboxPopup inboxPopup, List<string> revengeTargets) {
		otherPlayerName = json.GetString("otherPlayerName");

        string messageText = string.Format("{0}Payback! {1} took his revenge and wounded you!",
										   "^C024D71FF",
										   otherPlayerName);
		transform.Find("messageText").GetComponent<tk2dTextMesh>().text = messageText;
	}
}
