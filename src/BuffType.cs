/// <summary>
/// Seven buff kinds, each named for a rating, bonus or multiplier.
/// </summary>
public enum BuffType {
	AttackRatingIncrement,
	RouletteMultiplier,
	XpMultiplier,
	StealBonus,
	DefensiveBonus,
	DefenseRatingNoDecay,
	GoldBalanceMultiplier
}
