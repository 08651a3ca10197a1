using System.Linq;
using Boomlagoon.JSON;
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
