/*
 * Plays the daily-bonus machine and the wardrobe in the running game. Each test taps scene objects
 * by path and advances time, then checks both the screen and the player record the server holds.
 * OpenPachinko and OpenWardrobe write the server player before Start and then navigate to their
 * screen, and each Fact begins with one of them. Drop, shared by the pachinko facts, grabs the
 * ball before releasing it so that it can wait for that same object to be destroyed.
 */
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// The daily bonus (pachinko) and the wardrobe.
public class PachinkoWardrobeTests : GameTest {
	const string Machine = "PachinkoMachine(Clone)";
	const string Pirate = "WardrobeItem_Pirate/Button";

	void OpenPachinko() {
		WithoutStartEvents();
		Start();
		Tap("ActionButtonMore(Clone)");
		Run(1);
		Tap("ActionButtonDailyBonus(Clone)");
		// The machine is only playable once a ball sits in the dropper, so this waits for one with
		// a limit of 10; the extra second lets it settle before any drop.
		Assert.True(RunUntil(() => Find(Machine + "/Dropper/Ball(Clone)") != null, 10));
		Run(1);
	}

	// Drops the ball at x (screen pixels) and runs until the bucket or the floor has caught it.
	static void Drop(float x) {
		// The ball is held in a local before the press, so the RunUntil below watches this object;
		// Unity's null comparison turns true once it is destroyed.
		GameObject ball = Find(Machine + "/Dropper/Ball(Clone)");
		// A press held for half a unit of run time and released at the same x is what lets the
		// ball go; y stays at 900 for every drop.
		Input.SetMouse(true, new Vector3(x, 900));
		Run(0.5f);
		Input.SetMouse(false, new Vector3(x, 900));
		Assert.True(RunUntil(() => ball == null, 30));
	}

	[Fact]
	public void DroppedBallsFallThroughThePegsAndTheRoundEndsInCollectedGems() {
		OpenPachinko();
		// Pins the board layout: 66 pegs under the Peg container, 8 of them carrying a gem.
		Peg[] pegs = Find(Machine + "/Peg").GetComponentsInChildren<Peg>();
		Assert.Equal(66, pegs.Length);
		Assert.Equal(8, pegs.Count(p => p.gem));
		Assert.NotNull(Find("BulbsLeft/Bulb(Clone)/BulbOn"));

		// At most six drops, and the loop stops as soon as the collect button shows, so a round
		// that ends early is never played further.
		for (int i = 0; i < 6 && Find(Machine + "/CollectButton") == null; i++) {
			Drop(420);
			// Wherever the ball was released, the dropper must be back at local x 1.0 after each
			// drop, checked to 3 decimal places.
			Assert.Equal(1.0f, Find(Machine + "/Dropper").transform.localPosition.x, 3);
			Run(1);
		}
		Assert.True(RunUntil(() => Find(Machine + "/CollectButton") != null, 5));
		int score = int.Parse(Text("RewardContainer/GemReward"));
		Assert.True(score > 0);
		// The server has already credited the score before Collect is tapped. From the starting 20
		// gems, a score of 35 would give 55.
		Assert.Equal(20 + score, (int)Server.Player["gemsBalance"]);

		Tap(Machine + "/CollectButton");
		Assert.True(RunUntil(() => Find(Machine) == null && Find("IslandViewManager") != null, 5));
		Assert.True(RunUntil(() => Text("GemsBar/ValueText") == (20 + score).ToString(), 5));
		Assert.Equal(0, Engine.ErrorCount);
	}

	[Fact]
	public void BucketGivesTheBallBack() {
		OpenPachinko();
		string before = null;
		// `before` starts null, so the first pass always drops. The loop repeats at x 200 until a
		// drop leaves the ammo text unchanged, with at most five drops.
		for (int i = 0; i < 5 && before != Text(Machine + "/AmmoText"); i++) {
			before = Text(Machine + "/AmmoText");
			Drop(200);
		}
		// This holds only if the loop ended on an unchanged ammo text; five drops that each
		// changed it fail here.
		Assert.Equal(before, Text(Machine + "/AmmoText"));
		Assert.NotNull(Find(Machine + "/Dropper/Ball(Clone)"));
		Assert.Equal(0, Engine.ErrorCount);
	}

	void OpenWardrobe(int gems, bool ownsPirate = false) {
		WithoutStartEvents();
		// creatureLevel and gemsBalance must be written before Start so that the wardrobe is built
		// from them.
		Server.Player["creatureLevel"] = 3;
		Server.Player["gemsBalance"] = gems;
		if (ownsPirate) {
			// Owning a suit is stored as a creatureSuits entry whose four parts are each set to 1.
			Server.Player["creatureSuits"]["Pirate"] = new JsonObject { ["parts"] = new JsonObject { ["Body"] = 1, ["Hands"] = 1, ["Head"] = 1, ["Legs"] = 1 } };
		}
		Start();
		Tap("ActionButtonCreature(Clone)");
		Run(1);
		Tap("ActionButtonWardrobe(Clone)");
		Assert.True(RunUntil(() => Find(Pirate) != null, 5));
	}

	[Fact]
	public void BuyingASuitSpendsGems() {
		OpenWardrobe(60);
		Assert.Equal("50 gems", Text(Pirate + "/Text"));
		// At creature level 3 the Ninja button shows its level requirement instead of a price.
		Assert.Equal("Level 5", Text("WardrobeItem_Ninja/Button/Text"));
		Tap(Pirate);
		Assert.True(RunUntil(() => Text(Pirate + "/Text") == "Wear", 5));
		// 60 gems less the 50-gem price leaves 10.
		Assert.Equal(10, (int)Server.Player["gemsBalance"]);
		// Buying does not dress the creature: the active suit is still Red.
		Assert.Equal("Red", (string)Server.Player["creatureSuitActive"]);
		Assert.Equal(0, Engine.ErrorCount);
	}

	[Fact]
	public void WearingASuitDressesTheIslandCreature() {
		OpenWardrobe(0, true);
		Tap(Pirate);
		Assert.True(RunUntil(() => Text(Pirate + "/Text") == "Wearing", 5));
		// Wearing Pirate turns Red's button back from Wearing to Wear.
		Assert.Equal("Wear", Text("WardrobeItem_Red/Button/Text"));
		Assert.Equal("Pirate", (string)Server.Player["creatureSuitActive"]);

		Tap("Wardrobe(Clone)/CloseButton");
		Run(1);
		Assert.Null(Find("Wardrobe(Clone)"));
		// The island creature's Spine skin is checked by prefix only, after the wardrobe has
		// closed.
		Assert.StartsWith("pirate", Find("Red(Clone)").GetComponent<Spine.Unity.SkeletonAnimation>().skeleton.Skin.name);
		Assert.Equal(0, Engine.ErrorCount);
	}

	[Fact]
	public void TooFewGemsOpensTheGemStore() {
		OpenWardrobe(20);
		Tap(Pirate);
		Assert.True(RunUntil(() => Find("StorePopup(Clone)") != null, 5));
		Assert.Equal("50 gems", Text(Pirate + "/Text"));
		// With 20 gems the tap opens the store and writes no Pirate entry on the server.
		Assert.Null(Server.Player["creatureSuits"]["Pirate"]);
	}
}
