/*
 * Builds the inbox list from the player's JSON messages and records when the inbox was last read.
 * Show creates one row for each message of a known type and adds each row to the scroll area's
 * layout. It then stores the current estimated server time in PlayerPrefs. Closing hides the popup
 * and either brings the island view back or slides the island down.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

using Boomlagoon.JSON;

public class InboxPopup : MonoBehaviour {
	const float itemSpacing = 0.01f;

	int lastReadTime;
	tk2dUIScrollableArea scrollableArea;

	void Awake () {
		// This value is read here, but Show overwrites both the field and the stored preference,
		// so it only lasts until Show runs.
		lastReadTime = PlayerPrefs.GetInt ("lastInboxReadTime");

		scrollableArea = GetComponentInChildren<tk2dUIScrollableArea>();

		// The empty-inbox label starts fully transparent, and Show fades it in only when there are
		// no messages.
		transform.Find("NoMessagesLabel").GetComponent<tk2dTextMesh>().color = new Color(0, 0, 0, 0);
		transform.Find("CloseButton").GetComponent<tk2dUIItem>().OnClick += CloseButtonClicked;

		// Clicking the popup's own item closes it too, just like the close button.
		transform.GetComponent<tk2dUIItem>().OnClick += CloseButtonClicked;
	}

	public void Show() {
		JSONArray inboxMessages = UserState.CurrentPlayer.inboxMessages;
		if (inboxMessages.Length == 0) {
			transform.Find("NoMessagesLabel").GetComponent<tk2dTextMesh>().DOColor(Color.white, 0.2f).SetEase (Ease.OutExpo).SetUpdate(true);
		}

		List<string> revengeTargets = new List<string>(UserState.CurrentPlayer.revengeTargets);
		foreach (JSONValue jsonValue in inboxMessages) {
			CreateInboxItem(jsonValue.Obj, revengeTargets);
		}

		lastReadTime = GameState.Instance.EstimatedServerTime;
		PlayerPrefs.SetInt("lastInboxReadTime", lastReadTime);
	}

	private void CloseButtonClicked() {
		Close(true);
	}

	public void Close(bool showIsland) {
		UIManager.Instance.HidePopupUnderlay();

		gameObject.SetActive(false);
		Destroy(gameObject, 5);
		
		if (showIsland) {
			GameManager.Instance.islandView.Show(true, true);
		}
		else {
			GameManager.Instance.islandView.island.transform.DOMove(Vector3.down * 20, 0.5f, false).SetEase(Ease.InBack);
		}
	}

	private void CreateInboxItem (JSONObject jo, List<string> revengeTargets) {
		string messageType = jo.GetString("messageType");
		tk2dUILayout item = null;

		// Message types other than these three leave item null, so they are skipped without adding
		// a row.
		switch (messageType) {
			case "spinsGiftReceivedMessage": {
				item = (Instantiate (Resources.Load ("UI/SpinsGiftInboxItem")) as GameObject).GetComponent<tk2dUILayout>();
				item.GetComponent<SpinsGiftInboxItem>().Init(jo);
			}
			break;

			case "raidMessage": {
				item = (Instantiate (Resources.Load ("UI/RaidInboxItem")) as GameObject).GetComponent<tk2dUILayout>();
				item.GetComponent<RaidInboxItem>().Init(jo);
			}
			break;

			case "revengeMessage": {
				item = (Instantiate (Resources.Load ("UI/RevengeInboxItem")) as GameObject).GetComponent<tk2dUILayout>();
				item.GetComponent<RevengeInboxItem>().Init(jo, this, revengeTargets);
			}
			break;
		}

		if (item == null) {
			return;
		}

		int timestamp = jo.GetInt("timestamp");
		string timePassedString = Utils.GetTimePassedString(timestamp);
        item.transform.Find("timeText").GetComponent<tk2dTextMesh>().text = timePassedString;

		scrollableArea.ContentLayoutContainer.AddLayout(item, tk2dUILayoutItem.FixedSizeLayoutItem());
		scrollableArea.ContentLayoutContainer.Refresh();
	}
}
