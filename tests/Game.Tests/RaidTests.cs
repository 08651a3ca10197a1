/*
 * Plays raids, target discards, the defence reward and revenge against the server's list of other
 * players and its player record. StartOnIsland resets the wound count before boot, and OpenTargets
 * waits for the first target card. RaidFirstTarget sets that target's health, starts the raid, can
 * delete the target mid-raid, and stops the bar three times before waiting for the result or the
 * error. The revenge facts time their taps with RingRed and CrosshairFarFromShip, aiming for a hit
 * or a miss.
 */
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class RaidTests : GameTest {
	void StartOnIsland() {
		WithoutStartEvents();
		Server.Player["creatureWoundCount"] = 0;
		Start();
	}

	void OpenTargets() {
		Tap("UIManager/ActionBar(Clone)/ActionButtonRaid(Clone)");
		// The name label can exist before its text is filled, so the wait requires both the object
		// and non-empty text.
		Assert.True(RunUntil(() => Find("TargetStats(Clone)/userName") != null && Text("TargetStats(Clone)/userName") != ""));
		Run(1);
	}

	// The first target (Blackbeard, 300 gold) is raided; the bar's three stops hit at least 1 each.
	// A target gone before the end has the server refuse the raid's completion.
	void RaidFirstTarget(int targetHealth, bool targetGone = false) {
		// Health is written before Start so the target list carries it. Here 0 gives a won raid
		// and 100 a lost one.
		Server.Others[0]["health"] = targetHealth;
		StartOnIsland();
		OpenTargets();
		Tap("TargetStats(Clone)/bubbleContainer/TargetButtonRaid");
		Assert.True(RunUntil(() => Find("RaidManager/FullscreenButton(Clone)") != null));
		// The target is removed after the raid screen is up. The server knew it when the raid
		// began but not when the raid completes.
		if (targetGone) Server.Others.RemoveAt(0);
		// Three rounds, each waiting 3 units before the tap that stops the bar.
		for (int round = 0; round < 3; round++) {
			Run(3);
			Tap("RaidManager/FullscreenButton(Clone)");
		}
		// Depending on targetGone, this waits for the error text or the result's Done button; the
		// following 8 units let the balance and bars update before any assertions.
		Assert.True(RunUntil(() => Find(targetGone ? "ErrorMessage(Clone)/MessageText" : "RaidResultPopup(Clone)/DoneButton") != null));
		Run(8);
	}

	[Fact]
	public void NoTargetsSaysSoAndBackReturnsToTheIsland() {
		Server.Others.Clear();
		StartOnIsland();
		Tap("UIManager/ActionBar(Clone)/ActionButtonRaid(Clone)");
		Assert.True(RunUntil(() => Text("ErrorMessage(Clone)/TitleText") == "No Targets"));
		Tap("ErrorMessage(Clone)/DismissButton");
		Run(1);
		Tap("UIManager/ActionBar(Clone)/ActionButtonBack(Clone)");
		Assert.True(RunUntil(() => Find("UIManager/ActionBar(Clone)/ActionButtonBuild(Clone)") != null));
	}

	[Fact]
	public void RaidShowsTargetsAndDiscardShowsTheNext() {
		StartOnIsland();
		OpenTargets();
		Assert.Equal("Blackbeard", Text("TargetStats(Clone)/userName"));
		Assert.Equal("300", Text("TargetStats(Clone)/goldField"));
		Assert.Equal("15", Text("TargetStats(Clone)/hitpointsField"));
		Assert.Equal("3", Text("TargetStats(Clone)/levelField"));

		Tap("TargetStats(Clone)/bubbleContainer/TargetButtonDiscard");
		Assert.True(RunUntil(() => Text("TargetStats(Clone)/userName") == "Ghosty"));
		// Discarding a target costs one energy: 20 at boot becomes 19.
		Assert.Equal(19, UserState.CurrentPlayer.energyBalance);

		Run(1);
		Tap("UIManager/ActionBar(Clone)/ActionButtonBack(Clone)");
		Assert.True(RunUntil(() => Find("UIManager/ActionBar(Clone)/ActionButtonRaid(Clone)") != null && Find("TargetSelectManager") == null));
		Assert.Equal(0, Engine.ErrorCount);
	}

	[Fact]
	public void WonRaidShowsTheStolenGoldAndDoneFetchesTargetsAgain() {
		RaidFirstTarget(0);
		Assert.Equal("300", Text("RaidResultPopup(Clone)/Gold/Text"));
		Assert.Equal("raid_popup_title_win", Find("RaidResultPopup(Clone)/Title").GetComponent<tk2dSprite>().CurrentSprite.name);
		// 1000 gold at boot plus Blackbeard's 300 gives 1300, in the player state and on the bar.
		Assert.Equal(1300, UserState.CurrentPlayer.goldBalance);
		Assert.Equal("1300", Text("ResourceBars/GoldBar/ValueText"));

		Tap("RaidResultPopup(Clone)/DoneButton");
		Assert.True(RunUntil(() => Find("RaidManager") == null && Find("TargetStats(Clone)/userName") != null));
		Assert.Equal(0, Engine.ErrorCount);
	}

	[Fact]
	public void LostRaidShowsNoGoldAndKeepsTheBalance() {
		Server.Player["completedTutorial"] = true;
		RaidFirstTarget(100);
		Assert.Equal("0", Text("RaidResultPopup(Clone)/Gold/Text"));
		Assert.Equal("raid_popup_title_lose", Find("RaidResultPopup(Clone)/Title").GetComponent<tk2dSprite>().CurrentSprite.name);
		// A lost raid leaves both the player state and the bar at 1000.
		Assert.Equal(1000, UserState.CurrentPlayer.goldBalance);
		Assert.Equal("1000", Text("ResourceBars/GoldBar/ValueText"));
		Assert.Equal(0, Engine.ErrorCount);
	}

	[Fact]
	public void RefusedRaidCompletionSaysSoAndReturnsToTheIsland() {
		RaidFirstTarget(0, true);
		Assert.Equal("target_not_found", Text("ErrorMessage(Clone)/MessageText"));
		Assert.Null(Find("RaidManager"));
		Assert.NotNull(Find("UIManager/ActionBar(Clone)/ActionButtonRaid(Clone)"));
		Assert.Equal("1000", Text("ResourceBars/GoldBar/ValueText"));
	}

	[Fact]
	public void DefendedItemCollectsTheGems() {
		// The defence count feeds the start message. Collecting takes gems from 20 to 23.
		Server.Player["eventsSinceLastSession"] = new JsonObject { ["defendedSuccessfully"] = 3 };
		Server.Player["pendingGifts"] = 0;
		Start();
		Assert.Equal("You have defended your island from 3 other players!", Text("SessionStartWinsItem(Clone)/messageText"));

		Tap("SessionStartWinsItem(Clone)/CollectButton");
		Assert.True(RunUntil(() => Find("SessionStartWinsItem(Clone)") == null && Find("ActionButtonRaid(Clone)") != null));
		Assert.Equal(23, UserState.CurrentPlayer.gemsBalance);
		// After the collect, the server has dropped the whole eventsSinceLastSession entry.
		Assert.Null(Server.Player["eventsSinceLastSession"]);
		Assert.Equal(0, Engine.ErrorCount);
	}

	const string RevengeButton = "RevengeTarget(Clone)/FullscreenButton(Clone)";

	static bool RingRed() {
		// A non-zero red channel on the medium ring's sprite is read as the ring being red.
		return Find("RevengeTarget(Clone)/Crosshair/CrosshairMedium").GetComponent<tk2dSprite>().color.r > 0;
	}

	static bool CrosshairFarFromShip() {
		// Used to time a tap for a miss: the crosshair is more than 3 world units from the ship.
		return Vector3.Distance(Find("RevengeTarget(Clone)/Crosshair/CrosshairMedium").transform.position, Find("RevengeTarget(Clone)/Spaceship").transform.position) > 3;
	}

	// A discard tap before the reply comes too late: the revenge goes on, with no island bar over it.
	void StartRevenge(bool thenDiscard = false) {
		// pendingGifts is cleared before Start, so the stolen-gold item is the one whose buttons
		// get tapped.
		Server.Player["pendingGifts"] = 0;
		Start();
		Tap("SessionStartStolenItem(Clone)/RevengeButton");
		// The close tap follows the revenge tap with no run in between, so it comes before the
		// server's reply.
		if (thenDiscard) Tap("SessionStartStolenItem(Clone)/CloseButton");
		Assert.True(RunUntil(() => Find("Revenge(Clone)/RevengeTarget(Clone)") != null));
		// With no raid button present, the island's action bar is not shown over the revenge.
		Assert.Null(Find("ActionButtonRaid(Clone)"));
	}

	[Fact]
	public void RevengeHitAfterATutorialMissGetsTheStolenGoldBack() {
		StartRevenge();
		Run(8);
		// The first tap is timed for a miss. The tutorial answers it with the try-again bubble.
		Assert.True(RunUntil(CrosshairFarFromShip, 20));
		Tap(RevengeButton);
		Assert.True(RunUntil(() => Text("RevengeOnboardingPopup(Clone)/Bubble/Text")?.StartsWith("^cF00FTRY AGAIN!") == true, 10));
		Run(3);
		// The medium ring turns red while a tap would hit; the tutorial plays a miss again.
		for (int tries = 0; Find("RevengeSucceededPopup(Clone)/messageText") == null; tries++) {
			Assert.True(tries < 3);
			Assert.True(RunUntil(RingRed, 20));
			Tap(RevengeButton);
			RunUntil(() => Find("RevengeSucceededPopup(Clone)/messageText") != null, 10);
		}
		Assert.Equal("You got\n150 BACK!", Text("RevengeSucceededPopup(Clone)/messageText"));

		Tap("RevengeSucceededPopup(Clone)/DoneButton");
		Assert.True(RunUntil(() => Find("Revenge(Clone)") == null && Find("ActionButtonRaid(Clone)") != null));
		// The 150 won back on top of 1000 gives 1150.
		Assert.Equal("1150", Text("ResourceBars/GoldBar/ValueText"));
		Assert.Equal(0, Engine.ErrorCount);
	}

	[Fact]
	public void RevengeMissAfterTheTutorialShowsTheFailedPopup() {
		// A spent revenge counter set before Start places the revenge past its tutorial, so a miss
		// shows the failed popup.
		Server.Player["achievementCounters"]["RevengeSpent"] = 1;
		StartRevenge(true);
		Run(6);
		Assert.True(RunUntil(CrosshairFarFromShip, 5));
		Tap(RevengeButton);
		Assert.True(RunUntil(() => Find("RevengeFailedPopup(Clone)/messageText") != null, 15));
		Assert.Equal("Blackbeard\n got away!", Text("RevengeFailedPopup(Clone)/messageText"));
		Tap("RevengeFailedPopup(Clone)/DoneButton");
		Assert.True(RunUntil(() => Find("Revenge(Clone)") == null && Find("ActionButtonRaid(Clone)") != null));
		// A failed revenge leaves the bar at 1000.
		Assert.Equal("1000", Text("ResourceBars/GoldBar/ValueText"));
	}

	[Fact]
	public void FailedRevengeStartBringsTheIslandBack() {
		// The stolen-gold event points at a user id that the server answers with target_not_found.
		Server.Player["eventsSinceLastSession"]["goldStolenByUserId"] = "player-9";
		Start();
		Tap("SessionStartStolenItem(Clone)/RevengeButton");
		Assert.True(RunUntil(() => Find("ErrorMessage(Clone)/MessageText") != null));
		Assert.Equal("target_not_found", Text("ErrorMessage(Clone)/MessageText"));
		Run(4);
		// After the error, the island is back at its resting position (0, -1.8) and the stolen
		// item still offers revenge.
		Assert.Equal(new Vector3(0f, -1.8f), GameManager.Instance.islandView.island.transform.position);
		Assert.NotNull(Find("SessionStartStolenItem(Clone)/RevengeButton"));
	}
}
