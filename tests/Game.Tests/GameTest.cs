using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using GameServerStandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the game as the program does: a fresh engine, the game server's stand-in on a
// loopback port that the proxy setting points the game at, and frames run as fast as they can.
public abstract class GameTest : IDisposable {
	protected static readonly int Port = FreePort();
	protected GameServer Server = new GameServer();

	static GameTest() {
		HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + Port);
		Program.RegisterScenes();
		Engine.RealTime = false;
	}

	protected GameTest() {
		Engine.Reset();
		foreach (Type type in new[] { typeof(UserState), typeof(GameConfig), typeof(GameState) }) {
			type.GetFields(BindingFlags.Static | BindingFlags.NonPublic).First(f => f.FieldType == type).SetValue(null, null);
		}
		Server.Start(Port);
	}

	public void Dispose() {
		Server.Stop();
		Engine.Reset();
	}

	static int FreePort() {
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int free = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return free;
	}

	// Starts the program at its boot scene (with the tutorial already done, unless asked for) and
	// runs it until the island view is up.
	protected void Start(bool tutorial = false) {
		if (!tutorial) PlayerPrefs.SetString("OnboardingStory", "Completed");
		Application.LoadLevel("boot");
		Assert.True(RunUntil(() => Application.loadedLevelName == "Planet" && GameManager.Instance != null));
		Run(3);
	}

	// The player without the session-start summary and the gift that come before the action bar.
	protected void WithoutStartEvents(int pendingGifts = 0) {
		Server.Player.Remove("eventsSinceLastSession");
		Server.Player["pendingGifts"] = pendingGifts;
	}

	// The text on that object: a label's front text or a text mesh's; null if it isn't there.
	protected static string Text(string path) {
		GameObject go = Find(path);
		if (go == null) return null;
		BasicTextLabel label = go.GetComponents<BasicTextLabel>().FirstOrDefault();
		return label != null ? label.FrontText.text : go.GetComponent<tk2dTextMesh>().text;
	}

	protected static void Run(float seconds) {
		Engine.Run(seconds);
	}

	protected static bool RunUntil(Func<bool> condition, float seconds = 30) {
		for (float t = 0; t < seconds; t += Engine.FrameTime) {
			Engine.Frame();
			if (condition()) return true;
		}
		return false;
	}

	protected static GameObject Find(string path) {
		return Engine.ActiveObjects().FirstOrDefault(go => PathOf(go) == path || PathOf(go).EndsWith("/" + path));
	}

	static string PathOf(GameObject go) {
		return go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;
	}

	protected static void Tap(string path) {
		GameObject go = Find(path);
		Assert.True(go != null, "no " + path);
		Assert.True(go.GetComponents<tk2dUIItem>().Single().Tap(), "can't tap " + path);
	}
}
