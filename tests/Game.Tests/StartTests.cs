using System.Linq;
using Boomlagoon.JSON;
using UnityEngine;
using Xunit;

public class StartTests : GameTest {
	[Fact]
	public void ConfigAndPlayerAreReadAsTheServerSendsThem() {
		GameConfig.Instance.Init(JSONObject.Parse(Server.Config.ToJsonString()));
		UserState player = new UserState();
		player.InitFromJson(JSONObject.Parse(Server.Player.ToJsonString()), false);

		Assert.Equal(System.Enum.GetNames(typeof(IslandName)).Length, GameConfig.Instance.islands.Count);
		Assert.Equal((int)Server.Player["goldBalance"], player.goldBalance);
		Assert.Equal(IslandName.CandyLand, player.currIsland.name);
		Assert.Equal(4, player.currIsland.upgradeLevels.Count);
		Assert.True(player.GetUpgradeCost(ZoneType.HQ) > 0);
	}
}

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
