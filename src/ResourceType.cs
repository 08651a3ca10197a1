/// <summary>
/// Six resource kinds; ResourceParticleSpawner names and picks each flying icon by one.
/// </summary>
public enum ResourceType {
	Gold,
	Energy,
	Gems,
	Spins,
	XP,
	Shield
}
