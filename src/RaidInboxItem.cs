/*
 * Builds the text of an inbox row for a raid on the player from its JSON message. The text names
 * the attacker and gives the attack and defence scores; after a successful attack it also gives
 * the stolen gold in short form.
 */
using UnityEngine;

using Boomlagoon.JSON;

public class RaidInboxItem : MonoBehaviour {
	string messageID;
	string otherPlayerName;
	string otherPlayerId;
	bool attackSucceeded;
	bool revengable;

	void Awake () {
	}

	public void Init(JSONObject json) {
		messageID = json.GetString ("id");
		int goldStolen = json.GetInt("goldStolen");
		otherPlayerName = json.GetString("otherPlayerName");
		otherPlayerId = json.GetString ("otherPlayerId");
		attackSucceeded = json.GetBoolean ("attackSucceeded");

        string messageText;
		// A won attack joins the scores with a dash and adds the gold sentence, while a lost one
		// joins them with a colon.
		if (attackSucceeded) {
			messageText = string.Format("{0}{1} attacked you and won {2}{3}-{4}. {5}{6} gold was stolen!",
										"^C024D71FF",
										otherPlayerName,
			                            "^cf90f",
										json.GetInt("attackScore"),
										json.GetInt("defenseScore"),
			                            "^C024D71FF",
										Utils.NumberToShortString(goldStolen));
		}
		else {
			messageText = string.Format("{0}{1} attacked you and lost {2}{3}:{4}",
			                            "^C024D71FF",
			                            otherPlayerName,
			                            "^cf90f",
			                            json.GetInt("attackScore"),
			                            json.GetInt("defenseScore"));
		}
		transform.Find("messageText").GetComponent<tk2dTextMesh>().text = messageText;
	}
}
