/*
 * Shows the upgrade popup for one island zone. The popup shows either the next upgrade's price and
 * build time, a maxed-out marker, or, while that zone's upgrade is pending, a progress bar with a
 * timer and a hurry button priced in gems. Show fills and lays out the popup once per visible
 * span, guarded by isVisible, and scales it in with DOTween; Hide scales it out and deactivates
 * the object. Update polls UserState.CurrentPlayer.pendingZoneUpgrade every frame, so the bar
 * appears and updates without Show being called again. Hurry either completes the upgrade with
 * gems or opens the gem store, which checks the balance again when it closes.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;
using DG.Tweening;

public class ZoneUpgradePopup : MonoBehaviour {
	
	/// <summary>
	/// Set by Show and compared each frame in Update with the zone of the pending upgrade.
	/// </summary>
	public ZoneType zoneType;
	public tk2dUIItem upgradeButton;
	BasicTextLabel hurryUpPrice;
	public tk2dUIItem hurryButton;
	
	Transform progressBar;
	tk2dClippedSprite progressBarFill;
	tk2dTextMesh progressBarTimer;

	BasicTextLabel durationText;
	Transform maxedOut;

	/// <summary>
	/// Guards Show and Hide against repeat calls that would rebuild the popup or restart its scale
	/// tweens.
	/// </summary>
	bool isVisible;
	/// <summary>
	/// Debounces the hurry button. It is cleared on Show and 0.7 s after each accepted click.
	/// </summary>
	bool hurryButtonClicked;

	void Awake()
	{
		upgradeButton = transform.Find ("UpgradeButton").GetComponent<tk2dUIItem>();
		durationText = transform.Find ("DurationText").GetComponent<BasicTextLabel>();

		progressBar = transform.Find("ProgressBar");
		progressBarTimer = progressBar.Find("ValueText").GetComponent<tk2dTextMesh>();
		progressBarFill = progressBar.Find("ProgressFront").GetComponent<tk2dClippedSprite>();
		hurryButton = progressBar.Find("HurryButton").GetComponent<tk2dUIItem>();
		hurryButton.OnClick += OnHurryClicked;
		hurryUpPrice = hurryButton.GetComponentInChildren<BasicTextLabel>();
		
		maxedOut = transform.Find("MaxOut");
		
		isVisible = false;
	}

	public void Show( ZoneType zoneType)
	{
		if(!isVisible)
		{
			isVisible = true;
			hurryButtonClicked = false;
			this.zoneType = zoneType;
			int upgradeLevel = UserState.CurrentPlayer.currIsland.upgradeLevels[zoneType];
			string zoneName = UserState.CurrentPlayer.currIslandConfig.zones[zoneType].name;
			
			// The label shows the next upgrade number: level 2 out of 5 upgrades reads "3/5".
			transform.Find("UpgradeCount").GetComponent<BasicTextLabel>().UpdateText(
				string.Format("{0}/{1}", upgradeLevel + 1,  UserState.CurrentPlayer.currIslandConfig.zones[zoneType].upgradeCount));
			
			hurryButton.gameObject.SetActive(true);
			

			// With this zone's upgrade pending, the progress bar is left as it was here; Update
			// switches it on the next frame.
			if(UserState.CurrentPlayer.pendingZoneUpgrade != null && UserState.CurrentPlayer.pendingZoneUpgrade.zoneName == zoneType)
			{
				upgradeButton.gameObject.SetActive(false);
				maxedOut.gameObject.SetActive(false);
				durationText.gameObject.SetActive(false);
			}
			else
			{
				progressBar.gameObject.SetActive(false);
				
				bool isMaxedOut = UserState.CurrentPlayer.IsZoneMaxedOut(zoneType);
				if(isMaxedOut)
				{
					upgradeButton.gameObject.SetActive(false);
					durationText.gameObject.SetActive(false);
					maxedOut.gameObject.SetActive(true);
					
				}
				else
				{
					string priceString = Utils.NumberToShortString(UserState.CurrentPlayer.GetUpgradeCost(zoneType));
					
					upgradeButton.transform.Find("PriceText").GetComponent<BasicTextLabel>().UpdateText(priceString);

					int duration = UserState.CurrentPlayer.GetUpgradeDuration(zoneType);
					
					durationText.UpdateText(string.Format("Build time: {0}", Utils.SecondsToTimerString(duration, false)));
					
					maxedOut.gameObject.SetActive(false);
					upgradeButton.gameObject.SetActive(true);
					durationText.gameObject.SetActive(true);
				}
			}
			
			transform.Find("ZoneName").GetComponent<BasicTextLabel>().UpdateText(zoneName);



			// HQ and Defense flip the background horizontally. GoldProduction and Defense flip it
			// vertically and take the lower set of element positions; other zones have no
			// positions set here.
			transform.Find("bg").GetComponent<tk2dSprite>().FlipX = (zoneType == ZoneType.HQ || zoneType == ZoneType.Defense);
			if(zoneType == ZoneType.GoldProduction || zoneType == ZoneType.Defense)
			{
				transform.Find("bg").GetComponent<tk2dSprite>().FlipY = true;
				upgradeButton.transform.localPosition = Vector3.down * 2.91f;
				progressBar.transform.localPosition = Vector3.down * 2.7f;
				transform.Find("ZoneName").localPosition = Vector3.down * 1.88f;

				durationText.transform.localPosition = Vector3.down * 2.4f;
				maxedOut.localPosition = Vector3.down * 2.8f;
				transform.Find("UpgradeCount").localPosition = Vector3.down * 3.82f;
			
			
			}

			// The popup starts from zero scale. Killing earlier tweens stops a running Hide from
			// deactivating the object in its OnComplete after this Show.
			this.transform.localScale = Vector3.zero;

			DOTween.Kill(this.transform);
			this.transform.DOScale(1.05f * Vector3.one, 0.5f).SetEase(Ease.OutElastic, 0.6f, 0.4f);
		}
	}
	
	public void Hide()
	{
		if(isVisible)
		{
			isVisible = false;
			DOTween.Kill(this.transform);
			// Deactivating the object at the end also stops Update from running.
			this.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.OutCubic).OnComplete( () => { this.gameObject.SetActive(false); } ); 
		}
	}

	void Update()
	{
		if(isVisible && UserState.CurrentPlayer.pendingZoneUpgrade != null && UserState.CurrentPlayer.pendingZoneUpgrade.zoneName == zoneType)
		{
			progressBar.gameObject.SetActive(true);
			// completedPercent is used directly as the clip width, so it is expected to be in 0–1.
			progressBarFill.clipTopRight = new Vector2(UserState.CurrentPlayer.pendingZoneUpgrade.completedPercent, 1);
			// Once no time is left the timer reads "Done!" and the hurry button goes. Otherwise
			// the remaining seconds are rounded to a whole number for the timer string.
			if(UserState.CurrentPlayer.pendingZoneUpgrade.TimeLeft <= 0)
			{
				HideHurryButton();
				
			}
			else
			{
				progressBarTimer.text = 
					Utils.SecondsToTimerString2(Mathf.RoundToInt((float) UserState.CurrentPlayer.pendingZoneUpgrade.TimeLeft));
			}

			hurryUpPrice.UpdateText(UserState.CurrentPlayer.pendingZoneUpgrade.hurryUpGemPrice.ToString());
			durationText.gameObject.SetActive(false);
			upgradeButton.gameObject.SetActive(false);
		}
	}
	
	void OnHurryClicked()
	{
		if(!hurryButtonClicked && UserState.CurrentPlayer.pendingZoneUpgrade != null)
		{
			Utils.TweenButtonClicked(hurryButton.transform);
			hurryButtonClicked = true;
			
			// The click is re-enabled after 0.7 s whichever branch below runs.
			Utils.DelayedCall(this.transform, 0.7f, () =>
			                  {
				hurryButtonClicked = false;
				return;
			});
			
			if(UserState.CurrentPlayer.gemsBalance >= UserState.CurrentPlayer.pendingZoneUpgrade.hurryUpGemPrice)
			{
				GameManager.Instance.islandView.CompleteZoneUpgrade(true);
				

				
				// The current upgrade object is captured, so the 0.4 s tween moves its endTime
				// toward the estimated server time whatever the player's pending upgrade later
				// refers to.
				PendingZoneUpgrade pending = UserState.CurrentPlayer.pendingZoneUpgrade;
				DOTween.To(()=>pending.endTime, x=> pending.endTime = x, 
				           GameState.Instance.EstimatedServerTime, 0.4f);
			}
			else
			{
				// If the gems are short, the store opens and OnIAPStoreClosed makes the purchase
				// decision again after it closes.
				GameManager.Instance.ShowIAPStore(ProductType.GemPack, OnIAPStoreClosed);
			}
			
			Dictionary<string, System.Object> buttonClickedAttributes = new Dictionary<string, System.Object>();
			buttonClickedAttributes["button"] = "hurry_up";
			buttonClickedAttributes["zone"] = UserState.CurrentPlayer.pendingZoneUpgrade.zoneName.ToString();
			buttonClickedAttributes["completed_percent"] = UserState.CurrentPlayer.pendingZoneUpgrade.completedPercent;
			buttonClickedAttributes["hurry_up_price"] = UserState.CurrentPlayer.pendingZoneUpgrade.hurryUpGemPrice;
			buttonClickedAttributes["time_left"] = UserState.CurrentPlayer.pendingZoneUpgrade.TimeLeft;
			buttonClickedAttributes["total_duration"] = UserState.CurrentPlayer.pendingZoneUpgrade.totalDuration;
			GameOpsUtils.ReportEvent("button_clicked", buttonClickedAttributes);
		}
	}
	
	void HideHurryButton()
	{
		progressBarTimer.text = "Done!";
		// The fill is rescaled once the timer reads "Done!".
		progressBarFill.transform.localScale = new Vector3(0.76f, 0.7f);
		
		hurryButton.gameObject.SetActive(false);
	}
	
	void OnIAPStoreClosed()
	{
		// This checks again that the upgrade is still pending and that the new balance covers its
		// price before completing with gems.
		if(UserState.CurrentPlayer.pendingZoneUpgrade != null && UserState.CurrentPlayer.gemsBalance >= UserState.CurrentPlayer.pendingZoneUpgrade.hurryUpGemPrice)
		{
			GameManager.Instance.islandView.CompleteZoneUpgrade(true);
		}
	}

}
