/// <summary>
/// How an upgrade appears: dropping from the sky or popping from the ground.
/// </summary>
public enum UpgradeAnimationType {
	DropFromSky,
	PopFromGround
}
