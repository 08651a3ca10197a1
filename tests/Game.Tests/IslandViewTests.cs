using Boomlagoon.JSON;
using UnityEngine;
using Xunit;

public class IslandViewTests : GameTest {
	[Fact]
	public void PlanetSceneBringsUpHudActionBarAndIsland() {
		Server.Player.Remove("eventsSinceLastSession");
		GameConfig.Instance.Init(JSONObject.Parse(Server.Config.ToJsonString()));
		UserState.CurrentPlayer.InitFromJson(JSONObject.Parse(Server.Player.ToJsonString()), true);
		PlayerPrefs.SetString("OnboardingStory", "Completed");

		new GameObject("PlanetSceneLoader").AddComponent<PlanetSceneLoader>();
		Run(2);

		Assert.Equal("1000", Find("ResourceBars/GoldBar/ValueText").GetComponent<tk2dTextMesh>().text);
		Assert.Equal("20", Find("ResourceBars/EnergyBar/ValueText").GetComponent<tk2dTextMesh>().text);
		Assert.Equal("20", Find("ResourceBars/GemsBar/ValueText").GetComponent<tk2dTextMesh>().text);
		foreach (string button in new[] { "Build", "Raid", "Spin", "Creature", "More" }) {
			Assert.NotNull(Find("UIManager/ActionBar(Clone)/ActionButton" + button + "(Clone)"));
		}
		Assert.Equal(IslandName.CandyLand, GameManager.Instance.islandView.islandManager.islandName);
		Assert.NotNull(Find("IslandViewManager/CandyLand(Clone)/Island/Red(Clone)"));
		Assert.Equal(0, Engine.ErrorCount);
	}
}
