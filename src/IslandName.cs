/// <summary>
/// The six islands, matching the Islands prefabs and their Dark versions.
/// </summary>
public enum IslandName {
	CandyLand,
	PirateCove,
	SpookyVille,
	Castle,
	Lunar,
	Circus
}
