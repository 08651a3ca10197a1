using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// The island view's own jobs: build, finish, hurry, open a gift, heal, and the action bar's badges.
public class IslandJobsTests : GameTest {
	/// <summary>
	/// Path suffix of the Defense zone's upgrade bubble; Find matches it under any parent.
	/// </summary>
	const string Defense = "Zones/Defense/BubbleHotSpot/ZoneUpgradeBubble(Clone)";

	// The server stand-in's prize draw, fixed to one entry of its prize table.
	class Draw : System.Random {
		readonly int index;
		public Draw(int index) { this.index = index; }
		/// <summary>
		/// Ignores max and returns the chosen index. Only Next(int) is fixed; other overloads still
		/// draw from System.Random.
		/// </summary>
		public override int Next(int max) { return index; }
	}

	/// <summary>
	/// Ends secondsLeft after the real current time, so a negative value gives an upgrade that has
	/// already ended. totalDuration stays 60 for any value.
	/// </summary>
	void Pending(string zone, int secondsLeft) {
		Server.Player["pendingZoneUpgrade"] = new JsonObject {
			["endTime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + secondsLeft, ["totalDuration"] = 60, ["zoneName"] = zone
		};
	}

	/// <summary>
	/// The badge's text on that action button, or null when the button shows no badge.
	/// </summary>
	static string Badge(string button) {
		return Find("ActionButton" + button + "(Clone)/Badge") == null ? null : Text("ActionButton" + button + "(Clone)/Badge");
	}

	/// <summary>
	/// Matches exact names, so each clone counts once.
	/// </summary>
	static int Count(string name) {
		return Engine.ActiveObjects().Count(go => go.name == name);
	}

	void TapAndRun(string path, float seconds = 1) {
		Tap(path);
		Run(seconds);
	}

	[Fact]
	public void BuildThenFinishLevelsTheZoneAndGivesXp() {
		WithoutStartEvents();
		Start();
		TapAndRun("ActionButtonBuild(Clone)");
		// Build mode puts an upgrade bubble on each of the four zones.
		Assert.Equal(4, Count("ZoneUpgradeBubble(Clone)"));
		Assert.Equal("100", Text(Defense + "/UpgradeButton/PriceText"));

		TapAndRun(Defense + "/UpgradeButton");
		// The starting 1000 gold minus the 100 price leaves 900.
		Assert.Equal(900, UserState.CurrentPlayer.goldBalance);
		Assert.Matches("^[1-5]s$", Text(Defense + "/ProgressBar/ValueText"));
		Assert.Equal("1", Text(Defense + "/ProgressBar/HurryButton/BasicTextLabel"));

		// The server's clock reaches the end too (the game's runs faster in tests).
		Server.Player["pendingZoneUpgrade"]["endTime"] = 0;
		// Up to 10 s for the client to see the upgrade done.
		Assert.True(RunUntil(() => UserState.CurrentPlayer.pendingZoneUpgrade == null, 10));
		Assert.Equal(1, UserState.CurrentPlayer.currIsland.upgradeLevels[ZoneType.Defense]);
		Assert.Equal("+10 XP", Text("GenericLabel(Clone)"));
		Assert.Equal(5, Count("XPParticle"));
		// The island progress text is polled until it reads 25%.
		Assert.True(RunUntil(() => Find("IslandProgressBox(Clone)/ProgressText") != null && Text("IslandProgressBox(Clone)/ProgressText") == "25% Complete"));
		Assert.True(RunUntil(() => Find("XpBar/LevelUpText") != null));
		Assert.Equal(0, Engine.ErrorCount);
	}

	[Fact]
	public void HurryFromTheBubbleFinishesTheUpgrade() {
		WithoutStartEvents();
		Start();
		TapAndRun("ActionButtonBuild(Clone)");
		TapAndRun(Defense + "/UpgradeButton");
		TapAndRun(Defense + "/ProgressBar/HurryButton");
		// Paying the hurry price finishes the upgrade; the level is polled because the change
		// comes some frames after the tap.
		Assert.True(RunUntil(() => UserState.CurrentPlayer.currIsland.upgradeLevels[ZoneType.Defense] == 1));
		Run(1);
		Assert.Equal(0, Engine.ErrorCount);
	}

	[Fact]
	public void RefusedUpgradeGivesTheGoldBack() {
		WithoutStartEvents();
		Start();
		TapAndRun("ActionButtonBuild(Clone)");
		Server.Player["goldBalance"] = 30;
		TapAndRun(Defense + "/UpgradeButton", 2);
		Assert.Contains("not_enough_gold", Text("ErrorMessage(Clone)/MessageText"));
		// The 100 gold the client took on the tap is returned after the refusal: 1000 in both the
		// balance and the bar.
		Assert.Equal(1000, UserState.CurrentPlayer.goldBalance);
		Assert.Equal("1000", Text("ResourceBars/GoldBar/ValueText"));
	}

	// A tap on another zone's upgrade button while HQ builds offers to hurry it.
	void TapHurry(int gems) {
		WithoutStartEvents();
		// An HQ upgrade with 60 s left is running, so Defense's button offers a hurry instead of
		// starting a second upgrade.
		Pending("HQ", 60);
		Server.Player["gemsBalance"] = gems;
		Start();
		TapAndRun("ActionButtonBuild(Clone)");
		TapAndRun(Defense + "/UpgradeButton");
		Assert.Equal("6", Text("HurryUpgradePopup(Clone)/HurryButton/BuyButtonText"));
		TapAndRun("HurryUpgradePopup(Clone)/HurryButton");
	}

	[Fact]
	public void HurryFinishesTheUpgradeForGems() {
		TapHurry(20);
		Assert.True(RunUntil(() => UserState.CurrentPlayer.currIsland.upgradeLevels[ZoneType.HQ] == 1));
		// 20 gems minus the hurry price of 6 leaves 14.
		Assert.Equal(14, UserState.CurrentPlayer.gemsBalance);
		Assert.Null(Find("HurryUpgradePopup(Clone)"));
	}

	[Fact]
	public void HurryWithTooFewGemsOpensTheGemStore() {
		// 2 gems is below the price of 6, so the store opens and the HQ upgrade stays pending.
		TapHurry(2);
		Assert.NotNull(Find("StorePopup(Clone)"));
		Assert.NotNull(UserState.CurrentPlayer.pendingZoneUpgrade);
	}

	[Fact]
	public void GiftWithGoldShowsTheAmount() {
		WithoutStartEvents(1);
		// Prize entry 0 is 200 gold: 1000 + 200 = 1200.
		Server.Random = new Draw(0);
		Start();
		TapAndRun("Island/Gift(Clone)");
		Assert.Equal("+200 Gold", Text("GenericLabel(Clone)"));
		Assert.Equal(1200, UserState.CurrentPlayer.goldBalance);
		Assert.Null(Find("Island/Gift(Clone)"));
	}

	[Fact]
	public void GiftWithABuffShowsItsPopupThenSitsInTheSideBar() {
		WithoutStartEvents(1);
		// Prize entry 6 is the XP Boost buff.
		Server.Random = new Draw(6);
		Start();
		TapAndRun("Island/Gift(Clone)");
		Assert.Equal("XP Boost", Text("GiftPrizeReceivedPopup(Clone)/PrizeTitle"));
		TapAndRun("GiftPrizeReceivedPopup(Clone)/CloseButton");
		Assert.NotNull(Find("SideBar/BuffSidebarItem(Clone)/Icons/XpMultiplier"));
	}

	[Fact]
	public void HealCuresTheWoundForEnergy() {
		WithoutStartEvents();
		Start();
		TapAndRun("ActionButtonRaid(Clone)");
		Assert.Equal("5", Text("CreatureHealBubble(Clone)/UpgradeButton/PriceText"));
		Tap("CreatureHealBubble(Clone)/tk2dUIItem");
		Assert.True(RunUntil(() => UserState.CurrentPlayer.creatureWoundCount == 0));
		// The heal costs 5 energy and leaves 15, so the player started at 20.
		Assert.Equal(15, UserState.CurrentPlayer.energyBalance);
		Assert.NotNull(Find("Red(Clone)/HealPS(Clone)"));
	}

	// The bubble shown a second time still answers one tap once.
	[Fact]
	public void HealWithTooLittleEnergyOpensOneBuyResourcesPopup() {
		WithoutStartEvents();
		// 2 energy is 3 short of the 5 heal price, which is the number the popup shows.
		Server.Player["energyBalance"] = 2;
		Start();
		TapAndRun("ActionButtonRaid(Clone)");
		TapAndRun("ActionButtonRaid(Clone)");
		// The third tap shows the heal bubble again.
		TapAndRun("ActionButtonRaid(Clone)");
		TapAndRun("CreatureHealBubble(Clone)/tk2dUIItem");
		// Count rather than Find, so a second popup fails the test.
		Assert.Equal(1, Count("BuyResourcesPopup(Clone)"));
		Assert.Equal("3", Text("BuyResourcesPopup(Clone)/MissingEnergy/tk2dTextMesh"));
	}

	[Fact]
	public void BadgesCountWhatWaitsAndClearWithIt() {
		WithoutStartEvents();
		Server.Player["planets"][0]["zones"]["HQ"] = 1;
		Start();
		// The completed achievements are counted every 4 s.
		Assert.True(RunUntil(() => Badge("More") == "4", 5));
		Assert.Equal("10", Badge("Spin"));
		Assert.Equal("1", Badge("Creature"));
		TapAndRun("ActionButtonCreature(Clone)");
		Assert.Equal("1", Badge("Abilities"));
		TapAndRun("ActionButtonMore(Clone)");
		Assert.Equal("3", Badge("Inbox"));
		Assert.Equal("1", Badge("Achievements"));

		// The skill point is spent elsewhere; the next heartbeat's state brings it.
		Server.Player["skillPoints"] = 0;
		// 35 s is taken to cover the next heartbeat, after which the Creature badge clears.
		Run(35);
		Assert.Null(Badge("Creature"));
	}

	// The island stops bobbing while the finished zone is zoomed in, and bobs again after.
	[Fact]
	public void IslandBobsAgainAfterTheFinishedZoneIsDeselected() {
		WithoutStartEvents();
		// The upgrade has already ended when the game starts, so the zone finishes and is zoomed
		// in right after Start.
		Pending("Defense", -1);
		Start();
		Assert.True(RunUntil(() => UserState.CurrentPlayer.pendingZoneUpgrade == null));
		// 8 s lets the zoom on the finished zone end.
		Run(8);
		Transform island = Find("CandyLand(Clone)/Island").transform;
		float y = island.localPosition.y;
		Run(0.5f);
		// Two samples half a second apart differ only if the island is moving again.
		Assert.NotEqual(y, island.localPosition.y);
	}
}
