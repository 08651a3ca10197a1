/*
 * At session start, shows who stole gold from the player since the last session and offers to
 * chase them. Init fills the message from eventsSinceLastSession, wires the revenge and discard
 * buttons, gives the character its active suit skin with a looping cry animation, and tweens the
 * box in. Revenge hides the planet and asks the server to start the revenge. The reply closes the
 * box, reports the outcome, and then either opens the revenge screen or shows the error and
 * returns to the island. Discard tells the server, clears the events locally and returns to the
 * island.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using Spine.Unity;

public class SessionStartStolenItem : MonoBehaviour {
	tk2dUIItem revengeButton, discardButton;

	public void Init() {
		transform.Find("messageText").GetComponent<tk2dTextMesh>().text = string.Format("{0}{1} stole {2}{3} Gold {4}from you!\nChase after him?",
			"^cffff",
			UserState.CurrentPlayer.eventsSinceLastSession.goldStolenByUserName,
			"^cff0f",
			Utils.NumberToShortString(UserState.CurrentPlayer.eventsSinceLastSession.goldStolen),
			"^cffff");


		discardButton = transform.Find("CloseButton").GetComponent<tk2dUIItem>();
		discardButton.OnClick += OnDiscardClicked;

		revengeButton = transform.Find("RevengeButton").GetComponent<tk2dUIItem>();
		revengeButton.OnClick += OnRevengeClicked;

        // The player's active suit is looked up in the config's creature suits, and that suit's
        // skin name sets the skeleton skin.
        CreatureSuitConfig creatureSuit = GameConfig.Instance.creatureSuits[UserState.CurrentPlayer.creatureSuitActive];
        transform.Find("player").GetComponent<SkeletonAnimation>().skeleton.SetSkin(creatureSuit.skinName);
        transform.Find("player").GetComponent<SkeletonAnimation>().state.SetAnimation(0, "cry", true);

		// animate it in
		Utils.JellyTween(transform, 0.01f, 1.5f, 1.2f);
		transform.localScale = Vector3.zero;
		transform.DOScale(Vector3.one, 1f).SetEase(Ease.OutElastic, 0.15f, 0.6f);
	}

	private void OnRevengeClicked() {
		Utils.TweenButtonClicked(revengeButton.transform);

		// Unhooked so repeated taps cannot start a second revenge request, and discard cannot close
		// the prompt under the pending reply.
		revengeButton.OnClick -= OnRevengeClicked; // disable button so it stays animated until popup closes
		discardButton.OnClick -= OnDiscardClicked;

		GameManager.Instance.islandView.HidePlanet();
		NetworkManager.Instance.InitiateRevenge(UserState.CurrentPlayer.eventsSinceLastSession.goldStolenByUserId, UserState.CurrentPlayer.eventsSinceLastSession.goldStolenByUserName, OnInitiateRevengeCompleted);
	}

	private void OnInitiateRevengeCompleted(NetworkResponse response) {
		// The prompt closes on every reply. After a failure the island view comes back, as on
		// discard, and with the events still there it offers the prompt again.
		Close();

		// An empty UserState is created even when the reply has no targetUser; it is filled from
		// JSON only when the key is present.
		UserState targetOpponent = new UserState();
		if (response.ResponseData.ContainsKey("targetUser")) {
			targetOpponent.InitFromJson(response.ResponseData.GetObject("targetUser"), false);
		}

		// Report event
		Dictionary<string,object> eventData = new Dictionary<string, object>();
		eventData["success"] = response.IsSuccessful;
		eventData["reason"] = response.IsSuccessful ? string.Empty : response.FailureReason;
		
		// Each entry from the target's dictionary is copied into the event data, overwriting any
		// entry with the same key.
		if (response.ResponseData.ContainsKey("targetUser")) {
			Dictionary<string,object> targetData = targetOpponent.ToDictionary("target");
			foreach (KeyValuePair<string, object> kvp in targetData) {
				eventData[kvp.Key] = kvp.Value;
			}
		}

		GameOpsUtils.ReportEvent("revenge_init", eventData);

		if (response.IsSuccessful) {
			GameObject prefab = Instantiate(Resources.Load("Revenge/Revenge")) as GameObject;
			Revenge revengePopup = prefab.GetComponent<Revenge>();
			revengePopup.Init(targetOpponent);
		}
		else {
			ErrorMessage.Display("Error", response.FailureReason);
			GameManager.Instance.islandView.Show(true, true, 0.5f);
		}
	}
	
	private void OnDiscardClicked() {
		GameOpsUtils.ReportEvent("skip_revenge");

		Utils.TweenButtonClicked(discardButton.transform);
		// The discard request has no callback, so its reply is ignored and the island comes back
		// without waiting.
		NetworkManager.Instance.DiscardEventsSinceLastSession(null);

		UserState.CurrentPlayer.eventsSinceLastSession = null;
		
		Close();
		GameManager.Instance.islandView.Show(true, true, 0.5f);
	}

	private void Close() {
		Destroy(gameObject);
		UIManager.Instance.HidePopupUnderlay();
	}
}
