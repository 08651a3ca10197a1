/// <summary>
/// The game's six main screens, from the island view to pachinko.
/// </summary>
public enum ScreenType {
	IslandView,
	TargetSelect,
	Raid,
	Roulette,
	Collection,
	Pachinko
}
