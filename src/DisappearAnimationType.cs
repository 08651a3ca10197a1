/// <summary>
/// How something disappears: with no animation, or by scaling down.
/// </summary>
public enum DisappearAnimationType {
	NONE,
	ScaleDown
}
