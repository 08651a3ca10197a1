/*
 * Runs the home-island screen. It creates and places the island, shows and hides the UI around it,
 * and routes action-bar clicks to popups, raids, other screens or zone upgrades. A zone upgrade
 * takes two server round trips. InitiateZoneUpgrade takes the gold locally and asks the server to
 * start the upgrade. Once the player's pending upgrade has no time left, Update calls
 * CompleteZoneUpgrade, and its callback plays the build animation, the XP particles and a timed
 * chain of UI restores. Flags such as islandInPosition, pendingUpgradeZone and
 * supressRegularUpdateLogic carry state between these callbacks and Update; Init must run before
 * Show.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using Holoville.HOTween.Core;
using Sequence = Holoville.HOTween.Sequence;
using LoopType = Holoville.HOTween.LoopType;

/// <summary>
/// The island is made a child of this object, so moving this transform (as MoveToNextWorld does)
/// carries the island with it, and destroying this object destroys the island too.
/// </summary>
public class IslandViewManager : MonoBehaviour {

	#region Declarations

	public GameObject island;
	/// <summary>
	/// Resting place the island tweens to in Show: (0, -1.8, 0).
	/// </summary>
	Vector3 islandOriginalPos;
	/// <summary>
	/// One full screen height above the resting place. The island starts here in Init and returns
	/// here in HidePlanet. For example, with a screen height of 10 units this is (0, 8.2, 0).
	/// </summary>
	Vector3 islandHidePos;
	Vector3 playerStatsShowPos;
	Vector3 playerStatsHidePos;

	/// <summary>
	/// True while the per-zone upgrade bubbles are open. ShowUpgradeButtons reads it to act as a
	/// toggle.
	/// </summary>
	bool upgradeButtonsVisible;
	/// <summary>
	/// Set when the start-upgrade request is sent and cleared in its callback. A second click
	/// before the reply therefore cannot take the gold twice.
	/// </summary>
	bool upgradeButtonClicked;
	bool healPopupVisible;
	
	GameObject spaceship;
	/// <summary>
	/// Cost recorded when an upgrade starts. It is used for the refund on failure and for the
	/// analytics of both requests.
	/// </summary>
	int lastUpgradeCost;
	/// <summary>
	/// Zone whose upgrade is being bought or built, or null when there is none. It is filled by
	/// Init, InitiateZoneUpgrade and CompleteZoneUpgrade, and cleared on a cancelled purchase or
	/// after a completed build.
	/// </summary>
	ZoneType? pendingUpgradeZone;
	/// <summary>
	/// Keeps the hurry-up flag across the completion request so the callback can report it.
	/// </summary>
	bool lastHurryUp;
	/// <summary>
	/// Recomputed by CheckFullyUpgraded. While it is true, Update hides the action bar and
	/// ShowUpgradeButtons only closes the bubbles.
	/// </summary>
	public bool fullyUpgraded;
	/// <summary>
	/// True from CompleteZoneUpgrade until its reply arrives. It stops Update from sending another
	/// completion request on every frame in between.
	/// </summary>
	public bool zoneVisualUpgradeInProgress;

	/// <summary>
	/// True only once the island has reached its resting place. Upgrade completion waits for it,
	/// and HidePlanet moves the island only when it is set.
	/// </summary>
	bool islandInPosition;

	/// <summary>
	/// While true, Update does nothing. It is set while the session-start or island-complete popup
	/// is pending and cleared at the start of Show.
	/// </summary>
	bool supressRegularUpdateLogic;

	/// <summary>
	/// Full-screen item behind the upgrade bubbles, created once per opening. Clicking it calls
	/// ShowUpgradeButtons, which closes the bubbles because they are visible.
	/// </summary>
	tk2dUIItem zoneUpgradeButtonsUnderlay;
	/// <summary>
	/// Created on first use and then reused; hiding it keeps the instance.
	/// </summary>
	CreatureHealBubble creatureHealBubble;
	
	public IslandManager islandManager { get; set; }
	
	#endregion

	/// <summary>
	/// Builds the island for the player's current island. It parents the island here and parks it
	/// at the hide position so that Show can drop it into place.
	/// </summary>
	public void Init(UserState userState, bool hasCreature) {
		
		island = IslandManager.CreateIsland(userState.currIsland, hasCreature, UserState.CurrentPlayer);
		islandManager = island.GetComponent<IslandManager>();
		island.transform.parent = transform;
		islandOriginalPos = new Vector3(0f, -1.8f);
		islandHidePos = islandOriginalPos + tk2dCamera.Instance.ScreenExtents.height * Vector3.up;
		island.transform.position = islandHidePos;

		island.transform.localScale = new Vector3(0.9f, 0.9f, 1f);

		zoneVisualUpgradeInProgress = false;

		islandInPosition = false;

		// A pending gift is spawned now, so it is on the island before the first Show.
		if (UserState.CurrentPlayer.pendingGifts > 0) {
			islandManager.SpawnGift(true);
		}

		// Restores a saved, unfinished upgrade so that its bubble reappears once the island has
		// landed.
		if (UserState.CurrentPlayer.pendingZoneUpgrade != null) {
			pendingUpgradeZone = UserState.CurrentPlayer.pendingZoneUpgrade.zoneName;
		}
	}
	
	/// <summary>
	/// Places the island, then takes one of two paths: the session-start flow, or the normal bars
	/// plus the notification checks. When showUI is false, the bars stay hidden but the background
	/// and checks still run.
	/// </summary>
	public void Show(bool showUI, bool tweenIsland, float tweenDelay = 0.5f) {

		supressRegularUpdateLogic = false;

		// If the island is already resting, no tween runs. The snap branch still calls
		// OnIslandTweenComplete, so the landing bookkeeping happens either way.
		if (tweenIsland && !islandInPosition) {
			island.transform.DOMove(islandOriginalPos, 0.7f).SetEase(Ease.OutBack).OnComplete(OnIslandTweenComplete).SetDelay(tweenDelay);
		} else {
			island.transform.position = islandOriginalPos;
			OnIslandTweenComplete();
		}

		// Events from the last session take priority. Update is muted and input is blocked, and
		// the rest, including CheckFullyUpgraded, is skipped.
		if (UserState.CurrentPlayer.eventsSinceLastSession != null && UserState.CurrentPlayer.eventsSinceLastSession.hasEvents) {
			supressRegularUpdateLogic = true;
			UIManager.Instance.DisableUIInteractions();
			ShowSessionStartPopup();
		} else {

			if (showUI) {
				ShowIslandViewActionBar();
				UIManager.Instance.ShowCurrentPlayerBar();
				UIManager.Instance.ShowSideBar();
				UIManager.Instance.ShowResourceBars();
				UIManager.Instance.EnableShowBouncyNotification();
			}

			UIManager.Instance.ShowHomeIslandBackground();

			// check if achievements are ready to be collected
			UIManager.Instance.bouncyNotification.collectMissionsAvailable = false;
			// The flag ends up true if any achievement is shown, completed and not yet collected.
			// The loop does not stop early, so every condition is evaluated.
			foreach (AchievementConfig achievement in GameConfig.Instance.achievementConfigs.Values) {
				if (achievement.showCondition.Evaluate() && achievement.completionCondition.Evaluate() && !UserState.CurrentPlayer.collectedAchievements.Contains(achievement.id)) {
					UIManager.Instance.bouncyNotification.collectMissionsAvailable = true;
				}
			}

			// check for daily bonus availability
			UIManager.Instance.bouncyNotification.dailyBonusAvailable = UserState.CurrentPlayer.pachinkoTokensBalance > 0;

			// May open the island-complete popup, which also mutes Update.
			CheckFullyUpgraded();
		}
	}

	/// <summary>
	/// Runs when the drop tween ends, or at once when the island is snapped.
	/// </summary>
	void OnIslandTweenComplete() {
		islandInPosition = true;

		if (pendingUpgradeZone.HasValue) {
			ShowPendingZoneUpgradeBubble();
		}

		OnboardingManager.Singleton.OnEnterScreen(ScreenType.IslandView);
	}

	/// <summary>
	/// Returns false whenever gifts are pending. Otherwise the result is true only if every zone of
	/// the current island is maxed; for example, with 4 zones and 3 maxed it is false. If the
	/// player has been to as many islands as the configured order lists, the flag is reset to false
	/// and a one-time message is shown. If not, Update is muted and the island-complete popup
	/// opens.
	/// </summary>
	bool CheckFullyUpgraded() {

		if (UserState.CurrentPlayer.pendingGifts > 0) {
			fullyUpgraded = false;
			return fullyUpgraded;
		} else {
			fullyUpgraded = true;
			foreach (ZoneConfig zone in UserState.CurrentPlayer.currIslandConfig.zones.Values) {
				fullyUpgraded = fullyUpgraded && UserState.CurrentPlayer.IsZoneMaxedOut(zone.zoneType);
			}

			if (fullyUpgraded) {
				// All islands used up, so there is nowhere to move on to and the view stays
				// usable.
				if (GameConfig.Instance.islandOrder.Count == UserState.CurrentPlayer.islandHistory.Count) {
					fullyUpgraded = false;

					// show bravo message once
					if (PlayerPrefs.GetInt("AllDoneMessageShown") == 0) {
						// PlayerPrefs.GetInt returns 0 for a missing key, so the message appears
						// only the first time.
						PlayerPrefs.SetInt("AllDoneMessageShown", 1);
						ErrorMessage.Display("All done for now!", "We're working hard on adding more islands, check back soon.", "OK");
					}
				} else {
					supressRegularUpdateLogic = true;
					ShowIslandCompletePopup();
				}
			}
		}


		return fullyUpgraded;
	}

	/// <summary>
	/// Reports the click and closes any open bubbles or heal popup, then dispatches. Build and Raid
	/// are left out of the closing step because their own cases toggle those same panels.
	/// </summary>
	void handleActionBarClick(ActionButtonType button) {
		GameOpsUtils.ReportEvent("button_clicked", "button", "action_bar_" + button);

		if (button != ActionButtonType.Build && upgradeButtonsVisible) {
			HideUpgradeButtons();
			UIManager.Instance.ShowSideBar();
			UIManager.Instance.EnableShowBouncyNotification();
			UIManager.Instance.ShowCurrentPlayerBar();
		}

		if (button != ActionButtonType.Raid && healPopupVisible) {
			ToggleHealPopup();
		}

		switch (button) {
			case ActionButtonType.Build:
				ShowUpgradeButtons();
				break;

			case ActionButtonType.Raid:
				// While the creature has wounds, Raid opens or closes the heal bubble instead of
				// fetching targets.
				if (UserState.CurrentPlayer.creatureWoundCount > 0) {
					ToggleHealPopup();
				} else {
					FetchRaidTargets();
				}
				break;


			case ActionButtonType.Spin:
				// Dismiss comes before the screen change; it tears down this view and destroys it
				// a second later.
				Dismiss();
				GameManager.Instance.GoToScreen(ScreenType.Roulette);
				break;

			case ActionButtonType.Inbox:
				ShowInbox();
				break;

			case ActionButtonType.Friends:
				ShowFriendsPopup();
				break;

			case ActionButtonType.Collection:
				Dismiss();
				GameManager.Instance.GoToScreen(ScreenType.Collection);
				break;

			case ActionButtonType.Abilities:
				ShowCreatureStats();
				break;

			case ActionButtonType.Achievements:
				ShowAchievementsPopup();
				break;
					
			case ActionButtonType.Creature:
				UIManager.Instance.ActionBar.ToggleOptionButtons(ActionButtonType.Creature);
				break;

			case ActionButtonType.More:
				UIManager.Instance.ActionBar.ToggleOptionButtons(ActionButtonType.More);
				break;
				
			// Collapses the More group and swaps the Less button back to More.
			case ActionButtonType.Less:
				UIManager.Instance.ActionBar.HideOptionButtons(ActionButtonType.More);
				UIManager.Instance.ActionBar.ReplaceButton(ActionButtonType.Less, ActionButtonType.More);
				break;

			case ActionButtonType.Wardrobe: 
				ShowWardrobe();
				break;

			// With a token, goes straight to the daily bonus. Without one, it shows a countdown
			// bubble instead.
			case ActionButtonType.DailyBonus: 
				if (UserState.CurrentPlayer.pachinkoTokensBalance > 0) {
					GoToDailyBonus();
				} else {
					UIManager.Instance.ActionBar.ShowOptionButtons(ActionButtonType.More);
					HideUpgradeButtons();
					// Seconds until the next token. For example, a refill time of 1000 and a
					// server time of 940 give 60.
					int secondsUntilNextToken = UserState.CurrentPlayer.pachinkoTokensRefillTime - GameState.Instance.EstimatedServerTime;
					UIManager.Instance.ActionBar.ShowBubbleOverButton(ActionButtonType.DailyBonus, "The daily bonus will be available again in " + Utils.SecondsToTimerString2(secondsUntilNextToken));
				}
				break;


		}
	}

	/// <summary>
	/// Toggles the heal bubble. On first open it loads the prefab, parents it to the creature and
	/// sets it 4.5 units above.
	/// </summary>
	public void ToggleHealPopup() {
		if (healPopupVisible) {
			if (creatureHealBubble != null) creatureHealBubble.Hide();
			healPopupVisible = false;
		} else {
			healPopupVisible = true;
			if (creatureHealBubble == null) {
				creatureHealBubble = (Instantiate(Resources.Load("UI/CreatureHealBubble")) as GameObject).GetComponent<CreatureHealBubble>();
				creatureHealBubble.transform.parent = islandManager.creature.transform;
				creatureHealBubble.transform.localPosition = Vector3.up * 4.5f;
			} 

			creatureHealBubble.Show();
		}

	}

	/// <summary>
	/// Shows the bubble for the saved pending zone. It reuses a popup already under that zone,
	/// inactive ones included, or creates one under the zone's BubbleHotSpot child and hooks its
	/// button to UpgradeButtonClicked.
	/// </summary>
	void ShowPendingZoneUpgradeBubble() {
		if (pendingUpgradeZone.HasValue) {
			ZoneUpgradePopup[] zoneUpgradePopups = islandManager.zones[pendingUpgradeZone.Value].GetComponentsInChildren<ZoneUpgradePopup>(true);
			if (zoneUpgradePopups.Length == 0) {
				ZoneUpgradePopup zoneUpgradePopup = (Instantiate(Resources.Load("UI/ZoneUpgradeBubble")) as GameObject).GetComponent<ZoneUpgradePopup>();
				zoneUpgradePopup.transform.parent = islandManager.zones[pendingUpgradeZone.Value].Find("BubbleHotSpot");
				zoneUpgradePopup.transform.localPosition = Vector3.zero;
				zoneUpgradePopup.upgradeButton.OnClickUIItem += UpgradeButtonClicked;
				zoneUpgradePopup.Show(pendingUpgradeZone.Value);
			} else {
				zoneUpgradePopups[0].Show(pendingUpgradeZone.Value);
			}
		}
	}

	/// <summary>
	/// Works as a toggle. If the bubbles are open or the island is fully upgraded, it closes them,
	/// keeping the pending-upgrade bubble, and restores the bars. Otherwise it opens a bubble on
	/// each zone, adds the underlay, hides the bars and shows the progress box after 0.3 seconds.
	/// </summary>
	public void ShowUpgradeButtons() {

		if (upgradeButtonsVisible || fullyUpgraded) {
			HideUpgradeButtons(false, true);
			UIManager.Instance.ShowSideBar();
			UIManager.Instance.EnableShowBouncyNotification();
			UIManager.Instance.ShowCurrentPlayerBar();
			return;
		}

		upgradeButtonsVisible = true;
		foreach (KeyValuePair<ZoneType, Transform> pair in islandManager.zones) {
			ZoneType zone = pair.Key;
			Transform zoneTransform = pair.Value;
			ZoneUpgradePopup[] zoneUpgradePopups = zoneTransform.GetComponentsInChildren<ZoneUpgradePopup>(true);
			if (zoneUpgradePopups.Length == 0) {
				ZoneUpgradePopup zoneUpgradePopup = (Instantiate(Resources.Load("UI/ZoneUpgradeBubble")) as GameObject).GetComponent<ZoneUpgradePopup>();
				zoneUpgradePopup.transform.parent = zoneTransform.Find("BubbleHotSpot");
				zoneUpgradePopup.transform.localPosition = Vector3.zero;
				zoneUpgradePopup.upgradeButton.OnClickUIItem += UpgradeButtonClicked;
				zoneUpgradePopup.Show(zone);
			} else {
				// The search includes inactive popups, so a reused one is activated again before
				// Show.
				zoneUpgradePopups[0].gameObject.SetActive(true);
				zoneUpgradePopups[0].GetComponent<ZoneUpgradePopup>().Show(zone);
			}
		}

		if (zoneUpgradeButtonsUnderlay == null) {
			zoneUpgradeButtonsUnderlay = (Instantiate(Resources.Load("UI/ZoneUpgradeButtonsUnderlay")) as GameObject).GetComponent<tk2dUIItem>();
			// The underlay's click comes back into this method, and the early branch then closes
			// everything.
			zoneUpgradeButtonsUnderlay.OnClick += ShowUpgradeButtons;
		}

		UIManager.Instance.HideSideBar(0f);
		UIManager.Instance.HideBouncyNotification();
		UIManager.Instance.HideCurrentPlayerBar();

		Utils.DelayedCall(transform, 0.3f, () => {
			UIManager.Instance.ShowIslandProgressBox(false);
		});

	}

	/// <summary>
	/// Destroys the underlay and hides the active popup under each zone click area.
	/// GetComponentInChildren without an argument skips inactive objects, so popups already
	/// switched off are not touched.
	/// </summary>
	public void HideUpgradeButtons(bool upgradePurchased = false, bool excludePendingUpgrade = false) {

		upgradeButtonsVisible = false;
		if (zoneUpgradeButtonsUnderlay != null) {
			Destroy(zoneUpgradeButtonsUnderlay.gameObject);
			zoneUpgradeButtonsUnderlay = null;
		}

		ZoneClickArea[] clickAreas = island.GetComponentsInChildren<ZoneClickArea>(true);
		foreach (ZoneClickArea clickArea in clickAreas) {
			ZoneUpgradePopup popup = clickArea.transform.parent.GetComponentInChildren<ZoneUpgradePopup>();
			if (popup != null) {
				// A popup is hidden unless all three hold: exclusion was asked for, an upgrade is
				// pending, and this popup belongs to that zone. That keeps the pending zone's
				// bubble showing.
				if (!excludePendingUpgrade || UserState.CurrentPlayer.pendingZoneUpgrade == null || popup.zoneType != UserState.CurrentPlayer.pendingZoneUpgrade.zoneName) {
					popup.Hide();
				}
			} 
		}

		UIManager.Instance.HideIslandProgressBox();

	}

	/// <summary>
	/// The zone comes from the popup that owns the clicked button. Only one upgrade can be pending
	/// at a time, so a second one opens the hurry popup instead.
	/// </summary>
	void UpgradeButtonClicked(tk2dUIItem item) {
		Utils.TweenButtonClicked(item.transform);
		ZoneType zone = item.transform.parent.GetComponent<ZoneUpgradePopup>().zoneType;
		if (UserState.CurrentPlayer.pendingZoneUpgrade != null) {
			ShowHurryPopup();
		} else {
			InitiateZoneUpgrade(zone);
			Dictionary<string, object> properties = new Dictionary<string, object>();
			properties["button"] = "zone_upgrade";
			properties["zone"] = zone.ToString();
			// The cost is read again for the report. When the gold is short, this is reported even
			// though the purchase has not gone through.
			properties["cost"] = UserState.CurrentPlayer.GetUpgradeCost(zone);
			GameOpsUtils.ReportEvent("button_clicked", properties);
		}
	}

	/// <summary>
	/// Records the cost and zone first, so that the callbacks and the overload with no parameters
	/// can use them. If gold is short, it opens the buy popup with the missing amount. Otherwise it
	/// takes the gold locally before the server replies.
	/// </summary>
	public void InitiateZoneUpgrade(ZoneType zoneToUpgrade) { 

		int upgradeCost = UserState.CurrentPlayer.GetUpgradeCost(zoneToUpgrade);
		lastUpgradeCost = upgradeCost;
		pendingUpgradeZone = zoneToUpgrade;

		if (UserState.CurrentPlayer.goldBalance < upgradeCost) {

			BuyResourcesPopup buyResourcesPopup = UIManager.Instance.GetBuyResourcesPopup();
			// Example: a cost of 500 with a balance of 320 gives 180. Mathf.Max keeps the amount
			// from going below zero.
			int missingGold = Mathf.Max(0, Mathf.CeilToInt(upgradeCost - UserState.CurrentPlayer.goldBalance));
			buyResourcesPopup.InitForMissingResources(missingGold, 0, InitiateZoneUpgrade, BuyResourcesCanceled);

		} else if (!upgradeButtonClicked) {

			UserState.CurrentPlayer.goldBalance -= upgradeCost;
			upgradeButtonClicked = true;

			NetworkManager.Instance.InitiateZoneUpgrade(zoneToUpgrade, OnInitiateZoneUpgradeCompleted);
		}
	}

	/// <summary>
	/// Retry callback for the buy popup. It reads pendingUpgradeZone, which BuyResourcesCanceled
	/// clears.
	/// </summary>
	public void InitiateZoneUpgrade() {
		InitiateZoneUpgrade(pendingUpgradeZone.Value);
	}

	/// <summary>
	/// Reports the result and releases the click guard. On success it only closes the bubbles; the
	/// build itself finishes later, when Update sees the timer run out and calls
	/// CompleteZoneUpgrade.
	/// </summary>
	void OnInitiateZoneUpgradeCompleted(NetworkResponse response) {

		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties["success"] = response.IsSuccessful;
		properties["reason"] = response.IsSuccessful ? string.Empty : response.FailureReason;
		properties["zone"] = pendingUpgradeZone.Value;
		properties["cost"] = lastUpgradeCost;
		GameOpsUtils.ReportEvent("zone_upgrade_init", properties);

		upgradeButtonClicked = false;
		if (!response.IsSuccessful) {
			// The gold taken off before the request is given back.
			UserState.CurrentPlayer.goldBalance += lastUpgradeCost;
			UIManager.Instance.ShowActionBar(true, 0.5f);
			UIManager.Instance.ShowSideBar();
			ErrorMessage.Display("Upgrading failed", response.FailureReason, "OK");
		} else {
			HideUpgradeButtons(true, true);
			UIManager.Instance.ShowSideBar();
			UIManager.Instance.EnableShowBouncyNotification();
			UIManager.Instance.ShowCurrentPlayerBar();

			// The event name carries the running total of purchased upgrades.
			GameOps.ReportAppsFlyerEvent("zone_upgraded_" + UserState.CurrentPlayer.TotalZoneUpgradesPurchased, "1");
		}
	}

	void BuyResourcesCanceled() {
		pendingUpgradeZone = null;
		UIManager.Instance.ShowActionBar(true, 0.5f);
		UIManager.Instance.ShowSideBar();
	}

	/// <summary>
	/// The guard stops a repeat call. Input stays blocked until the reply or the end of the
	/// animation, and the zone is taken from the player's pending upgrade, which must exist.
	/// </summary>
	public void CompleteZoneUpgrade(bool hurryUp = false) {

		if (!zoneVisualUpgradeInProgress) {
			zoneVisualUpgradeInProgress = true;

			UIManager.Instance.DisableUIInteractions();
			lastHurryUp = hurryUp;
			pendingUpgradeZone = UserState.CurrentPlayer.pendingZoneUpgrade.zoneName;
			NetworkManager.Instance.CompleteZoneUpgrade(OnZoneUpgradeCompleted, hurryUp);
		}
	}

	/// <summary>
	/// On success it lays out a timeline. UpgradeZone returns a delay d, and three seconds are
	/// added. Particles and the XP label start at d+2.5, the player bar at d+3, the XP bar at d+4,
	/// input and any gift at d+5, and the bars and onboarding event at d+6. The progress box
	/// appears at 1 s, updates at 2 s and hides at 3.7 s. For example, with d = 1 input returns at
	/// 6 s. On failure it restores the bars and input at once.
	/// </summary>
	void OnZoneUpgradeCompleted(NetworkResponse response) {
		zoneVisualUpgradeInProgress = false;

		Dictionary<string, object> properties = new Dictionary<string, object>();
		properties["success"] = response.IsSuccessful;
		properties["reason"] = response.IsSuccessful ? string.Empty : response.FailureReason;
		properties["zone"] = pendingUpgradeZone.Value.ToString();
		properties["cost"] = lastUpgradeCost;
		properties["hurry_up"] = lastHurryUp;
		GameOpsUtils.ReportEvent("zone_upgrade_complete", properties);

		if (response.IsSuccessful) {
			UIManager.Instance.HideActionBar();
			UIManager.Instance.HideSideBar(0.1f);
			// Marks the zone as selected for the animation; it is cleared at the end of the chain.
			islandManager.SetSelectedZone(pendingUpgradeZone);
			Utils.DelayedCall(transform, 0.2f, () => {
				HideUpgradeButtons();
				UIManager.Instance.HideSideBar(0f);
				UIManager.Instance.HideBouncyNotification();
				UIManager.Instance.HideCurrentPlayerBar();
			});


			float animationDelay = islandManager.UpgradeZone(pendingUpgradeZone.Value);

			// show island progress bar after 1 second
			Utils.DelayedCall(transform, 1f, () => {
				UIManager.Instance.ShowIslandProgressBox(true);
			});

			// update island progress after 2 seconds
			Utils.DelayedCall(transform, 2f, UIManager.Instance.islandProgressBox.UpdatePercent);

			// hide progress bar after 3.7 seconds
			Utils.DelayedCall(transform, 3.7f, UIManager.Instance.HideIslandProgressBox);

			// more delay for showing xp particles
			animationDelay += 3f;

			// The zone's HotSpot child is where the particles and the label start.
			Transform hitSpot = islandManager.zones[pendingUpgradeZone.Value].Find("HotSpot");
			ResourceParticleSpawner.SpawnResourceParticles(ResourceType.XP, 5, hitSpot.position, UIManager.Instance.GetResourceDefaultTargetPosition(ResourceType.XP), animationDelay - 0.5f, 1.0f, 1.0f);
			
			// Cleared after its last use here; none of the delayed callbacks below read it.
			pendingUpgradeZone = null;
			bool levelUp = response.ResponseData.GetBoolean("creatureLeveledUp");
			int xpEarned = response.ResponseData.GetInt("xpEarned");
			
			Utils.BounceAndFadeLabel(string.Format("+{0} XP", xpEarned), hitSpot.position, 0.7f, null, null, animationDelay - 0.5f, 2f);

			Utils.DelayedCall(transform, animationDelay, () => {
				UIManager.Instance.ShowCurrentPlayerBar();

				Utils.DelayedCall(transform, 1f, () => {
					UIManager.Instance.currentPlayerBar.xpBar.UpdateXpForLocalPlayer(levelUp);
				});

				Utils.DelayedCall(transform, 2f, () => {
					UIManager.Instance.EnableUIInteractions();

					if (UserState.CurrentPlayer.pendingGifts > 0) {
						islandManager.SpawnGift(true);
					}
				});

				Utils.DelayedCall(transform, 3f, () => {
					UIManager.Instance.ShowSideBar();
					UIManager.Instance.EnableShowBouncyNotification();
					UIManager.Instance.ShowCurrentPlayerBar();
					islandManager.SetSelectedZone(null);
					OnboardingManager.Singleton.OnEvent("BuildCompleted");
				});
			});
		} else {
			UIManager.Instance.ShowActionBar(true, 0.5f);
			UIManager.Instance.ShowSideBar();
			UIManager.Instance.EnableShowBouncyNotification();
			UIManager.Instance.ShowCurrentPlayerBar();
			UIManager.Instance.EnableUIInteractions();
		}
	}

	/// <summary>
	/// Plays the move to the next island. The spaceship drops in, the creature boards, this island
	/// slides left while the next slides in from the right, the ship flies off, and the creature
	/// lands on the new island. After that, this view is dismissed and the new island's view is
	/// shown without a tween.
	/// </summary>
	public void MoveToNextWorld() {
		spaceship = Instantiate(Resources.Load("Creature/Spaceship")) as GameObject;
		spaceship.transform.parent = island.transform;
		spaceship.transform.localScale = Vector3.one;

		UIManager.Instance.HideActionBar();

		spaceship.transform.position = Vector3.up * 15f;
		// Drops with an elastic ease from y = 15 to 20% of the screen height.
		HOTween.To(spaceship.transform, 1.5f, new TweenParms().Prop("position", 0.2f * tk2dCamera.Instance.ScreenExtents.height * Vector3.up).Ease(EaseType.EaseOutElastic, 1f, 1f));
		// After 2 seconds, the ship bobs 0.2 units up and down without end.
		HOTween.To(spaceship.transform, 1f, new TweenParms().Prop("localPosition", new PlugVector3Y(0.2f, true)).Loops(-1, LoopType.YoyoInverse).Ease(EaseType.EaseInOutSine).Delay(2f));

		// Puts the creature on the spaceship's sorting layer so it draws together with the ship
		// while boarding.
		islandManager.creature.GetComponent<Renderer>().sortingLayerName = "Spaceship";
		islandManager.creature.GetComponent<Renderer>().sortingOrder = 2;

		Sequence mySequence = new Sequence();
		mySequence.AppendInterval(1f);
		mySequence.AppendCallback(() => {
			// Reparented to the ship, so from here on its local tweens are relative to the ship.
			islandManager.creature.transform.parent = spaceship.transform;
			islandManager.creature.GetComponent<Renderer>().sortingOrder = 0;
		});
		mySequence.AppendCallback(() => {
			HOTween.To(islandManager.creature.transform, 0.3f, new TweenParms().Prop("localPosition", Vector3.up * 1.5f).Ease(EaseType.EaseOutCubic));
		});
		mySequence.AppendInterval(0.4f);
		mySequence.AppendCallback(() => {
			HOTween.To(islandManager.creature.transform, 0.2f, new TweenParms().Prop("localPosition", Vector3.up * 0.3f).Ease(EaseType.EaseOutCubic));
		});
		mySequence.AppendInterval(1f);
		mySequence.AppendCallback(() => {

			IslandManager nextIsland = GameManager.Instance.GetNextPlanet(UserState.CurrentPlayer);
			
			Vector3 nextIslandTargetPos = nextIsland.transform.position;
			// One screen width to the left of this view's current position. The next island starts
			// one width to its right and tweens back to where it was placed.
			Vector3 currIslandTargetPos = transform.position + tk2dCamera.Instance.ScreenExtents.width * Vector3.left;
			nextIsland.transform.position += tk2dCamera.Instance.ScreenExtents.width * Vector3.right;
			
			HOTween.To(transform, 1f, new TweenParms().Prop("position", currIslandTargetPos).Ease(EaseType.EaseInSine));
			// A relative move 20 units up, one second in, once the slide left has finished.
			HOTween.To(transform, 0.1f, new TweenParms().Prop("position", Vector3.up * 20f, true).Ease(EaseType.EaseInSine).Delay(1f));
			HOTween.To(nextIsland.transform, 1f, new TweenParms().Prop("position", nextIslandTargetPos).Ease(EaseType.EaseOutBack).Delay(3f));
			
			// Stops the endless bob before the four-loop bounce, and detaches the ship so it no
			// longer follows this view as it slides away.
			HOTween.Kill(spaceship.transform);
			HOTween.To(spaceship.transform, 0.5f, new TweenParms().Prop("localPosition", new PlugVector3Y(1.2f, true)).Loops(4, LoopType.YoyoInverse).Ease(EaseType.EaseInOutSine));
			spaceship.transform.parent = null;

			// fly away
			Sequence flyAwaySeq = new Sequence();
			flyAwaySeq.Append(HOTween.To(spaceship.transform, 1f, new TweenParms().Prop("localPosition", new PlugVector3X(0.2f * tk2dCamera.Instance.ScreenExtents.width)).Ease(EaseType.EaseInOutSine)));
			flyAwaySeq.Append(HOTween.To(spaceship.transform, 2f, new TweenParms().Prop("localPosition", new PlugVector3X(-0.3f * tk2dCamera.Instance.ScreenExtents.width)).Ease(EaseType.EaseInOutSine)));
			// The final leg drops the ship one screen height below where it is when the sequence
			// is built.
			flyAwaySeq.Append(HOTween.To(spaceship.transform, 1f, new TweenParms().Prop("localPosition", new Vector3(0f, spaceship.transform.position.y - tk2dCamera.Instance.ScreenExtents.height)).Ease(EaseType.EaseInOutSine)));
			flyAwaySeq.Play();


			// 3.3 seconds in, the creature is lifted to 30% of the screen height. SetCreature then
			// hands it to the next island and it settles onto that island's hotspot, and last this
			// view is dismissed.
			Sequence mySeq = new Sequence();
			mySeq.AppendInterval(3.3f);
			mySeq.AppendCallback(() => {
				HOTween.To(islandManager.creature.transform, 0.3f, 
				           new TweenParms().Prop("position", new Vector3(0f, 0.3f * tk2dCamera.Instance.ScreenExtents.height)).Ease(EaseType.EaseOutCubic));
			});
			mySeq.AppendInterval(0.3f);
			mySeq.AppendCallback(() => {
				nextIsland.SetCreature(islandManager.creature);
				HOTween.To(islandManager.creature.transform, 0.2f, 
				           new TweenParms().Prop("localPosition", nextIsland.CreatureHotspot.localPosition).Ease(EaseType.EaseInCubic));
			});
			mySeq.AppendInterval(0.3f);
			mySeq.AppendCallback(() => {
				Dismiss();
				nextIsland.islandView.Show(true, false, 0.5f);
				UIManager.Instance.ShowResourceBars();
				UIManager.Instance.ShowSideBar();

				fullyUpgraded = false;
			});
			mySeq.Play();
		});
		mySequence.Play();
	}

	/// <summary>
	/// Opening a gift can leave no gifts pending, so the full-upgrade check runs again after 3
	/// seconds.
	/// </summary>
	public void OnGiftOpenComplete() {
		islandManager.creature.Nod();
		UIManager.Instance.ShowActionBar(true, 0.5f);

		Utils.DelayedCall(transform, 3f, () => {
			CheckFullyUpgraded();
		});
	}

	void ShowHurryPopup() {
		HurryUpgradePopup hurryUpgradePopup = (Instantiate(Resources.Load("UI/HurryUpgradePopup")) as GameObject).GetComponent<HurryUpgradePopup>();
		hurryUpgradePopup.Show();
	}

	/// <summary>
	/// Follows the same pattern as the other full-screen popups: close the bubbles, lower the
	/// island, hide the UI, add the underlay, and open the popup after 0.6 seconds, once the
	/// 0.5-second lowering tween is done.
	/// </summary>
	public void ShowCreatureStats(bool justLeveledUp = false) {

		HideUpgradeButtons();
		TweenToBottomOfScreen();
		UIManager.Instance.HideAll();
		UIManager.Instance.ShowPopupUnderlay(0.5f);

		Utils.DelayedCall(transform, 0.6f, () => {
			CreatureStatsPopup statsPopup = (Instantiate(Resources.Load("UI/CreatureStats/CreatureStatsPopup")) as GameObject).GetComponent<CreatureStatsPopup>();
			statsPopup.Show(justLeveledUp);
		});
	}

	public void ShowAchievementsPopup() {

		HideUpgradeButtons();
		TweenToBottomOfScreen();
		UIManager.Instance.HideSideBar(0.1f);
		UIManager.Instance.HideActionBar();
		UIManager.Instance.HideCurrentPlayerBar();
		UIManager.Instance.HideBouncyNotification();
		UIManager.Instance.ShowPopupUnderlay(0.5f);

		Utils.DelayedCall(transform, 0.6f, () => {
			AchievementsPopup achievementsPopup = (Instantiate(Resources.Load("UI/Achievements/AchievementsPopup")) as GameObject).GetComponent<AchievementsPopup>();
			achievementsPopup.Show(true, true);
		});
	}

	/// <summary>
	/// Hides the bar, blocks input and lifts the island off screen while the target list is
	/// requested.
	/// </summary>
	void FetchRaidTargets() {
		UIManager.Instance.HideActionBar();
		UIManager.Instance.DisableUIInteractions();

		HidePlanet();
		NetworkManager.Instance.FetchRaidTargets(FetchRaidTargetsCompleted);
	}

	/// <summary>
	/// On success, the screen change is scheduled on UIManager's transform rather than on this
	/// object, which Dismiss destroys. On failure, the bar and input come back and the error is
	/// shown.
	/// </summary>
	void FetchRaidTargetsCompleted(NetworkResponse response) {
		if (response.IsSuccessful) {
			
			Dismiss();

			Utils.DelayedCall(UIManager.Instance.transform, 0.2f, () => {
				TargetScreenData data = new TargetScreenData();
				data.networkResponse = response;
				GameManager.Instance.GoToScreen(ScreenType.TargetSelect, data);
			});


		} else {
			UIManager.Instance.ShowActionBar(true, 0.5f);
			UIManager.Instance.EnableUIInteractions();
			ErrorMessage.Display("Error", response.FailureReason, null);
		}
	}

	public void GoToDailyBonus() {
		Dismiss();
		GameManager.Instance.GoToScreen(ScreenType.Pachinko);
	}

	/// <summary>
	/// Clearing islandInPosition stops Update from starting an upgrade completion while the island
	/// is lowered, and makes the next Show tween it back.
	/// </summary>
	void TweenToBottomOfScreen() {
		HideUpgradeButtons();
		island.transform.DOMove(Vector3.down * 8f, 0.5f).SetEase(Ease.OutBack).SetEase(Ease.OutBack);
		islandInPosition = false;
	}

	void TweenOutOfScreen() {
		HideUpgradeButtons();
		island.transform.DOMove(Vector3.down * 16f, 0.5f).SetEase(Ease.OutBack).SetEase(Ease.OutBack);
		islandInPosition = false;
	}

	void ShowInbox() {
		HideUpgradeButtons();
		TweenToBottomOfScreen();
		UIManager.Instance.HideAll();
		UIManager.Instance.ShowPopupUnderlay(0.5f);

		Utils.DelayedCall(transform, 0.6f, () => {
			InboxPopup inboxPopup = (Instantiate(Resources.Load("UI/InboxPopup")) as GameObject).GetComponent<InboxPopup>();
			inboxPopup.Show();
		});
	}

	/// <summary>
	/// Input stays blocked for 1.5 seconds, after which the island is lowered and the popup opens.
	/// </summary>
	public void ShowIslandCompletePopup() {
		
		HideUpgradeButtons();
		UIManager.Instance.HideAll();
		UIManager.Instance.DisableUIInteractions();

		Utils.DelayedCall(transform, 1.5f, () => {
			UIManager.Instance.EnableUIInteractions();

			TweenToBottomOfScreen();

			IslandCompletePopup islandCompletePopup = (Instantiate(Resources.Load("UI/IslandCompletePopup")) as GameObject).GetComponent<IslandCompletePopup>();
			islandCompletePopup.Init();
		});

	}

	/// <summary>
	/// Show blocked input before calling this; it is released after 2.5 seconds. A stolen-gold
	/// event takes precedence over successful defences. With neither, only the underlay appears.
	/// </summary>
	void ShowSessionStartPopup() {
		
		HideUpgradeButtons();
		UIManager.Instance.HideAll();

		Utils.DelayedCall(transform, 2.5f, () => {
			UIManager.Instance.ShowPopupUnderlay(0.5f);
			UIManager.Instance.EnableUIInteractions();
			if (UserState.CurrentPlayer.eventsSinceLastSession.goldStolenByUserName != null) {
				SessionStartStolenItem stolenItem = (Instantiate(Resources.Load("UI/SessionStartPopup/SessionStartStolenItem")) as GameObject).GetComponent<SessionStartStolenItem>();
				stolenItem.Init();
			} else if (UserState.CurrentPlayer.eventsSinceLastSession.defendedSuccessfully > 0) {
				SessionStartWinsItem winsItem = (Instantiate(Resources.Load("UI/SessionStartPopup/SessionStartWinsItem")) as GameObject).GetComponent<SessionStartWinsItem>();
				winsItem.Init();
			}
		});

	}

	void ShowFriendsPopup() {
		
		HideUpgradeButtons();
		TweenToBottomOfScreen();
		UIManager.Instance.HideAll();

		Utils.DelayedCall(transform, 0.5f, () => {
			FriendsLeaderboardPopup friendsPopup = (Instantiate(Resources.Load("UI/FriendsPopup/FriendsLeaderboardPopup")) as GameObject).GetComponent<FriendsLeaderboardPopup>();
			friendsPopup.Show();
		});

	}

	/// <summary>
	/// Five main buttons. Creature opens Abilities, Wardrobe and Collection; More opens Inbox,
	/// Achievements, Friends and DailyBonus. Clicks go to handleActionBarClick.
	/// </summary>
	public void ShowIslandViewActionBar() {
		Debug.LogWarning("show action bar");
		if (UIManager.Instance) {
			UIManager.Instance.InitActionBar(new ActionBar.ActionButtonHandlerDelegate(handleActionBarClick), true, 0.9f, 
			                                 new ActionButtonType[] {ActionButtonType.Build, ActionButtonType.Raid, ActionButtonType.Spin, ActionButtonType.Creature, ActionButtonType.More});
			UIManager.Instance.ActionBar.AddOptionButtons(ActionButtonType.Creature, 0.9f, 
			                                              new ActionButtonType[] {ActionButtonType.Abilities, ActionButtonType.Wardrobe, ActionButtonType.Collection});
			UIManager.Instance.ActionBar.AddOptionButtons(ActionButtonType.More, 0.9f, 
			                                              new ActionButtonType[] {ActionButtonType.Inbox, ActionButtonType.Achievements, ActionButtonType.Friends, ActionButtonType.DailyBonus});
			UIManager.Instance.SetActionBarAnimationCompleteOnboardingEventName("IslandViewShow");
		}
	}

	/// <summary>
	/// The wardrobe is created at once but shown only after 0.5 seconds.
	/// </summary>
	void ShowWardrobe() {
		HideUpgradeButtons();
		TweenToBottomOfScreen();
		TweenOutOfScreen();
		UIManager.Instance.HideAll();
		UIManager.Instance.ShowResourceBars();

		UIManager.Instance.ShowPopupUnderlay(0.5f);

		Wardrobe wardrobe = (Instantiate(Resources.Load("Wardrobe/Wardrobe")) as GameObject).GetComponent<Wardrobe>();
		Utils.DelayedCall(transform, 0.5f, () => {
			wardrobe.Show();
		});
	}

	/// <summary>
	/// Runs every frame unless muted. It hides the bar while gifts are pending or the island is
	/// full, and updates the skill-point badge. It completes an upgrade whose timer has run out,
	/// and refreshes the daily-bonus countdown.
	/// </summary>
	void Update() {

		if (supressRegularUpdateLogic) return;

		if (UIManager.Instance.ActionBar != null) {
			if (UserState.CurrentPlayer.pendingGifts > 0 || fullyUpgraded) {
				UIManager.Instance.HideActionBar();
			}
		}

		if (UserState.CurrentPlayer.UnassignedSkillPoints > 0) {
			UIManager.Instance.SetActionBarBadge(ActionButtonType.Abilities, UserState.CurrentPlayer.UnassignedSkillPoints.ToString());
		} else {
			UIManager.Instance.SetActionBarBadge(ActionButtonType.Abilities, null);
		}

		// Completion waits until the island is resting and no completion request is in flight.
		if (UserState.CurrentPlayer.pendingZoneUpgrade != null && UserState.CurrentPlayer.pendingZoneUpgrade.TimeLeft <= 0 && 
			!zoneVisualUpgradeInProgress && islandInPosition) {
			CompleteZoneUpgrade();
		}

		if (UIManager.Instance.ActionBar != null) {
			if (UserState.CurrentPlayer.pachinkoTokensBalance > 0) {
				UIManager.Instance.ActionBar.UpdateButtonTimer(ActionButtonType.DailyBonus, null);
			} else {
				int secondsUntilNextToken = UserState.CurrentPlayer.pachinkoTokensRefillTime - GameState.Instance.EstimatedServerTime;
				UIManager.Instance.ActionBar.UpdateButtonTimer(ActionButtonType.DailyBonus, Utils.SecondsToTimerString(secondsUntilNextToken, false));
			}
		}

	}

	/// <summary>
	/// Kills any running DOTween on the island, such as the drop tween, before sending it back up
	/// to the hide position.
	/// </summary>
	public void HidePlanet() {
		if (islandInPosition) {
			islandInPosition = false;
			DOTween.Kill(island.transform);
			island.transform.DOMove(islandHidePos, 0.7f).SetEase(Ease.OutBack).SetEase(Ease.InBack);
			UIManager.Instance.HideCurrentPlayerBar();
			UIManager.Instance.HideBouncyNotification();
		}
	}

	/// <summary>
	/// Closes every panel this view opened and hides the island. The island is a child of this
	/// object, so the 1-second delay leaves time for the 0.7-second hide tween before both are
	/// destroyed.
	/// </summary>
	public void Dismiss() {
		if (zoneUpgradeButtonsUnderlay != null) {
			Destroy(zoneUpgradeButtonsUnderlay.gameObject);
			zoneUpgradeButtonsUnderlay = null;
		}

		UIManager.Instance.DismissActionBar();
		UIManager.Instance.HideCurrentPlayerBar();
		UIManager.Instance.HideBouncyNotification();
		HideUpgradeButtons();
		islandManager.Dismiss();
		if (islandInPosition) {
			HidePlanet();
		}
		Destroy(gameObject, 1f);
	}

}
