/*
 * Shows one inbox row for a spins gift from another player and lets the player claim it once. Init
 * fills the text and marks rows already collected. A click sends a claim request and blocks
 * further clicks until the reply arrives. Success plays resource particles and shows a tinted
 * checkmark, while failure allows another try.
 */
using Boomlagoon.JSON;
using UnityEngine;

public class SpinsGiftInboxItem : MonoBehaviour {
	private string messageID;
	private tk2dUIItem collectButton;
	bool collectAllowed;
	
	private void Awake() {
		collectButton = transform.Find("CollectButton").GetComponent<tk2dUIItem>();
		collectButton.OnClick += OnCollectClicked;
	}
	
	public void Init(JSONObject json) {
		messageID = json.GetString("id");
		
		transform.Find("messageText").GetComponent<tk2dTextMesh>().text = string.Format(
			"{0}{1} sent you {2} spins!",
			"^C024D71FF",
			json.GetString("otherPlayerName"),
			GameConfig.Instance.friendSpinsGiftAmount);
		
		bool claimed = json.GetBoolean("collected");
        if (claimed) {
            // Already-collected gifts keep clicks disabled and show a checkmark straight away.
            collectAllowed = false;
			collectButton.transform.Find("ButtonInnerSprite").GetComponent<tk2dSprite>().SetSprite("white_checkmark");
        } else {
            collectAllowed = true;
        }
	}
	
	private void OnCollectClicked() {
		Debug.Log("click");
		if (collectAllowed) {
			GameOpsUtils.ReportEvent("spins_gift_collected");
			
			Singleton<NetworkManager>.Instance.ClaimSpinsGift(messageID, SpinsGiftClaimComplete);
			Utils.TweenButtonClicked(collectButton.transform);
			// Cleared before the reply arrives, so a second click cannot send a duplicate claim.
			collectAllowed = false;
		}		
	}
	
	private void SpinsGiftClaimComplete(NetworkResponse response) {
        if (response.IsSuccessful) {
            ResourceParticleSpawner.SpawnResourceParticles (
				ResourceType.Spins,
				GameConfig.Instance.friendSpinsGiftAmount,
				collectButton.transform.position,
				Vector3.down * 12,
				0,
				1,
				1);
			collectButton.transform.Find("ButtonInnerSprite").GetComponent<tk2dSprite>().SetSprite("white_checkmark");
			collectButton.transform.Find("ButtonInnerSprite").GetComponent<tk2dSprite>().color = new Color(0.5f, 1, 0);
        } else {
            // Only a failed claim re-enables collecting.
            collectAllowed = true;
        }
	}
	
}
