// The host's part: starts the engine stand-in on the boot scene and feeds it a player's input from
// stdin, one command a line (see README.md): tap PATH, type PATH TEXT, swipe up|down|left|right,
// mouse down X | mouse up, wait SECONDS, pause SECONDS, show. It ends at the end of input.
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static class Program {
	// The game's two scenes, each with its one object, and what the prefabs below hold that no code
	// of the game makes or asks for: the behaviours on their parts, and the numbers, tags and
	// positions that stand in for theirs. Prefabs registered with no builder are art only.
	public static void RegisterScenes() {
		Engine.RegisterScene("boot", () => new GameObject("BootManager").AddComponent<BootManager>());
		Engine.RegisterScene("Planet", () => new GameObject("PlanetSceneLoader").AddComponent<PlanetSceneLoader>());
		Engine.RegisterPrefab("UI/CreatureStats/CreatureStatsPopup", popup => {
			popup.transform.Find("SkillsBox").gameObject.AddComponent<SkillsBox>();
			popup.transform.Find("BuffsBox").gameObject.AddComponent<BuffsBox>();
		});
		Engine.RegisterPrefab("UI/CreatureStats/CreatureUpgradeItem", row => {
			CreatureUpgradeItem item = row.AddComponent<CreatureUpgradeItem>();
			for (int i = 1; i <= 5; i++) item.starSprites.Add(row.transform.Find("Star" + i).gameObject.AddComponent<tk2dSprite>());
		});
		foreach (string island in new[] { "CandyLand", "PirateCove", "SpookyVille", "Castle", "Lunar", "Circus" }) {
			Engine.RegisterPrefab("Islands/Dark" + island, null);
			// Each zone holds its sprites' info, the spots its bubble and particles go to, and the
			// click area that build mode hides the zone's bubble through.
			Engine.RegisterPrefab("Islands/" + island, prefab => {
				foreach (string name in Enum.GetNames(typeof(ZoneType))) {
					GameObject zone = Engine.PrefabPart(prefab.transform.Find("Island/Zones"), name);
					zone.AddComponent<ZoneSpriteInfo>();
					Engine.PrefabPart(zone.transform, "BubbleHotSpot");
					Engine.PrefabPart(zone.transform, "HotSpot");
					Engine.PrefabPart(zone.transform, "ClickArea").AddComponent<ZoneClickArea>();
				}
			});
		}
		Engine.RegisterPrefab("UI/CurrentPlayerStats", bar => {
			bar.transform.Find("XpBar").gameObject.AddComponent<XpStatus>();
			bar.transform.Find("DefenseScore").gameObject.AddComponent<DefenseScoreUI>();
		});
		Engine.RegisterPrefab("Creature/Red", creature => creature.AddComponent<Creature>());
		Engine.RegisterPrefab("Wardrobe/Wardrobe", wardrobe => wardrobe.transform.Find("Creature").gameObject.AddComponent<Creature>());
		// The pachinko board: pegs on a 0.6 grid from (-3, -5.2) up to y 3.2, the dropper (moving
		// +-3.3) above them, the bucket (sliding +-2) and under it the floor, both triggers, below.
		Engine.RegisterPrefab("Pachinko/PachinkoMachine", machine => {
			machine.transform.Find("Dropper").gameObject.AddComponent<Dropper>();
			machine.transform.Find("Dropper").localPosition = new Vector3(0, 4.4f);
			Trigger(machine.transform.Find("Machine/Floor").gameObject.AddComponent<Floor>(), new Vector3(0, -5.2f), new Vector2(100, 0.6f));
			Trigger(machine.transform.Find("Machine/Bucket").gameObject.AddComponent<Bucket>(), new Vector3(0, -4.4f), new Vector2(1.2f, 0.4f));
		});
		Engine.RegisterPrefab("Pachinko/Ball", ball => {
			ball.tag = "PachinkoBall";
			ball.AddComponent<Rigidbody2D>();
			ball.AddComponent<CircleCollider2D>().radius = 0.15f;
		});
		Engine.RegisterPrefab("Pachinko/Peg", peg => {
			peg.tag = "PachinkoPeg";
			peg.AddComponent<CircleCollider2D>().radius = 0.25f;
		});
		// The ship roams -4..3 and the crosshair, with no gravity, trails it: a tap hits within 1.5
		// units of the ship, and a round after the tutorial lasts 10 s.
		Engine.RegisterPrefab("Revenge/RevengeTarget", prefab => {
			RevengeTarget target = prefab.AddComponent<RevengeTarget>();
			target.forceMultiplier = 6;
			target.missileRange = 1.5f;
			target.spaceshipLeftBound = -4;
			target.spaceshipRightBound = 3;
			target.spaceshipTweenMinDuration = 1.5f;
			target.spaceshipTweenMaxDuration = 3;
			target.timeLimit = 10;
			target.followSpeed = 5;
			prefab.transform.Find("Crosshair").gameObject.AddComponent<Rigidbody2D>().gravityScale = 0;
		});
	}

	static void Trigger(Component part, Vector3 position, Vector2 size) {
		part.transform.localPosition = position;
		BoxCollider2D box = part.gameObject.AddComponent<BoxCollider2D>();
		box.size = size;
		box.isTrigger = true;
	}

	public static void Main() {
		RegisterScenes();
		Application.LoadLevel("boot");
		Engine.Frame();

		string line;
		while ((line = Console.ReadLine()) != null) {
			string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#")) continue;
			Console.WriteLine("> " + line.Trim());
			switch (words[0]) {
				case "tap":
					GameObject item = Find(line.Trim().Substring(4));
					tk2dUIItem button = item == null ? null : item.GetComponents<tk2dUIItem>().FirstOrDefault();
					if (button == null || !button.Tap()) Console.WriteLine("(nothing to tap there)");
					break;
				case "type":
					tk2dUITextInput input = Find(words[1]) == null ? null : Find(words[1]).GetComponents<tk2dUITextInput>().FirstOrDefault();
					if (input != null) input.Text = words.Length > 2 ? words[2] : "";
					else Console.WriteLine("(no text input there)");
					break;
				case "swipe":
					SwipeRecognizer.Raise((FingerGestures.SwipeDirection)Enum.Parse(typeof(FingerGestures.SwipeDirection), words[1], true));
					break;
				case "mouse":
					bool down = words[1] == "down";
					Input.SetMouse(down, down ? new Vector3(float.Parse(words[2], CultureInfo.InvariantCulture), Screen.height * 0.8f) : Input.mousePosition);
					break;
				case "wait":
					Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
					break;
				case "pause":
					Engine.Pause(float.Parse(words[1], CultureInfo.InvariantCulture));
					break;
				case "show":
					foreach (GameObject go in Engine.ActiveObjects().Where(g => g.transform.parent == null)) Show(go);
					break;
				default:
					Console.WriteLine("(unknown command)");
					break;
			}
		}
	}

	// The object and its active children, depth first.
	static void Show(GameObject go) {
		string text = Label(go);
		Console.WriteLine(PathOf(go) + (text == null ? "" : "  \"" + text.Replace("\n", "\\n") + "\""));
		for (int i = 0; i < go.transform.childCount; i++) {
			if (go.transform.GetChild(i).gameObject.activeSelf) Show(go.transform.GetChild(i).gameObject);
		}
	}

	static string PathOf(GameObject go) {
		return go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;
	}

	static GameObject Find(string path) {
		return Engine.ActiveObjects().FirstOrDefault(go => PathOf(go) == path);
	}

	static string Label(GameObject go) {
		if (go.GetComponents<BasicTextLabel>().Length > 0) return go.GetComponents<BasicTextLabel>()[0].FrontText.text;
		if (go.GetComponents<tk2dTextMesh>().Length > 0) return go.GetComponents<tk2dTextMesh>()[0].text;
		return null;
	}
}
