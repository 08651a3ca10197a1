/*
 * Checks booting into the Planet scene, the HUD's starting values, rebooting, and retrying a login
 * that failed. Console output is captured during Start so that the log can be searched for the
 * user token. The failed-login fact stops the server before loading boot, then starts a new server
 * on the same Port before dismissing the error.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class BootTests : GameTest {
	[Fact]
	public void BootLogsInAndBringsUpTheHudActionBarAndIsland() {
		WithoutStartEvents();
		StringWriter log = new StringWriter();
		TextWriter console = Console.Out;
		Console.SetOut(log);
		// Start runs with Console redirected to a buffer; finally restores the console even if
		// Start throws.
		try { Start(); } finally { Console.SetOut(console); }
		Assert.Equal("Planet", Application.loadedLevelName);
		// The user token must not appear in anything written to the console during boot.
		Assert.DoesNotContain(UserState.CurrentPlayer.userToken, log.ToString());
		Assert.Equal("1000", Find("ResourceBars/GoldBar/ValueText").GetComponent<tk2dTextMesh>().text);
		Assert.Equal("20", Find("ResourceBars/EnergyBar/ValueText").GetComponent<tk2dTextMesh>().text);
		Assert.Equal("20", Find("ResourceBars/GemsBar/ValueText").GetComponent<tk2dTextMesh>().text);
		Assert.Equal("Player", Find("CurrentPlayerStats(Clone)/UserNameText/Front").GetComponent<tk2dTextMesh>().text);
		foreach (string button in new[] { "Build", "Raid", "Spin", "Creature", "More" }) {
			Assert.NotNull(Find("UIManager/ActionBar(Clone)/ActionButton" + button + "(Clone)"));
		}
		Assert.Equal(IslandName.CandyLand, GameManager.Instance.islandView.islandManager.islandName);
		Assert.NotNull(Find("IslandViewManager/CandyLand(Clone)/Island/Red(Clone)"));
		Assert.Equal(0, Engine.ErrorCount);

		// Reboot first passes through the boot scene and then loads Planet again with its bars.
		Singleton<AppStateManager>.Instance.Reboot();
		Assert.True(RunUntil(() => Application.loadedLevelName == "boot"));
		Assert.True(RunUntil(() => Application.loadedLevelName == "Planet" && Find("ResourceBars/GoldBar/ValueText") != null));
	}

	[Fact]
	public void FailedLogInShowsTheErrorAndTriesAgainWhenClosed() {
		Server.Stop();
		Application.LoadLevel("boot");
		Assert.True(RunUntil(() => Find("ErrorMessage(Clone)/MessageText") != null));
		// With the server stopped, login fails with connection_timeout.
		Assert.Contains("connection_timeout", Find("ErrorMessage(Clone)/MessageText").GetComponent<tk2dTextMesh>().text);

		// A new server must be listening on Port before the dismiss tap, because dismissing
		// retries the login.
		Server = new GameServerStandIn.GameServer();
		Server.Start(Port);
		Tap("ErrorMessage(Clone)/DismissButton");
		Assert.True(RunUntil(() => Application.loadedLevelName == "Planet"));
	}
}
