/// <summary>
/// The creature's three suits; Wardrobe keys its button labels by these.
/// </summary>
public enum CreatureSuitName {
	Red,
	Pirate,
	Ninja
}
