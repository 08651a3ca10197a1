/*
 * Covers the roulette spin and paying for missing resources through the gem and spin stores.
 * StartAndTap boots with no start events and opens an action-bar screen. UpgradeHqShortOfGold sets
 * 50 gold, taps the HQ upgrade and confirms the 2-gem offer, and three facts build on it.
 * Server-side balances are changed after boot where a test needs the server to refuse what the
 * client still allows.
 */
using UnityEngine;
using Xunit;

public class RouletteStoreTests : GameTest {
	void StartAndTap(string actionButton) {
		WithoutStartEvents();
		Start();
		Tap("ActionBar(Clone)/ActionButton" + actionButton + "(Clone)");
		Run(2);
	}

	// Taps the HQ's upgrade (200 gold) with 50 gold: the popup offers the missing 150 for 2 gems.
	void UpgradeHqShortOfGold() {
		Server.Player["goldBalance"] = 50;
		StartAndTap("Build");
		Tap("Zones/HQ/BubbleHotSpot/ZoneUpgradeBubble(Clone)/UpgradeButton");
		Run(1);
		Assert.Equal("2", Text("BuyResourcesPopup(Clone)/BuyButton/BuyButtonText"));
	}

	[Fact]
	public void SpinStopsOnTheServersPrizeAndPaysIt() {
		Server.Random = new System.Random(7); // the first draw is slice 3: 250 gold
		StartAndTap("Spin");
		Tap("Roulette(Clone)/tk2dUIItem");
		Run(10);

		// The wheel must stop within 16 degrees of 45 × 3.5 − 720 = −562.5, the middle of slice 3
		// two full turns back.
		Assert.InRange(Find("Roulette(Clone)").GetComponent<Roulette>().angle + 720 - 45 * 3.5f, -16f, 16f);
		Assert.Equal(1250, UserState.CurrentPlayer.goldBalance);
		Assert.Equal("1250", Text("ResourceBars/GoldBar/ValueText"));
		// One spin used: 10 at boot becomes 9.
		Assert.Equal("9", Text("Roulette(Clone)/SpinsBar/ValueText"));
		Assert.Equal(0, Engine.ErrorCount);

		Tap("ActionBar(Clone)/ActionButtonBack(Clone)");
		Run(2);
		Assert.Null(Find("Roulette(Clone)"));
		Assert.NotNull(Find("ActionBar(Clone)/ActionButtonSpin(Clone)"));
	}

	[Fact]
	public void FailedSpinGivesTheSpinBackAndUnfreezesTheBars() {
		StartAndTap("Spin");
		// Only the server's spins are zeroed after boot, so the client still offers the spin and
		// the server refuses it.
		Server.Player["spinsBalance"] = 0;
		Tap("Roulette(Clone)/tk2dUIItem");
		Assert.True(RunUntil(() => Find("ErrorMessage(Clone)/MessageText") != null));
		Assert.Equal("not_enough_spins", Text("ErrorMessage(Clone)/MessageText"));
		// The refused spin is handed back, so the client shows 10 again.
		Assert.Equal(10, UserState.CurrentPlayer.spinsBalance);

		// Changing the gems and seeing the bar follow shows that the bars update again after the
		// failed spin.
		UserState.CurrentPlayer.gemsBalance = 7;
		Run(2);
		Assert.Equal("7", Text("ResourceBars/GemsBar/ValueText"));
	}

	[Fact]
	public void UnpaidPurchaseFromTheGemStoreCreditsNothing() {
		// With 1 gem the 2-gem buy cannot be paid, so the tap opens the gem store instead.
		Server.Player["gemsBalance"] = 1;
		UpgradeHqShortOfGold();
		Tap("BuyResourcesPopup(Clone)/BuyButton");
		Run(2);
		Assert.NotNull(Find("StorePopup(Clone)/tk2dUIScrollableArea/Content/StoreFBConnectItem(Clone)"));
		Assert.Equal("0.99", Text("gems_pack_1/BuyButton/BasicTextLabel"));

		Tap("gems_pack_1");
		Run(3);
		// An unpaid pack credits nothing on either side and leaves the store open.
		Assert.Equal(1, UserState.CurrentPlayer.gemsBalance);
		Assert.Equal(1, (int)Server.Player["gemsBalance"]);
		Assert.NotNull(Find("StorePopup(Clone)"));
	}

	[Fact]
	public void PaidPurchaseFromTheSpinsStoreCreditsThePack() {
		Server.Player["spinsBalance"] = 0;
		StartAndTap("Spin");
		Tap("Roulette(Clone)/tk2dUIItem");
		Run(2);
		// Unlike the gem-store case, no social connect item is listed here.
		Assert.Null(Find("StorePopup(Clone)/tk2dUIScrollableArea/Content/StoreFBConnectItem(Clone)"));
		// The paid answer is reset in finally so that it does not carry into later tests, even if
		// the tap throws.
		GameOpsExtras.InAppPurchase.AnswerPaid(true);
		try {
			Tap("spins_pack_1");
			Run(3);
		} finally {
			GameOpsExtras.InAppPurchase.AnswerPaid(false);
		}
		// 0 spins plus the pack's 25.
		Assert.Equal(25, UserState.CurrentPlayer.spinsBalance);
		Assert.Null(Find("StorePopup(Clone)"));
		Assert.Equal("25", Text("Roulette(Clone)/SpinsBar/ValueText"));
	}

	[Fact]
	public void BuyingMissingGoldPaysGemsAndRetriesTheUpgrade() {
		UpgradeHqShortOfGold();
		Tap("BuyResourcesPopup(Clone)/BuyButton");
		// The close tap comes straight after the buy and before its reply; the reply is what
		// removes the popup.
		Tap("BuyResourcesPopup(Clone)/CloseButton"); // the buy is on its way: the reply closes it
		Run(3);

		Assert.Null(Find("BuyResourcesPopup(Clone)"));
		// 20 gems less 2 gives 18. The bought 150 plus the 50 held makes the 200 the upgrade
		// spends, leaving 0 gold.
		Assert.Equal(18, UserState.CurrentPlayer.gemsBalance);
		Assert.Equal(0, UserState.CurrentPlayer.goldBalance);
		Assert.Equal(ZoneType.HQ, UserState.CurrentPlayer.pendingZoneUpgrade.zoneName);
	}

	// The server refuses the gems: the popup goes, its error comes at once, and a tap beside it closes it.
	[Fact]
	public void RefusedBuyShowsTheErrorOverTheDimmedIsland() {
		UpgradeHqShortOfGold();
		// Gems are cut on the server only after the popup has shown its offer, so the server
		// refuses the buy.
		Server.Player["gemsBalance"] = 1;
		Tap("BuyResourcesPopup(Clone)/BuyButton");
		Assert.True(RunUntil(() => Find("ErrorMessage(Clone)/MessageText") != null));
		Assert.Equal("not_enough_gems", Text("ErrorMessage(Clone)/MessageText"));
		Run(1);
		// Tapping the overlay beside the message dismisses it.
		Tap("UIManager/Overlay(Clone)");
		Run(1);
		Assert.Null(Find("ErrorMessage(Clone)"));
	}
}
