/// <summary>
/// The effect shown with an upgrade animation: none, or smoke.
/// </summary>
public enum UpgradeAnimationEffectType {
	NONE,
	Smoke
}
