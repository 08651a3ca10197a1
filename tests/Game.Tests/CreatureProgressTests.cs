using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// Level up, skills, special abilities, buffs, island complete and the collection screen.
public class CreatureProgressTests : GameTest {
	/// <summary>
	/// Real Unix seconds; the buff test sets its expiry times relative to this.
	/// </summary>
	static int Now => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

	public CreatureProgressTests() {
		WithoutStartEvents();
	}

	/// <summary>
	/// Opens the creature menu, waits half a second for its buttons, taps the option and allows 2 s
	/// for the screen.
	/// </summary>
	void TapCreatureOption(string option) {
		Tap("ActionBar(Clone)/ActionButtonCreature(Clone)");
		Run(0.5f);
		Tap("ActionBar(Clone)/ActionButton" + option + "(Clone)");
		Run(2);
	}

	[Fact]
	public void ClaimedLevelUpRaisesTheLevelAndShowsTheStatsAfterTheRewards() {
		Server.Player["creatureXP"] = 15;
		// 15 XP with a level-up waiting fills the bar, so Percent is 1 before the claim.
		Server.Player["pendingLevelUp"] = true;
		Start();
		XpStatus xpBar = UIManager.Instance.currentPlayerBar.xpBar;
		Assert.Equal(1f, xpBar.Percent);

		Tap("XpBar/Star/tk2dUIItem");
		Run(7);
		Assert.Equal("2", Text("XpBar/Star/LevelField/Front"));
		// 5 of 20 XP carries into level 2, which gives the 0.25 Percent checked at the end.
		Assert.Equal(new[] { 5, 20 }, new[] { xpBar.xpGainedThisLevel, xpBar.xpForNewLevel });
		// Two rewards: the bars and the stats wait 1.5 s for each burst.
		Assert.Equal("20", Text("GemsBar/ValueText"));
		Assert.Null(Find("CreatureStatsPopup(Clone)"));

		// The ability popup comes within 5 s, by which time the second burst has raised gems from
		// 20 to 22.
		Assert.True(RunUntil(() => Find("AbilityUnlockedPopup(Clone)") != null, 5));
		Assert.Equal("22", Text("GemsBar/ValueText"));
		Assert.Equal("Extra Hit", Text("AbilityUnlockedPopup(Clone)/AbilityTitle"));
		Assert.Equal(0.25f, xpBar.Percent, 2);
		Assert.Equal(0, Engine.ErrorCount);
	}

	[Fact]
	public void AssignedSkillPointFillsAStar() {
		Start();
		TapCreatureOption("Abilities");
		// Prefix shared by the row's stars and its button.
		string row = "SkillsBox/UpgradeItems/CreatureUpgradeItem_StealBonus/";
		Tap(row + "UpgradeButton");
		Run(1);

		Assert.Equal(1, (int)Server.Player["upgradeLevels"]["StealBonus"]);
		Assert.Equal("UpgradeStarFull", Find(row + "Star1").GetComponent<tk2dSprite>().CurrentSprite.name);
		Assert.Equal("UpgradeStarEmpty", Find(row + "Star2").GetComponent<tk2dSprite>().CurrentSprite.name);
		Assert.Null(Find(row + "UpgradeButton"));
		Assert.Equal(0, Engine.ErrorCount);
	}

	[Fact]
	public void RefusedSkillPointTakesTheStarBack() {
		Start();
		Server.Player["skillPoints"] = 0;
		TapCreatureOption("Abilities");
		string row = "SkillsBox/UpgradeItems/CreatureUpgradeItem_DefensiveBonus/";
		Tap(row + "UpgradeButton");
		Run(1);

		// The client level is back to 0 and the star is empty again, so the star filled on the tap
		// was taken back.
		Assert.Equal(0, UserState.CurrentPlayer.upgradeLevels[UpgradeType.DefensiveBonus]);
		Assert.Equal("UpgradeStarEmpty", Find(row + "Star1").GetComponent<tk2dSprite>().CurrentSprite.name);
		Assert.NotNull(Find(row + "UpgradeButton"));
	}

	[Fact]
	public void ActivatedAbilityShowsItsUsesLeft() {
		// At level 2 Extra Hit is unlocked, as the level-up test shows, so the sidebar offers it.
		Server.Player["creatureLevel"] = 2;
		Start();
		Tap("SideBar/AbilitySidebarItem(Clone)");
		Tap("AbilitySidebarItem(Clone)/Bubble/ActivateButton");
		Run(1);

		Assert.Equal("^C024D71FFExtra hit ready\n^c090fActive, 1 remaining", Text("AbilitySidebarItem(Clone)/Bubble/BubbleText"));
		Assert.Null(Find("AbilitySidebarItem(Clone)/Bubble/ActivateButton"));
		Assert.Equal("Active", Text("AbilitySidebarItem(Clone)/Timer/tk2dTextMesh"));
		Assert.Equal(1, (int)Server.Player["specialAbilitiesStatus"]["ExtraHit"]["usesLeft"]);
	}

	[Fact]
	public void BuffsThatExpireTogetherAllLeaveTheSideBar() {
		// Two buffs end by time, 10 s from now, and one ends by uses, so only the first two can
		// expire together.
		Server.Player["buffs"] = new JsonObject {
			["XpMultiplier"] = new JsonObject { ["expiryTime"] = Now + 10, ["value"] = 2 },
			["AttackRatingIncrement"] = new JsonObject { ["expiryTime"] = Now + 10, ["value"] = 5 },
			["RouletteMultiplier"] = new JsonObject { ["usesLeft"] = 3, ["value"] = 0.5 }
		};
		Start();
		Assert.Equal(3, Engine.ActiveObjects().Count(go => go.name == "BuffSidebarItem(Clone)"));
		// The timer shows less than ten seconds, because some time has passed since the expiry was
		// set.
		Assert.Matches("^0:0[0-9]$", Text("SideBar/BuffSidebarItem(Clone)/Timer/tk2dTextMesh"));

		// After 10 s of game time both timed buffs are gone. Only the uses-based one remains, and
		// its text shows its 3 uses.
		Run(10);
		Assert.Equal(new[] { "3" }, Engine.ActiveObjects().Where(go => go.name == "BuffSidebarItem(Clone)")
			.Select(go => go.GetComponentInChildren<tk2dTextMesh>().text));
	}

	[Fact]
	public void CompletedIslandMovesTheCreatureToTheNextIsland() {
		// All four zones at level 3 complete Candy Land, so the island complete popup appears soon
		// after Start.
		Server.Player["planets"][0]["zones"] = new JsonObject { ["Attack"] = 3, ["Defense"] = 3, ["GoldProduction"] = 3, ["HQ"] = 3 };
		Start();
		Assert.True(RunUntil(() => Find("IslandCompletePopup(Clone)/CollectButton") != null, 3));
		Tap("IslandCompletePopup(Clone)/CollectButton");
		// The gems particle appears within a second of Collect; the 12 s after it let the move to
		// Pirate Cove finish.
		Assert.True(RunUntil(() => Find("GemsParticle") != null, 1));
		Run(12);

		Assert.Equal(IslandName.PirateCove, GameManager.Instance.islandView.islandManager.islandName);
		Assert.NotNull(Find("PirateCove(Clone)/Island/Red(Clone)"));
		Assert.Null(Find("IslandCompletePopup(Clone)"));
		Assert.Equal(30, (int)Server.Player["gemsBalance"]);
		Assert.Equal(0, Engine.ErrorCount);
	}

	[Fact]
	public void CompletedLastIslandSaysAllDone() {
		JsonArray planets = Server.Player["planets"].AsArray();
		foreach (string island in new[] { "PirateCove", "SpookyVille", "Castle", "Lunar", "Circus" }) {
			// Five more islands, each with zones at level 2, follow Candy Land in the planets
			// array.
			planets.Add(new JsonObject { ["name"] = island, ["zones"] = new JsonObject { ["Attack"] = 2, ["Defense"] = 2, ["GoldProduction"] = 2, ["HQ"] = 2 } });
		}
		Start();
		// The completion notice is shown in the ErrorMessage popup, with no island complete popup.
		Assert.Equal("All done for now!", Find("ErrorMessage(Clone)").GetComponent<ErrorMessage>().Title);
		Assert.Null(Find("IslandCompletePopup(Clone)"));
	}

	[Fact]
	public void CollectionSwipesBetweenIslandsPlayed() {
		// A second played island, with every zone at level 0.
		Server.Player["planets"].AsArray().Add(new JsonObject { ["name"] = "PirateCove", ["zones"] = new JsonObject { ["Attack"] = 0, ["Defense"] = 0, ["GoldProduction"] = 0, ["HQ"] = 0 } });
		Start();
		TapCreatureOption("Collection");
		string title = "CollectionManager/PlanetCollectionTitle(Clone)/tk2dTextMesh";
		Assert.Equal("Candy Land", Text(title));

		// Raises the swipe straight on the recognizer, with no touch input.
		SwipeRecognizer.Raise(FingerGestures.SwipeDirection.Down);
		Assert.Equal("Pirate Cove", Text(title));
		// Past the islands played come the dimmed previews of the islands after them.
		SwipeRecognizer.Raise(FingerGestures.SwipeDirection.Down);
		Assert.Equal("Spooky Ville", Text(title));
		Run(1);
		SwipeRecognizer.Raise(FingerGestures.SwipeDirection.Up);
		SwipeRecognizer.Raise(FingerGestures.SwipeDirection.Up);
		Assert.Equal("Candy Land", Text(title));

		Tap("ActionBar(Clone)/ActionButtonBack(Clone)");
		Run(2);
		// Back removes the collection within 2 s and returns to the island view.
		Assert.Null(Find("CollectionManager"));
		Assert.Equal(ScreenType.IslandView, GameManager.Instance.currentScreen);
		Assert.Equal(0, Engine.ErrorCount);
	}
}
