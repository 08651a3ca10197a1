/*
 * Shows a popup that offers to finish the player's pending zone upgrade at once for gems. Awake
 * wires both buttons. Show pushes the popup onto the UI stack, with CloseClicked as its dismiss
 * action, and writes the gem price onto the hurry button. A hurry click either completes the
 * upgrade or opens the gem store, and then reports the click.
 */
using UnityEngine;
using System.Collections.Generic;


public class HurryUpgradePopup : MonoBehaviour {
	private tk2dUIItem hurryButton;
	private tk2dUIItem closeButton;

    private void Awake () {
		hurryButton = transform.Find("HurryButton").GetComponent<tk2dUIItem>();
		hurryButton.OnClick += HurryClicked;

		closeButton = transform.Find("CloseButton").GetComponent<tk2dUIItem>();
		closeButton.OnClick += CloseClicked;
	}
	
	public void Show() {
		UIManager.Instance.PushPopup(gameObject, true, CloseClicked);

		transform.Find("HurryButton/BuyButtonText").GetComponent<BasicTextLabel>().UpdateText(UserState.CurrentPlayer.pendingZoneUpgrade.hurryUpGemPrice.ToString());
	}
	
	private void HurryClicked() {
		Utils.TweenButtonClicked(hurryButton.transform);

		if (UserState.CurrentPlayer.pendingZoneUpgrade != null) {
			// With enough gems the popup closes first and the upgrade then completes; otherwise
			// the gem-pack store opens and the popup stays up. The click event below is reported
			// in both branches.
			if (UserState.CurrentPlayer.gemsBalance >= UserState.CurrentPlayer.pendingZoneUpgrade.hurryUpGemPrice) {
				CloseClicked();
				GameManager.Instance.islandView.CompleteZoneUpgrade(true);
			}
			else {
				GameManager.Instance.ShowIAPStore(ProductType.GemPack);
			}

			// report event
			Dictionary<string,object> eventData = new Dictionary<string, object>();
			eventData["button"] = "hurry_up";
			eventData["zone"] = UserState.CurrentPlayer.pendingZoneUpgrade.zoneName.ToString();
			eventData["completed_percent"] = UserState.CurrentPlayer.pendingZoneUpgrade.completedPercent;
			eventData["hurry_up_price"] = UserState.CurrentPlayer.pendingZoneUpgrade.hurryUpGemPrice;
			eventData["time_left"] = UserState.CurrentPlayer.pendingZoneUpgrade.TimeLeft;
			eventData["total_duration"] = UserState.CurrentPlayer.pendingZoneUpgrade.totalDuration;
			GameOpsUtils.ReportEvent("button_clicked", eventData);
		}
   	}

	private void CloseClicked() {
		UIManager.Instance.PopPopup();
        Destroy(gameObject);
	}
}
