/// <summary>
/// Three upgrade kinds, each of which also names a BuffType.
/// </summary>
public enum UpgradeType {
	StealBonus,
	DefensiveBonus,
	RouletteMultiplier
}
