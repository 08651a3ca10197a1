/// <summary>
/// A revenge round's stages: none, init, active, then succeeded or failed.
/// </summary>
public enum RevengeState {
	None,
	Init,
	Active,
	Succeeded,
	Failed
}
