using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// The daily bonus (pachinko) and the wardrobe. No collisions are computed here, so a test raises
// the messages the physics engine would: a ball caught by the floor or the bucket, a gem hit.
public class PachinkoWardrobeTests : GameTest {
	const string Machine = "PachinkoMachine(Clone)";
	const string Pirate = "WardrobeItem_Pirate/Button";

	void OpenPachinko() {
		WithoutStartEvents();
		Start();
		Tap("ActionButtonMore(Clone)");
		Run(1);
		Tap("ActionButtonDailyBonus(Clone)");
		Assert.True(RunUntil(() => Find(Machine + "/Dropper/Ball(Clone)") != null, 10));
		// The floor and the bucket, as the machine's prefab holds them.
		Find(Machine).transform.Find("Machine/Floor").GetComponent<Floor>();
		Find(Machine).transform.Find("Machine/Bucket").GetComponent<Bucket>();
		Run(0.1f);
	}

	// The ball in the dropper, tagged as its prefab is.
	static Collider2D Ball() {
		GameObject ball = Find(Machine + "/Dropper/Ball(Clone)");
		ball.tag = "PachinkoBall";
		return ball.GetComponent<CircleCollider2D>();
	}

	static void Catch(string catcher) {
		Find(Machine).transform.Find(catcher).gameObject.SendMessage("OnTriggerEnter2D", Ball());
		Run(0.1f);
	}

	[Fact]
	public void PachinkoRoundEndsInCollectedGems() {
		OpenPachinko();
		Peg[] pegs = Find(Machine + "/Peg").GetComponentsInChildren<Peg>();
		Assert.Equal(66, pegs.Length);
		Assert.Equal(8, pegs.Count(p => p.gem));
		Assert.NotNull(Find("BulbsLeft/Bulb(Clone)/BulbOn"));

		Input.SetMouse(true, new Vector3(480, 900));
		Run(0.5f);
		Input.SetMouse(false, new Vector3(480, 900));
		Run(0.1f);
		Assert.Equal(1.6f, Find(Machine + "/Dropper").transform.localPosition.x, 3);
		Assert.False(Find(Machine + "/Dropper/Ball(Clone)").GetComponent<Rigidbody2D>().isKinematic);

		pegs.First(p => p.gem).gameObject.SendMessage("OnCollisionEnter2D", new Collision2D { collider = Ball() });
		Catch("Machine/Floor");
		Catch("Machine/Floor");
		Assert.Equal("1 ball left", Text(Machine + "/AmmoText"));
		Catch("Machine/Floor");
		Assert.True(RunUntil(() => Find(Machine + "/CollectButton") != null, 5));
		Assert.Equal(21, (int)Server.Player["gemsBalance"]);
		Assert.Equal("1", Text("RewardContainer/GemReward"));

		Tap(Machine + "/CollectButton");
		Assert.True(RunUntil(() => Find(Machine) == null && Find("IslandViewManager") != null, 5));
		Assert.True(RunUntil(() => Text("GemsBar/ValueText") == "21", 5));
		Assert.Equal(0, Engine.ErrorCount);
	}

	[Fact]
	public void BucketGivesTheBallBack() {
		OpenPachinko();
		Catch("Machine/Bucket");
		Assert.Equal("3 balls left", Text(Machine + "/AmmoText"));
		Assert.NotNull(Find(Machine + "/Dropper/Ball(Clone)"));
		Catch("Machine/Floor");
		Assert.Equal("2 balls left", Text(Machine + "/AmmoText"));
		Assert.Equal(0, Engine.ErrorCount);
	}

	void OpenWardrobe(int gems, bool ownsPirate = false) {
		WithoutStartEvents();
		Server.Player["creatureLevel"] = 3;
		Server.Player["gemsBalance"] = gems;
		if (ownsPirate) {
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
		Assert.Equal("Level 5", Text("WardrobeItem_Ninja/Button/Text"));
		Tap(Pirate);
		Assert.True(RunUntil(() => Text(Pirate + "/Text") == "Wear", 5));
		Assert.Equal(10, (int)Server.Player["gemsBalance"]);
		Assert.Equal("Red", (string)Server.Player["creatureSuitActive"]);
		Assert.Equal(0, Engine.ErrorCount);
	}

	[Fact]
	public void WearingASuitDressesTheIslandCreature() {
		OpenWardrobe(0, true);
		Tap(Pirate);
		Assert.True(RunUntil(() => Text(Pirate + "/Text") == "Wearing", 5));
		Assert.Equal("Wear", Text("WardrobeItem_Red/Button/Text"));
		Assert.Equal("Pirate", (string)Server.Player["creatureSuitActive"]);

		Tap("Wardrobe(Clone)/CloseButton");
		Run(1);
		Assert.Null(Find("Wardrobe(Clone)"));
		Assert.StartsWith("pirate", Find("Red(Clone)").GetComponent<Spine.Unity.SkeletonAnimation>().skeleton.Skin.name);
		Assert.Equal(0, Engine.ErrorCount);
	}

	[Fact]
	public void TooFewGemsOpensTheGemStore() {
		OpenWardrobe(20);
		Tap(Pirate);
		Assert.True(RunUntil(() => Find("StorePopup(Clone)") != null, 5));
		Assert.Equal("50 gems", Text(Pirate + "/Text"));
		Assert.Null(Server.Player["creatureSuits"]["Pirate"]);
	}
}
