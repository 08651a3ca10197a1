/// <summary>
/// Fifteen button actions, from Build and Raid through Back and GoHome.
/// </summary>
public enum ActionButtonType {
	Build,
	Raid,
	Spin,
	Creature,
	More,
	Less,
	Abilities,
	Wardrobe,
	Collection,
	Inbox,
	Achievements,
	Friends,
	DailyBonus,
	Back,
	GoHome
}
