/// <summary>
/// Store product kinds; Wardrobe opens the gem pack store when gems are short.
/// </summary>
public enum ProductType {
	GemPack,
	SpinsPack
}
