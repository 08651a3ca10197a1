/// <summary>
/// The side a presentor is anchored to: left or right.
/// </summary>
public enum PresentorAnchor {
	Left,
	Right
}
