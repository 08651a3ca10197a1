/// <summary>
/// Marks which of four kinds a zone is, one value per kind.
/// </summary>
public enum ZoneType {
	Attack,
	Defense,
	GoldProduction,
	HQ
}
