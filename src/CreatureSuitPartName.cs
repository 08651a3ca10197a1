/// <summary>
/// The four parts of a creature suit: body, hands, head, legs.
/// </summary>
public enum CreatureSuitPartName {
	Body,
	Hands,
	Head,
	Legs
}
