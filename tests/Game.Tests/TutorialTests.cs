/*
 * Runs the first-start tutorial and its name input. Stories come from the server config
 * "onboarding", and the last two tests replace that config with small stories before Start. Bubble
 * reads the current bubble text and returns null while none shows, so RunUntil can wait on it.
 * ToNameInput taps through the two opening bubbles to the name popup, and EnterName fills the
 * field and taps done.
 */
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// The tutorial from the first start (config "onboarding") and the name input it opens.
public class TutorialTests : GameTest {
	static string Bubble() {
		GameObject text = Find("OnboardingPopup(Clone)/Bubble/Text");
		// Returns null when no bubble is shown, so RunUntil keeps waiting instead of failing.
		return text == null ? null : text.GetComponent<tk2dTextMesh>().text;
	}

	static string HudName() {
		return Find("CurrentPlayerStats(Clone)/UserNameText/Front").GetComponent<tk2dTextMesh>().text;
	}

	void EnterName(string name) {
		// Text is set straight on the input component, with no typing.
		Find("EnterNamePopup(Clone)/textInput").GetComponent<tk2dUITextInput>().Text = name;
		Tap("EnterNamePopup(Clone)/doneButton");
		Run(1);
	}

	void ToNameInput() {
		// Start(true) is used wherever the tutorial bubble is expected.
		Start(true);
		Assert.True(RunUntil(() => Bubble() == "Hi Player! Welcome to your island."));
		Tap("OnboardingCollider(Clone)");
		Assert.True(RunUntil(() => Bubble() == "First, what should we call you?"));
		Tap("OnboardingCollider(Clone)");
		Assert.True(RunUntil(() => Find("EnterNamePopup(Clone)/doneButton") != null));
	}

	[Fact]
	public void StoryRunsThroughClickButtonAndScreenToCompleted() {
		Server.Player["pendingGifts"] = 0;
		ToNameInput();
		EnterName("Captain");
		// The stolen-gold item shows after the name is entered and is closed so the story can go
		// on.
		Tap("SessionStartStolenItem(Clone)/CloseButton");

		Assert.True(RunUntil(() => Bubble() == "Nice to meet you, Captain! Tap Spin to try your luck."));
		Tap("ActionBar(Clone)/ActionButtonSpin(Clone)");
		Assert.True(RunUntil(() => Bubble() == "Spin the wheel to win gold, energy and gifts!"));
		Assert.NotNull(Find("Roulette(Clone)/Wheel"));
		Tap("OnboardingCollider(Clone)");
		Run(1);

		// A finished tutorial is saved as "Completed" under OnboardingStory in PlayerPrefs.
		Assert.Equal("Completed", PlayerPrefs.GetString("OnboardingStory"));
		Assert.Null(Find("OnboardingCollider(Clone)"));
		Assert.Equal(0, Engine.ErrorCount);
	}

	[Fact]
	public void ShortNameWarnsAndAnEmptyFieldSendsTheGeneratedName() {
		ToNameInput();
		EnterName("abc");
		// A three-letter name only shows the warning, and the server keeps "Player".
		Assert.NotNull(Find("EnterNamePopup(Clone)/Warning"));
		Assert.Equal("Player", (string)Server.Player["userName"]);

		EnterName("");
		Assert.True(RunUntil(() => HudName() != "Player"));
		// An empty field sends a generated name: two capitalised words followed by two digits.
		Assert.Matches("^[A-Z][a-z]+[A-Z][a-z]+[0-9]{2}$", HudName());
		Assert.Equal(HudName(), (string)Server.Player["userName"]);
	}

	[Fact]
	public void ReusedPopupFillsInTheUserName() {
		// The second step's %user_name% is replaced with the player's name, "Player" here.
		Server.Config["onboarding"] = JsonNode.Parse("{\"FirstStory\": \"S\", \"S\": {\"steps\": [" +
			"{\"userAction\": \"Click\", \"triggerOnScreen\": \"IslandView\", \"text\": \"Hello\", \"autoHide\": false}," +
			"{\"userAction\": \"Click\", \"text\": \"Hi %user_name%\"}]}}");
		Start(true);
		Assert.True(RunUntil(() => Bubble() == "Hello"));
		Tap("OnboardingCollider(Clone)");
		// No wait is needed: the next step's text is already in the bubble right after the tap.
		Assert.Equal("Hi Player", Bubble());
	}

	// The next story takes the overlay away; its first step shows at once and adds one back.
	[Fact]
	public void NextStoryWithoutTheOverlayShowsItsFirstStep() {
		Server.Config["onboarding"] = JsonNode.Parse("{\"FirstStory\": \"S\", \"S\": {\"NextStory\": \"T\", \"steps\": [" +
			"{\"userAction\": \"Click\", \"triggerOnScreen\": \"IslandView\", \"text\": \"Hello\"}]}, \"T\": {\"removeOverlay\": true, \"steps\": [" +
			"{\"userAction\": \"Click\", \"text\": \"Again\", \"addOverlay\": true}]}}");
		Start(true);
		Assert.True(RunUntil(() => Bubble() == "Hello"));
		Tap("OnboardingCollider(Clone)");
		// T's first step must show within 2, even though T removes the overlay.
		Assert.True(RunUntil(() => Bubble() == "Again", 2));
		Tap("OnboardingCollider(Clone)");
		Run(1);
		Assert.Equal("Completed", PlayerPrefs.GetString("OnboardingStory"));
		Assert.Equal(0, Engine.ErrorCount);
	}
}
