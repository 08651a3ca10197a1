/*
 * Drives the friends list, the gift cooldown, the inbox spins gift and the achievements, each
 * opened through OpenFromMore. Texts gathers a label's text from every active object of one name,
 * so rows can be compared in the order Engine lists them. ConnectToFriends taps connect and waits
 * for the invite row, and the friend-row facts start there. Several facts change the server record
 * between taps to have one request refused and the next accepted.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Friends with the Facebook connect, the spins gift, the inbox and the achievements, each opened
// from the action bar's More.
public class SocialTests : GameTest {
	const string Popup = "FriendsLeaderboardPopup(Clone)/";

	static string[] Texts(string path) {
		// The path is split into a parent name and one child: every active object with that parent
		// name contributes its child's label text. A path with more than two segments uses only
		// its first two.
		return Engine.ActiveObjects().Where(go => go.name == path.Split('/')[0]).Select(go => go.transform.Find(path.Split('/')[1]).GetComponent<BasicTextLabel>().FrontText.text).ToArray();
	}

	void StartOnIsland() {
		WithoutStartEvents();
		Start();
	}

	static void OpenFromMore(string button) {
		Tap("UIManager/ActionBar(Clone)/ActionButtonMore(Clone)");
		Run(2);
		Tap("UIManager/ActionBar(Clone)/ActionButton" + button + "(Clone)");
		Run(2);
	}

	void ConnectToFriends() {
		StartOnIsland();
		OpenFromMore("Friends");
		Tap(Popup + "NotConnected/FBConnectButton");
		// The invite row is awaited as the sign that the friend rows have been built.
		Assert.True(RunUntil(() => Find("Content/InviteFriendsItem(Clone)") != null));
	}

	[Fact]
	public void ConnectGivesTheGemsAndShowsAFriendRowEachThatVisits() {
		ConnectToFriends();
		// Rows are expected in this order for names, island names and levels.
		Assert.Equal(new[] { "Maya Reef", "Tom Lagoon", "Ana Coral" }, Texts("FriendsLeaderboardItem(Clone)/UserNameText"));
		Assert.Equal(new[] { "Pirate Cove", "Candy Land", "Spooky Ville" }, Texts("FriendsLeaderboardItem(Clone)/IslandNameText"));
		Assert.Equal(new[] { "3", "2", "4" }, Texts("FriendsLeaderboardItem(Clone)/LevelField"));
		Assert.Equal("fb-1000", (string)Server.Player["fbUserID"]);
		// The connect reward takes gems from 20 to 40, and the server stores the connected user
		// id.
		Assert.Equal(40, UserState.CurrentPlayer.gemsBalance);

		Tap("FriendsLeaderboardItem(Clone)/VisitIslandButton");
		Assert.True(RunUntil(() => Find("FriendStats(Clone)/userName") != null && Text("FriendStats(Clone)/userName") == "Maya Reef"));
		Assert.NotNull(Find(Popup + "PirateCove(Clone)/Island"));
		Assert.Equal("300", Text("FriendStats(Clone)/goldField"));
		Tap("FriendStats(Clone)/tk2dUIItem");
		Assert.True(RunUntil(() => Find(Popup + "PirateCove(Clone)") == null));
		Assert.Equal(0, Engine.ErrorCount);
	}

	[Fact]
	public void GiftIsSentAtOnceThenTheRowWaitsOutTheCooldown() {
		ConnectToFriends();
		Tap("FriendsLeaderboardItem(Clone)/SendGiftButton");
		Assert.True(RunUntil(() => Find("GenericLabel(Clone)") != null));
		Assert.Equal("Gift sent!", Text("GenericLabel(Clone)"));
		// After sending, the gift button shows the cooldown time, starting with 23 or 24.
		Assert.Matches("^2[34]:[0-9:]+$", Text("FriendsLeaderboardItem(Clone)/SendGiftButton/BasicTextLabel"));

		Tap(Popup + "CloseButton");
		Run(2);
		OpenFromMore("Friends");
		Assert.True(RunUntil(() => Find("Content/InviteFriendsItem(Clone)") != null));
		Run(0.5f);
		// After the popup is closed and reopened, the row still shows the running cooldown instead
		// of the send button.
		Assert.Matches("^2[34]:[0-9:]+$", Text("FriendsLeaderboardItem(Clone)/SendGiftButton/BasicTextLabel"));
		Assert.Equal(0, Engine.ErrorCount);
	}

	[Fact]
	public void CancelledFacebookLoginShowsTheErrorAndKeepsTheConnectButton() {
		StartOnIsland();
		OpenFromMore("Friends");
		FB.CancelNextLogin();
		Tap(Popup + "NotConnected/FBConnectButton");
		Assert.True(RunUntil(() => Find("ErrorMessage(Clone)/MessageText") != null));
		Assert.Equal("Couldn't connect to Facebook. Please try again.", Text("ErrorMessage(Clone)/MessageText"));
		Assert.NotNull(Find(Popup + "NotConnected/FBConnectButton"));
		// A cancelled login leaves no user id on the server.
		Assert.Null(Server.Player["fbUserID"]);
	}

	[Fact]
	public void InboxSpinsGiftIsClaimedOnceAndOpeningClearsTheBadge() {
		StartOnIsland();
		OpenFromMore("Inbox");
		Assert.True(RunUntil(() => Find("SpinsGiftInboxItem(Clone)/CollectButton") != null));
		Assert.Equal("^C024D71FFGhosty sent you 3 spins!", Text("SpinsGiftInboxItem(Clone)/messageText"));
		Tap("SpinsGiftInboxItem(Clone)/CollectButton");
		// The collect button's inner sprite becoming the checkmark marks the gift as claimed.
		Assert.True(RunUntil(() => Find("CollectButton/ButtonInnerSprite") != null && Find("CollectButton/ButtonInnerSprite").GetComponent<tk2dSprite>().CurrentSprite.name == "white_checkmark"));
		// 10 spins plus the 3 gifted gives 13.
		Assert.Equal(13, UserState.CurrentPlayer.spinsBalance);
		Assert.True((bool)Server.Player["inboxMessages"][0]["collected"]);

		Tap("InboxPopup(Clone)/CloseButton");
		Run(2);
		Tap("UIManager/ActionBar(Clone)/ActionButtonMore(Clone)");
		Run(2);
		Assert.NotNull(Find("UIManager/ActionBar(Clone)/ActionButtonInbox(Clone)"));
		// Once the inbox has been opened and closed, the More menu shows the inbox button without
		// its badge.
		Assert.Null(Find("UIManager/ActionBar(Clone)/ActionButtonInbox(Clone)/Badge"));
		Assert.Equal(0, Engine.ErrorCount);
	}

	[Fact]
	public void CollectedAchievementGivesThePrizeAndMovesToTheCollected() {
		// HQ level 1 is written before Start so that the hq_level_1 achievement is ready to
		// collect.
		Server.Player["planets"][0]["zones"]["HQ"] = 1;
		StartOnIsland();
		OpenFromMore("Achievements");
		Assert.True(RunUntil(() => Find("AchievementItem_hq_level_1/CollectButton") != null));
		Assert.Equal(new[] { "Missions To Collect", "Active Missions" }, Texts("AchievementsSeperatorItem(Clone)/BasicTextLabel"));
		// A refused collect leaves the bars updating.
		Server.Player["planets"][0]["zones"]["HQ"] = 0;
		Tap("AchievementItem_hq_level_1/CollectButton");
		Run(3);
		UserState.CurrentPlayer.gemsBalance = 7;
		Run(2);
		Assert.Equal("7", Text("ResourceBars/GemsBar/ValueText"));
		// With HQ back at 1 the second collect is accepted.
		Server.Player["planets"][0]["zones"]["HQ"] = 1;
		Tap("AchievementItem_hq_level_1/CollectButton");
		Assert.True(RunUntil(() => Texts("AchievementsSeperatorItem(Clone)/BasicTextLabel").Contains("Completed Missions")));
		Assert.Equal(new[] { "Active Missions", "Completed Missions" }, Texts("AchievementsSeperatorItem(Clone)/BasicTextLabel"));
		Assert.Null(Find("AchievementItem_hq_level_1/PrizeContainer"));
		// The prize takes gems from 20 to 25, and the server records hq_level_1 as collected.
		Assert.Equal(25, UserState.CurrentPlayer.gemsBalance);
		Assert.Equal("hq_level_1", (string)Server.Player["collectedAchievements"][0]);
		Assert.Equal(0, Engine.ErrorCount);
	}
}
