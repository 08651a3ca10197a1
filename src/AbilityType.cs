/// <summary>
/// Two ability kinds by name: an extra hit and a shield.
/// </summary>
public enum AbilityType {
	ExtraHit,
	Shield
}
