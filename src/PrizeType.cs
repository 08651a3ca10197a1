/// <summary>
/// Prize kinds: resources, a gift, a defense increment, and every BuffType with Buff appended.
/// </summary>
public enum PrizeType {
	Gold,
	Spins,
	XP,
	Energy,
	Gems,
	Gift,
	DefenseRatingIncrement,
	StealBonusBuff,
	DefensiveBonusBuff,
	RouletteMultiplierBuff,
	XpMultiplierBuff,
	AttackRatingIncrementBuff,
	DefenseRatingNoDecayBuff,
	GoldBalanceMultiplierBuff
}
