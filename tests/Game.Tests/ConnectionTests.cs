using System.Net;
using System.Text;
using UnityEngine;
using Xunit;

// Connection errors and reboots, pause and resume, local notifications and downloads.
public class ConnectionTests : GameTest {
	/// <summary>
	/// Needs both the loaded level and the manager, so a reboot counts as finished only once the
	/// island view's owner exists again.
	/// </summary>
	static bool OnPlanet() {
		return Application.loadedLevelName == "Planet" && GameManager.Instance != null;
	}

	// The session popup's close sends a request; the error it brings is closed and the game comes back.
	void CloseSessionPopupAndReboot(string title) {
		// Tapping close is what sends the request, so the server change the caller made is met
		// only here.
		Tap("SessionStartStolenItem(Clone)/CloseButton");
		Assert.True(RunUntil(() => Find("ErrorMessage(Clone)/TitleText") != null, 15));
		Assert.Equal(title, Text("ErrorMessage(Clone)/TitleText"));
		Tap("ErrorMessage(Clone)/DismissButton");
		// After one frame the level is already boot, so dismissing the error leads straight to a
		// reload.
		Engine.Frame();
		Assert.Equal("boot", Application.loadedLevelName);
		Assert.True(RunUntil(OnPlanet));
	}

	[Fact]
	public void TimeoutShowsTheSpinnerThenRebootsAndLogsInAgain() {
		Start();
		string token = UserState.CurrentPlayer.userToken;
		// With the server down the close request gets no answer. After 5 s the spinner is up and
		// no error is shown yet, so the game is still waiting.
		Server.Stop();
		Tap("SessionStartStolenItem(Clone)/CloseButton");
		Run(5);
		Assert.NotNull(Find("Spinner"));
		Assert.Null(Find("ErrorMessage(Clone)"));
		Server.Start(Port);
		Assert.True(RunUntil(() => Find("ErrorMessage(Clone)/MessageText") != null, 6));
		Assert.EndsWith("The game will now restart.", Text("ErrorMessage(Clone)/MessageText"));
		Tap("ErrorMessage(Clone)/DismissButton");
		Assert.True(RunUntil(() => Application.loadedLevelName == "boot"));
		Assert.True(RunUntil(OnPlanet));
		// A new token shows that the reboot logged in afresh and did not keep the old session.
		Assert.NotEqual(token, UserState.CurrentPlayer.userToken);
	}

	[Fact]
	public void SessionTheServerDidNotIssueReboots() {
		Start();
		UserState.CurrentPlayer.userToken = "forged";
		CloseSessionPopupAndReboot("Connection error");
	}

	[Fact]
	public void ChangedGameConfigReboots() {
		Start();
		Server.Config["configHash"] = "config-2";
		CloseSessionPopupAndReboot("Restart required");
		Assert.Equal("config-2", GameConfig.Instance.configHash);
	}

	[Fact]
	public void ResumeSchedulesComeBackAndRebootsAfterTwentySeconds() {
		Start();
		// A 5 s pause keeps the Planet level on resume, yet still schedules the 24 h come-back
		// notification.
		Engine.Pause(5);
		Engine.Frame();
		Assert.Equal("Planet", Application.loadedLevelName);
		Assert.True(PushNotifications.Instance.scheduled.ContainsKey("comeBack24h"));
		// 21 s is past the twenty-second limit, so the first frame after resuming is already in
		// the boot level.
		Engine.Pause(21);
		Engine.Frame();
		Assert.Equal("boot", Application.loadedLevelName);
		Assert.True(RunUntil(OnPlanet));
	}

	[Fact]
	public void ZoneUpgradeSchedulesItsNotificationAndLoadingATargetKeepsIt() {
		WithoutStartEvents();
		Server.Player["creatureWoundCount"] = 0;
		// Sets the Defense build duration at index 1 to 600 s, so the upgrade is still pending
		// while the raid target loads.
		Server.Config["islands"]["CandyLand"]["zones"]["Defense"]["levelBuildDurations"][1] = 600;
		Start();
		Assert.False(PushNotifications.Instance.scheduled.ContainsKey("zoneUpgradeCompleted"));
		Tap("ActionButtonBuild(Clone)");
		Run(1);
		Tap("Zones/Defense/BubbleHotSpot/ZoneUpgradeBubble(Clone)/UpgradeButton");
		// Polled, because the notification is scheduled some frames after the tap.
		Assert.True(RunUntil(() => PushNotifications.Instance.scheduled.ContainsKey("zoneUpgradeCompleted")));
		Assert.StartsWith("Building complete!", PushNotifications.Instance.scheduled["zoneUpgradeCompleted"].message);
		Run(1);
		Tap("ActionButtonRaid(Clone)");
		// Waits for the target's name so that the notification is checked again only after the
		// target has loaded.
		Assert.True(RunUntil(() => Find("TargetStats(Clone)/userName/Front") != null && Text("TargetStats(Clone)/userName/Front") == "Blackbeard"));
		Assert.True(PushNotifications.Instance.scheduled.ContainsKey("zoneUpgradeCompleted"));
	}

	// A reply that is not JSON carries no server time; the estimate goes on from where it was.
	[Fact]
	public void EstimatedServerTimeNeverRunsBack() {
		Start();
		Server.Stop();
		HttpListener garbage = new HttpListener();
		garbage.Prefixes.Add("http://+:" + Port + "/");
		garbage.Start();
		// Answers the first request that arrives with plain text; a later request gets no reply
		// until Close.
		garbage.BeginGetContext(result => {
			HttpListenerContext context = garbage.EndGetContext(result);
			byte[] body = Encoding.UTF8.GetBytes("Bad gateway");
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}, null);
		// The estimate is read before the bad reply arrives so that the two values can be
		// compared.
		double before = GameState.Instance.EstimatedServerTimeDouble;
		int errors = Engine.ErrorCount;
		Engine.Pause(1);
		// A new engine error within 5 s of the pause is the sign that the text reply reached the
		// game.
		Assert.True(RunUntil(() => Engine.ErrorCount > errors, 5));
		garbage.Close();
		// The estimate may stand still but must not drop below the earlier value.
		Assert.True(GameState.Instance.EstimatedServerTimeDouble >= before);
	}

	[Fact]
	public void StartReportsTheAssetBundlesReady() {
		Start();
		Assert.Equal(AssetBundlesManager.State.Ready, AssetBundlesManager.Instance.CurrentState);
	}
}
