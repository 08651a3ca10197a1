using UnityEngine;
using Xunit;

public class BootTests : GameTest {
	[Fact]
	public void BootLogsInAndReachesThePlanetWithThePlayersBalances() {
		Start();
		Assert.Equal("Planet", Application.loadedLevelName);
		Assert.Equal("1000", Find("ResourceBars/GoldBar/ValueText").GetComponent<tk2dTextMesh>().text);
		Assert.Equal("Player", Find("CurrentPlayerStats(Clone)/UserNameText/Front").GetComponent<tk2dTextMesh>().text);

		Singleton<AppStateManager>.Instance.Reboot();
		Assert.True(RunUntil(() => Application.loadedLevelName == "boot"));
		Assert.True(RunUntil(() => Application.loadedLevelName == "Planet" && Find("ResourceBars/GoldBar/ValueText") != null));
	}

	[Fact]
	public void FailedLogInShowsTheErrorAndTriesAgainWhenClosed() {
		Server.Stop();
		Application.LoadLevel("boot");
		Assert.True(RunUntil(() => Find("ErrorMessage(Clone)/MessageText") != null));
		Assert.Contains("connection_timeout", Find("ErrorMessage(Clone)/MessageText").GetComponent<tk2dTextMesh>().text);

		Server = new GameServerStandIn.GameServer();
		Server.Start(Port);
		Tap("ErrorMessage(Clone)/DismissButton");
		Assert.True(RunUntil(() => Application.loadedLevelName == "Planet"));
	}
}
