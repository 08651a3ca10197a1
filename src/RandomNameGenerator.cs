using UnityEngine;

/// <summary>
/// Makes up a player name from a word, a creature and a number, such as "BraveOtter27".
/// </summary>
public static class RandomNameGenerator {
	private static readonly string[] firstParts = { "Brave", "Lucky", "Sneaky", "Happy", "Mighty", "Sunny", "Wild", "Jolly" };
	private static readonly string[] secondParts = { "Otter", "Parrot", "Turtle", "Crab", "Dolphin", "Gecko", "Puffin", "Walrus" };

	public static string Generate() {
		return firstParts[Random.Range(0, firstParts.Length)] + secondParts[Random.Range(0, secondParts.Length)] + Random.Range(10, 100);
	}
}
