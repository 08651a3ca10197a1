/*
 * Holds a raid's outcome: rewards, success and level-up flags, and per-attack multipliers and
 * damage values.
 */
using System.Collections.Generic;

public class RaidResultData {
	public int goldCollected;
	public int xpEarned;
	public bool raidSucceeded;
	public bool creatureLeveledUp;
	public int baseDamage;
	public int totalDamage;
	public List<float> attackMultipliers = new List<float>();
	public List<int> attackDamage = new List<int>();
}
